<%@ Page Language="C#" AutoEventWireup="true" Inherits="MutabakatCevap.Sonuc" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Mutabakat Sonucu</title>
</head>
<body>
    <form id="form1" runat="server">
        <p><asp:Label ID="lblFirmaUnvani" runat="server" /></p>
        <p><asp:Label ID="lblSatir1" runat="server" /></p>
        <p><asp:Label ID="lblSatir2" runat="server" /></p>
        <p><asp:Label ID="lblBaBelgeSayisi" runat="server" /></p>
        <p><asp:Label ID="lblBaBelgeTutari" runat="server" /></p>
        <p><asp:Label ID="lblBsBelgeSayisi" runat="server" /></p>
        <p><asp:Label ID="lblBsBelgeTutari" runat="server" /></p>
    </form>
</body>
</html>
