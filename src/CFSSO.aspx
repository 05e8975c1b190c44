<%@ Page Language="C#" Inherits="CFSharepointSSO.CFSSO" %>
