<%@ Page Language="C#" AutoEventWireup="true" Inherits="MutabakatCevap.frmMutabakatCevap" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Mutabakat Cevap</title>
</head>
<body>
    <form id="form1" runat="server">

    </form>
</body>
</html>
