/* Stand-in for the GeoBase native engine (libgeobase.so): a plain router with no road network.
 * Each routing session keeps a copy of the stops it is given; a route runs straight from stop to
 * stop, its length the great-circle distance through the stops and its time that length at
 * SPEED_KMH; a cost-matrix entry follows the same rule. The start and end appearances sit at the
 * first and last stop of the route, with the bearing of their leg and Depart / Arrive. */
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include "geobase.h"

#define SPEED_KMH 50.0
#define EARTH_RADIUS_M 6371008.8
#define MOVEMENT_DEPART 1
#define MOVEMENT_ARRIVE 4

/* RouteStopFullUnmanaged and IntersectionAppearanceUnmanaged of the managed side. */
typedef struct { LatLon location; FeatureInfo street; u32 linkNo; i32 calcTimeAndDist; LinkCost cost; } RouteStopFull;
typedef struct { LatLon location; i32 angle; i32 movementType; } Appearance;
typedef struct { RouteStopFull *stops; i32 numStops; Appearance start, end; } Routing;

static double rad(i32 micro) { return micro / 1e6 * M_PI / 180; }

static double meters_between(LatLon a, LatLon b)
{
    double dLat = rad(b.y) - rad(a.y), dLon = rad(b.x) - rad(a.x);
    double h = pow(sin(dLat / 2), 2) + cos(rad(a.y)) * cos(rad(b.y)) * pow(sin(dLon / 2), 2);
    return 2 * EARTH_RADIUS_M * asin(fmin(1, sqrt(h)));
}

/* Initial bearing from a to b in whole degrees clockwise from north. */
static i32 bearing(LatLon a, LatLon b)
{
    double y = sin(rad(b.x) - rad(a.x)) * cos(rad(b.y));
    double x = cos(rad(a.y)) * sin(rad(b.y)) - sin(rad(a.y)) * cos(rad(b.y)) * cos(rad(b.x) - rad(a.x));
    return ((i32)lround(atan2(y, x) * 180 / M_PI) + 360) % 360;
}

static LinkCost cost_of(double meters)
{
    LinkCost cost = { (u32)lround(meters / (SPEED_KMH / 3.6) * 100), (u32)lround(meters) };
    return cost;
}

static void keep_stops(Routing *r, const RouteStopFull *stops, i32 numStops)
{
    free(r->stops);
    r->numStops = numStops > 0 ? numStops : 0;
    r->stops = malloc(sizeof(RouteStopFull) * (r->numStops ? r->numStops : 1));
    if (r->numStops)
        memcpy(r->stops, stops, sizeof(RouteStopFull) * r->numStops);
}

EXPORT P _interop_CreateRouting(E)
{
    OK;
    return calloc(1, sizeof(Routing));
}

EXPORT void _interop_DeleteRouting(P routing, E)
{
    OK;
    if (routing == NULL)
        return;
    free(((Routing *)routing)->stops);
    free(routing);
}

EXPORT void _interop_RoutingInitNetwork(P routing, P stops, i32 numStops, P strat, i32 quick, i32 routeType,
    P cancelHandle, E)
{
    OK;
    keep_stops(routing, stops, numStops);
}

EXPORT void _interop_RoutingBuildStopNodes(P routing, P stops, i32 numStops, E)
{
    OK;
    keep_stops(routing, stops, numStops);
}

/* Routes legs startLegIndex .. startLegIndex + numberOfLegs - 1 of the kept stops. */
EXPORT i32 _interop_RoutingCalculateRoute(P routing, P strategy, i32 startLegIndex, i32 numberOfLegs,
    i32 legStartSecs, i32 routeType, LinkCost maxCost, i32 maxMemoryUsage, P startAppPtr, P endAppPtr,
    P seconds, i32 illegal_retry, P violations, P culled, P cancelHandle, E)
{
    OK;
    Routing *r = routing;
    *(P *)violations = NULL;
    *(i32 *)culled = 0;
    if (startLegIndex < 0 || startLegIndex >= r->numStops)
        return 2; /* NoRoutesPossible */
    i32 first = startLegIndex, last = first + (numberOfLegs > 0 ? numberOfLegs : 0);
    if (last >= r->numStops)
        last = r->numStops - 1;
    double meters = 0;
    for (i32 i = first; i < last; i++)
        meters += meters_between(r->stops[i].location, r->stops[i + 1].location);
    LatLon a = r->stops[first].location, b = r->stops[last].location;
    r->start = (Appearance){ a, last > first ? bearing(a, r->stops[first + 1].location) : 0, MOVEMENT_DEPART };
    r->end = (Appearance){ b, last > first ? bearing(r->stops[last - 1].location, b) : 0, MOVEMENT_ARRIVE };
    *(P *)startAppPtr = &r->start;
    *(P *)endAppPtr = &r->end;
    *(f64 *)seconds = cost_of(meters).time / 100.0;
    return 0; /* FoundRoute */
}

EXPORT void _interop_RoutingGetIntersectionAppearance(P routing, P appearance, P marshalledAppearance, E)
{
    OK;
    *(Appearance *)marshalledAppearance = *(Appearance *)appearance;
}

/* Writes the cost from aStop to each listed stop (all stops when none are listed). */
EXPORT void _interop_RoutingCalculateMatrix(P routing, P stops, i32 numStops, P aStop, i32 stopNum, P strat,
    i32 CalcTimeDist, i32 maxStops, LinkCost maxCost, i32 obeyConstraints, P indexesToCalculate,
    i32 numIndexesToCalculate, P cancelHandle, E)
{
    OK;
    RouteStopFull *all = stops, *from = aStop;
    const i32 *indexes = indexesToCalculate;
    i32 count = indexes != NULL ? numIndexesToCalculate : numStops;
    for (i32 k = 0; k < count; k++)
    {
        i32 i = indexes != NULL ? indexes[k] : k;
        if (i >= 0 && i < numStops)
            all[i].cost = cost_of(meters_between(from->location, all[i].location));
    }
}
