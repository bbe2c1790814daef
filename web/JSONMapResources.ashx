<%@ WebHandler Language="C#" Class="Zennetia.GeoBase.GeoStream.Server.JSONMapResources" %>
