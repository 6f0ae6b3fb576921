<%@ Page Language="C#" AutoEventWireup="true" Inherits="MutabakatCevap.Hata" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Hata</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Bir hata oluştu, Firma ile iletişime geçiniz.</p>
    </form>
</body>
</html>
