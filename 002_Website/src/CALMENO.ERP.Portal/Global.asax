<%@ Application Inherits="CALMENO.ERP.Portal.Global" Language="C#" %>
