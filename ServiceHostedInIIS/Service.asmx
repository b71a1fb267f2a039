<%@ WebService Language="C#" Class="ServiceHostedInIIS.MathService, ServiceHostedInIIS" %>
