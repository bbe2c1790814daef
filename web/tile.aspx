<%@ Page Language="C#" Inherits="Zennetia.GeoBase.GeoStream.Server.Tile" Async="true" AutoEventWireup="true" %>
