<%@ Page Language="C#" %>
<html><head><title>Route not found</title></head><body><p>No route was found between the stops.</p></body></html>
