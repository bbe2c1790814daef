<%@ Page Language="C#" Inherits="Zennetia.GeoBase.GeoStream.Server.DirectionOverlay" Async="true" AutoEventWireup="true" %>
