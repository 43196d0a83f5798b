<%@ WebService Language="C#" Class="servicecsharp.TVToolsService1" %>
