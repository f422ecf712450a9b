<%@ Application Inherits="EvreVex.Sync.IntegrationService.WebApiApplication" Language="C#" %>
