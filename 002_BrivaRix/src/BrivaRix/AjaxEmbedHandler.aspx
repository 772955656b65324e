<%@ Page Language="C#" Inherits="BrivaRix.AjaxEmbedHandler" %>
