<%@ Application Codebehind="Global.asax.cs" Inherits="CashDrawerAPI.WebApiApplication" Language="C#" %>
