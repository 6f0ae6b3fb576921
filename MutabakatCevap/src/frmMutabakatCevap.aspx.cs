/*
 * Sends an incoming request on to one of three pages. Page_Load reads the Id, Id2 and Id3 query
 * values, hex-decodes Id2 and Id3 with SifreCoz, and stores all three in Session. It then connects
 * with BaglantiCumlesi, looks up the row with that Guid in _Lannezo_Mutabakat_Log, and redirects
 * by its Durumu and Tur columns. Encrypt/Decrypt (DES plus Base64) and Sifrele/SifreCoz (hex) are
 * paired helpers that log failures instead of throwing.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using MutabakatDAL.Helpers;

namespace MutabakatCevap
{
    public partial class frmMutabakatCevap : System.Web.UI.Page
    {

        /// <summary>
        /// Page_Load fills these from the query string, and BaglantiCumlesi reads them with prm1
        /// and prm2, so they must be set before a connection is built.
        /// </summary>
        string GuidId = string.Empty;
        string server = string.Empty;
        string sirket = string.Empty;
        private string prm1 { get; set; }
        private string prm2 { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Id is used unchanged as the lookup key, while Id2 and Id3 arrive as hex of
                // UTF-16 bytes.
                GuidId = Request.QueryString["Id"];
                server = SifreCoz(Request.QueryString["Id2"], Encoding.Unicode);
                // Only the text before the first comma is checked against the semicolon-separated
                // sunucular list, so "db1,1433" passes if the list holds "db1". A missing setting
                // throws here, which skips the Session writes below.
                if (!ConfigurationManager.AppSettings["sunucular"].Split(';').Contains(server.Split(',')[0]))
                {
                    server = string.Empty;
                }
                sirket = SifreCoz(Request.QueryString["Id3"], Encoding.Unicode);

                // Blank values are only logged, not rejected, and each is written to Session
                // either way.
                if (string.IsNullOrWhiteSpace(GuidId))
                {
                    Log.Instance.Yaz("frmMutabakatCevap GuidId boş.");
                }
                Session["GuidId"] = GuidId;

                if (string.IsNullOrWhiteSpace(server))
                {
                    Log.Instance.Yaz("frmMutabakatCevap server okunamadı.");
                }
                Session["server"] = server;

                if (string.IsNullOrWhiteSpace(sirket))
                {
                    Log.Instance.Yaz("frmMutabakatCevap şirket okunamadı.");
                }
                Session["sirket"] = sirket;
            }
            catch (Exception ex)
            {
                Log.Instance.Yaz(ex);
            }

            // Durum stays empty when the lookup fails or the column is NULL, because the cast
            // throws and is caught. It is null when no row matches. Both cases fall through to the
            // Tur lookup.
            string Durum = string.Empty;
            try
            {
                // These are read before BaglantiCumlesi, which uses them as credentials. A missing
                // setting throws, and the error is logged below.
                prm1 = ConfigurationManager.AppSettings["prm1"].ToString();
                prm2 = ConfigurationManager.AppSettings["prm2"].ToString();
                string constring = BaglantiCumlesi();
                using (SqlConnection con = new SqlConnection(constring))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand("select [Durumu] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", con))
                    {
                        // A null Id is sent as DBNull, so Guid=@Guid matches no row instead of
                        // failing on an unset parameter.
                        cmd.Parameters.AddWithValue("@Guid", (object)GuidId ?? DBNull.Value);
                        Durum = (string)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.Yaz(ex);
            }
            // Any status other than "Mail Gonderildi" redirects to OncedenCevaplanmis.aspx.
            if (!string.IsNullOrWhiteSpace(Durum) && Durum != "Mail Gonderildi")
            {
                Response.Redirect("OncedenCevaplanmis.aspx");
            }
            else
            {
                string Tur = string.Empty;
                try
                {
                    prm1 = ConfigurationManager.AppSettings["prm1"].ToString();
                    prm2 = ConfigurationManager.AppSettings["prm2"].ToString();
                    string constring = BaglantiCumlesi();
                    using (SqlConnection con = new SqlConnection(constring))
                    {
                        con.Open();
                        using (SqlCommand cmd = new SqlCommand("select [Tur] from [_Lannezo_Mutabakat_Log]  where Guid=@Guid", con))
                        {
                            cmd.Parameters.AddWithValue("@Guid", (object)GuidId ?? DBNull.Value);
                            Tur = (string)cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance.Yaz(ex);
                }
                // Only an exact "BaBs" goes to BaBsCevapla.aspx; every other value, including null
                // or a failed lookup, goes to ChCevapla.aspx.
                if (Tur == "BaBs")
                {
                    Response.Redirect("BaBsCevapla.aspx");
                }
                else
                {
                    Response.Redirect("ChCevapla.aspx");

                }
            }

        }
        /// <summary>
        /// Builds the connection string from the current fields. The server keeps any ",port"
        /// suffix, because the allow-list check looked only before the comma. A rejected server
        /// leaves DataSource empty, so Open fails and is logged. PersistSecurityInfo keeps the
        /// password in the open connection's ConnectionString.
        /// </summary>
        private string BaglantiCumlesi()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.PersistSecurityInfo = true;
            builder.UserID = prm1 ?? string.Empty;
            builder.Password = prm2 ?? string.Empty;
            builder.InitialCatalog = sirket ?? string.Empty;
            builder.DataSource = server ?? string.Empty;
            builder.CurrentLanguage = "Turkish";
            builder.PacketSize = 4096;
            return builder.ConnectionString;
        }
        /// <summary>
        /// DES-encrypts the UTF-8 bytes of StringValue with the fixed key and IV in the provider's
        /// default mode and padding, and returns Base64.
        /// </summary>
        public string Encrypt(string StringValue)
        {
            byte[] key = new byte[0];
            byte[] iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            MemoryStream ms = null;
            try
            {
                key = Encoding.UTF8.GetBytes("KEY_HERE");
                byte[] buffer = Encoding.UTF8.GetBytes(StringValue);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                ICryptoTransform desencrypt = des.CreateEncryptor(key, iv);
                ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, desencrypt, CryptoStreamMode.Write);
                cs.Write(buffer, 0, buffer.Length);
                cs.FlushFinalBlock();
            }
            catch (Exception ex)
            {
                Log.Instance.Yaz(ex);
            }
            // After a caught exception, ms is either null, which gives an empty string, or holds
            // only what was written before the failure.
            return Convert.ToBase64String(ms?.ToArray() ?? new byte[0]);

        }
        /// <summary>
        /// Reverses Encrypt with the same key and IV.
        /// </summary>
        public string Decrypt(string StringValue)
        {
            byte[] key = new byte[0];
            byte[] iv = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            MemoryStream ms = null;
            try
            {
                key = Encoding.UTF8.GetBytes("KEY_HERE");
                byte[] buffer = Convert.FromBase64String(StringValue);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                ICryptoTransform desencrypt = des.CreateDecryptor(key, iv);
                ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, desencrypt, CryptoStreamMode.Write);
                cs.Write(buffer, 0, buffer.Length);
                cs.FlushFinalBlock();
            }
            catch (Exception ex)
            {
                Log.Instance.Yaz(ex);
            }
            // Invalid Base64 or bad padding is logged, and the method then returns an empty string
            // or whatever was decrypted so far.
            return Encoding.UTF8.GetString(ms?.ToArray() ?? new byte[0]);
        }
        /// <summary>
        /// Writes each byte of input in the given encoding as two uppercase hex digits, so "A" in
        /// Encoding.Unicode becomes bytes 41 00 and then "4100".
        /// </summary>
        public static string Sifrele(string input, Encoding encoding)
        {
            try
            {
                byte[] bytes = encoding.GetBytes(input);
                StringBuilder sb = new StringBuilder(bytes.Length * 2);

                foreach (byte b in bytes)
                {
                    sb.AppendFormat("{0:X2}", b);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                Log.Instance.Yaz("Sifrele");
                Log.Instance.Yaz(ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Reverses Sifrele after dropping everything from the first comma, so "4100,x" gives
        /// "4100", then bytes 41 00, then "A". A null or odd-length input throws inside the try and
        /// returns an empty string.
        /// </summary>
        public static string SifreCoz(string hexInput, Encoding encoding)
        {
            try
            {
                if (hexInput.Contains(","))
                {
                    hexInput = hexInput.Split(',')[0];
                }
                int outputLength = hexInput.Length;
                byte[] bytes = new Byte[outputLength / 2];
                for (int i = 0; i < outputLength; i += 2)
                    bytes[i / 2] = Convert.ToByte(hexInput.Substring(i, 2), 16);
                return encoding.GetString(bytes);
            }
            catch (Exception ex)
            {
                Log.Instance.Yaz("SifreCoz");
                Log.Instance.Yaz(ex);
                return string.Empty;
            }
        }
    }


}
