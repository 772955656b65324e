<%@ Page Language="C#" Inherits="NorroVik.Index" %>
<!DOCTYPE html>
<html>
<head>
    <title>SyvonixVista</title>
    <meta name="version" content="<%= AppVersion %>" />
    <script src="Scripts/site.js?v=<%= CacheKey %>"></script>
</head>
<body>
</body>
</html>
