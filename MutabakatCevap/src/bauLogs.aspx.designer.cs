namespace MutabakatCevap
{
    public partial class bauLogs
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblLogYolu;
    }
}
