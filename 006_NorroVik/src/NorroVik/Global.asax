<%@ Application Language="C#" Inherits="NorroVik.MvcApplication" %>
