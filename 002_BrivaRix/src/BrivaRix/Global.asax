<%@ Application Language="C#" Inherits="BrivaRix.Global" %>
