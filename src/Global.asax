<%@ Application Inherits="SRPA.MvcApplication" Language="C#" %>
