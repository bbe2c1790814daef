#!/usr/bin/env python3
"""Stand-in for the remote truck-directions service that NavigoServiceBridge.GetDirections posts to.

It answers a form post (Service=Route::GetTruckRoute, Addr{i}_Lon / Addr{i}_Lat ...) with key=value
lines computed from the posted addresses: an origin at the first address, one navigation leg per
pair of consecutive addresses (its straight point list "lon,lat lon,lat" and its great-circle
length in metres) and a destination at the last address. A request it cannot serve (an unknown
Service, fewer than two addresses) gets ErrorMessage=. No road network; standard library only.

Start: python3 stubs/navigo/navigo.py [port]   (127.0.0.1; port 0 picks a free one, printed first)
"""
import math
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

SERVICE = "Route::GetTruckRoute"
EARTH_RADIUS_M = 6371008.8


def meters(a, b):
    (lat1, lon1), (lat2, lon2) = [(math.radians(p[0]), math.radians(p[1])) for p in (a, b)]
    h = math.sin((lat2 - lat1) / 2) ** 2 + math.cos(lat1) * math.cos(lat2) * math.sin((lon2 - lon1) / 2) ** 2
    return 2 * EARTH_RADIUS_M * math.asin(min(1.0, math.sqrt(h)))


def addresses(form):
    result = []
    while "Addr%d_Lat" % len(result) in form and "Addr%d_Lon" % len(result) in form:
        i = len(result)
        result.append((float(form["Addr%d_Lat" % i]), float(form["Addr%d_Lon" % i])))
    return result


def answer(form):
    if form.get("Service") != SERVICE:
        return ["ErrorMessage=Unknown service: %s" % form.get("Service", "")]
    try:
        stops = addresses(form)
    except ValueError as e:
        return ["ErrorMessage=Bad address: %s" % e]
    if len(stops) < 2:
        return ["ErrorMessage=A route needs at least two addresses, got %d" % len(stops)]
    point = lambda p: "%.6f,%.6f" % (p[1], p[0])
    lines = ["Dir0_Type=Origin", "Dir0_Lat=%.6f" % stops[0][0], "Dir0_Lon=%.6f" % stops[0][1]]
    for i in range(1, len(stops)):
        a, b = stops[i - 1], stops[i]
        lines += ["Dir%d_Type=Navigation" % i, "Dir%d_PointList=%s %s" % (i, point(a), point(b)),
                  "Dir%d_Length=%d" % (i, round(meters(a, b)))]
    n = len(stops)
    return lines + ["Dir%d_Type=Destination" % n, "Dir%d_Lat=%.6f" % (n, stops[-1][0]), "Dir%d_Lon=%.6f" % (n, stops[-1][1])]


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("ascii", "replace")
        form = {k: v[-1] for k, v in parse_qs(body, keep_blank_values=True).items()}
        data = ("\n".join(answer(form)) + "\n").encode("ascii")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8091), Handler)
    print("Navigo stand-in on http://127.0.0.1:%d/" % server.server_port, flush=True)
    server.serve_forever()
