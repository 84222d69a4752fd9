<%@ WebService Language="C#" Class="ExchangeNetHost.ExchangeNetService" %>
