namespace MutabakatCevap
{
    public partial class ChCevapla
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblFirmaUnvani;
        protected global::System.Web.UI.WebControls.Label lblSatir1;
        protected global::System.Web.UI.WebControls.Label lblSatir2;
        protected global::System.Web.UI.WebControls.Label lblBaBelgeSayisi;
        protected global::System.Web.UI.WebControls.Label lblBaBelgeTutari;
        protected global::System.Web.UI.WebControls.Label lblBsBelgeSayisi;
        protected global::System.Web.UI.WebControls.Label lblBsBelgeTutari;
        protected global::System.Web.UI.WebControls.TextBox txtCevaplayan;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox txtAciklama;
        protected global::System.Web.UI.WebControls.Button btnOnayla;
        protected global::System.Web.UI.WebControls.Button btnReddet;
    }
}
