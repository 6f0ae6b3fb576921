<%@ Application Language="C#" Inherits="MutabakatCevap.Global" %>
