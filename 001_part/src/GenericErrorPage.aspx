<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GenericErrorPage.aspx.cs" Inherits="GenericErrorPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Error</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Sorry, an error occurred while processing your request. Please try again later.</p>
    </form>
</body>
</html>
