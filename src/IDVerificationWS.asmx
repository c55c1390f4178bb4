<%@ WebService Language="C#" CodeBehind="IDVerificationWS.asmx.cs" Class="GarvaNor.IDWebService" %>
