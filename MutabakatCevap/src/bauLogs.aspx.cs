/*
 * Logs each view of the page, then shows the IIS log path from FileOperation.GetIisLogPath. If
 * either step throws, the label shows the error message instead.
 */
using System;
using MutabakatDAL.Helpers;

namespace MutabakatCevap
{
    public partial class bauLogs : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Log.Instance.Yaz("Log sayfasına bakıldı");
                string iislogpath = FileOperation.GetIisLogPath();
                lblLogYolu.Text = iislogpath;
            }
            catch (Exception ex)
            {
                lblLogYolu.Text = "Hata oluştu. " + ex.Message;
            }
        }
    }
}
