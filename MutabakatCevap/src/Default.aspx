<%@ Page Language="C#" AutoEventWireup="true" Inherits="MutabakatCevap.Default" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Mutabakat Cevap</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Online mutabakat sistemi. Lütfen size gönderilen mutabakat mailindeki bağlantıyı kullanınız.</p>
    </form>
</body>
</html>
