<%@ Page Language="C#" Inherits="BrivaRix.Resources" %>
