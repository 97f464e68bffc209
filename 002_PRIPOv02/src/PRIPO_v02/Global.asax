<%@ Application Codebehind="Global.asax.cs" Inherits="PRIPO_v02.MvcApplication" Language="C#" %>
