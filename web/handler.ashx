<%@ WebHandler Language="C#" Class="Business.Handler" %>
