<%@ Application Inherits="ExchangeNetHost.Global" Language="C#" %>
