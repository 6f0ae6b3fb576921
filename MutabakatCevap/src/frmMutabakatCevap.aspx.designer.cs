namespace MutabakatCevap
{

    public partial class frmMutabakatCevap
    {

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
