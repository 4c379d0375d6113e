<%@ Page Inherits="System.Web.Mvc.ViewPage" %>
<html><body><h1>Forum Index</h1></body></html>
