<%@ Page Language="C#" %>
<%@ Register Src="~/TA_uc_FooterForgotPwd.ascx" TagPrefix="uc" TagName="FooterForgotPwd" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Footer example</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc:FooterForgotPwd ID="Footer" runat="server" />
    </form>
</body>
</html>
