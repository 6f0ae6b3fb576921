<%@ Page Language="C#" AutoEventWireup="true" Inherits="MutabakatCevap.BaBsCevapla" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>BA/BS Mutabakatı</title>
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
        <p>Cevaplayan Adı Soyadı:
            <asp:TextBox ID="txtCevaplayan" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtCevaplayan" ErrorMessage="Lütfen adınızı ve soyadınızı giriniz." />
        </p>
        <p>Açıklama:
            <asp:TextBox ID="txtAciklama" runat="server" TextMode="MultiLine" />
        </p>
        <p>
            <asp:Button ID="btnOnayla" runat="server" Text="Onayla" OnClick="btnOnayla_Click" />
            <asp:Button ID="btnReddet" runat="server" Text="Reddet" OnClick="btnReddet_Click" />
        </p>
    </form>
</body>
</html>
