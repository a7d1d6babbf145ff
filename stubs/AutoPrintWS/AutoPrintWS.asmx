<%@ WebService Language="C#" Class="AutoPrintWSStandIn.AutoPrintWS, AutoPrintWS" %>
