/*
 * Confirms an answer just recorded: ChCevapla redirects here after it updates the log row. For the
 * session's GuidId the page reads the name, answer date, responder and status, each with its own
 * query on one connection, and fills the labels with them and fixed closing lines. Connection
 * details come from the prm1 and prm2 app settings and the session's server and sirket values. A
 * failed read is logged and leaves that value empty.
 */
using MutabakatDAL.Helpers;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web.UI;

namespace MutabakatCevap
{
    public partial class Sonuc : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string unvan = "";
            string tarih = "";
            string cevaplayan = "";
            string durum = "";
            try
            {
                // A missing setting makes ToString throw. The outer catch handles only
                // SqlException, so that exception leaves the handler and the labels are not
                // filled.
                string prm1 = ConfigurationManager.AppSettings["prm1"].ToString();
                string prm2 = ConfigurationManager.AppSettings["prm2"].ToString();



                string connstr = new SqlConnectionStringBuilder
                {
                    PersistSecurityInfo = true,
                    UserID = prm1,
                    Password = prm2,
                    InitialCatalog = Session["sirket"]?.ToString() ?? string.Empty,
                    DataSource = Session["server"]?.ToString() ?? string.Empty,
                    CurrentLanguage = "Turkish",
                    PacketSize = 4096
                }.ConnectionString;
                using (SqlConnection conn = new SqlConnection(connstr))
                {
                    try
                    {
                        // An open failure is only logged. Each query below then fails on its own
                        // and is caught, leaving its value empty.
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz("Connect olamadı.", ex);
                    }
                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [CariAdi] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            // When the GuidId key is missing, ToString throws here. That is caught
                            // and logged like any other failed read.
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            unvan = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz(ex);
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [CevaplananTarih] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // ToShortDateString follows the current thread culture. A NULL answer
                            // date makes the cast throw and leaves tarih empty.
                            tarih = ((DateTime)query.ExecuteScalar()).ToShortDateString();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz(ex);
                    }

                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [Cevaplayan] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            cevaplayan = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz(ex);
                    }
                    try
                    {
                        using (SqlCommand query = new SqlCommand("select [Durumu] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", conn))
                        {
                            query.Parameters.AddWithValue("@Guid", Session["GuidId"].ToString());
                            // Holds the status text that ChCevapla just wrote, for example
                            // Onaylandi or Reddedildi.
                            durum = (string)query.ExecuteScalar();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.Yaz(ex);
                    }


                    conn.Dispose();
                }
            }

            catch (SqlException ex)
            {
                Log.Instance.Yaz(ex);
            }

            // The labels are filled after the try, so they appear even when every read failed,
            // with blanks in the sentences.
            lblFirmaUnvani.Text = "Sayın : " + unvan;
            // Only the responder name is HTML-encoded, since it holds text typed on ChCevapla.
            lblSatir1.Text = tarih + " tarihinde " + Server.HtmlEncode(cevaplayan) + " tarafından ilgili mutabakat formu";
            lblSatir2.Text = "Kayıtlarımıza " + durum + " olarak kaydedilmiştir.";
            lblBaBelgeSayisi.Text = "Durumu hakkında sorunuz veya itirazınız var ise ";
            lblBaBelgeTutari.Text = "Firmamız Muhasebe departmanı ile irtibata geçebilirsiniz.";
            lblBsBelgeSayisi.Text = "Online mutabakat sistemini tercih ettiğiniz için teşekkür ederiz.";
            lblBsBelgeTutari.Text = "Saygılarımızla.";

        }
    }
}
