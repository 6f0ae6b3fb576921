<%@ Page Language="C#" AutoEventWireup="true" Inherits="MutabakatCevap.bauLogs" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Log</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Log klasörü: <asp:Label ID="lblLogYolu" runat="server" /></p>
    </form>
</body>
</html>
