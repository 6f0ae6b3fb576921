namespace MutabakatCevap
{
    public partial class Hata
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
