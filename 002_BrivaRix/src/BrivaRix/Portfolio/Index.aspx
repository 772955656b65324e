<%@ Page Language="C#" Inherits="BrivaRix.Portfolio.Index" %>
