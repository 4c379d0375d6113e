<%@ Page Inherits="System.Web.Mvc.ViewPage" %>
<html><body><h1>Forum Edit</h1><form method="post"><input name="Name" /><input type="submit" /></form></body></html>
