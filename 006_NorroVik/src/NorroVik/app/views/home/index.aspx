<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head>
    <title>SyvonixVista</title>
    <%= Html.IncludeStylesheet("site") %>
    <%= Html.IncludeScript("site") %>
</head>
<body>
</body>
</html>
