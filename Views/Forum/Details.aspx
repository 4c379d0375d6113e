<%@ Page Inherits="System.Web.Mvc.ViewPage" %>
<html><body><h1>Forum Details</h1></body></html>
