/*
 * Starts the web application by running deploy/baslat.sh with bash on loopback ports chosen at
 * runtime and a fresh temp working folder, then waits until the SQL, SMTP and HTTP ports all
 * answer. One such Site is shared by every test class in the xUnit "Site" collection. Its helpers
 * build databases from App_Data/Sema.sql and read and write rows through SqlClient, using
 * credentials taken from Web.config. They also read what the application appended to its log file
 * and collect delivered mail files. Mail decodes a raw message, Tarayici drives pages with a
 * cookie-keeping HttpClient and posts forms back, and GirisIsteyenSmtp is a one-connection SMTP
 * server that records AUTH LOGIN user names.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace MutabakatCevap.Tests
{
    /// <summary>
    /// xUnit builds one Site for all classes marked [Collection("Site")] and disposes it after the
    /// last of them, so the site script is started only once for the collection.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteKoleksiyonu : ICollectionFixture<Site>
    {
    }

    /// <summary>
    /// The site as deploy/baslat.sh serves it (nginx, mono-fastcgi-server4, the SQL Server stand-in
    /// and aiosmtpd), on free ports, with its own data and mail folders.
    /// </summary>
    public class Site : IDisposable
    {
        public readonly string Kok, WebKoku, Veri, Posta;
        public readonly int WebPort, SqlPort, SmtpPort;
        readonly string prm1, prm2;
        readonly Process surec;
        /// <summary>
        /// Suffix counter for database names, incremented with Interlocked so two concurrent
        /// VeritabaniOlustur calls still get different names.
        /// </summary>
        int sayac;

        public Site()
        {
            // Walks up from the test binary folder until a folder holding MutabakatCevap.sln is
            // found. TrimEnd is needed because BaseDirectory ends in a slash, and GetDirectoryName
            // of "a/b/" would return "a/b" again. If no ancestor holds the file, the walk ends in
            // an exception once the root is passed.
            Kok = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Kok, "MutabakatCevap.sln")))
            {
                Kok = Path.GetDirectoryName(Kok.TrimEnd('/'));
            }
            WebKoku = Path.Combine(Kok, "MutabakatCevap", "src");
            // Every add element in Web.config is scanned; First throws if the prm1 or prm2 key is
            // absent, and these two values become the user and password in Baglanti.
            XElement[] ayarlar = XDocument.Load(Path.Combine(WebKoku, "Web.config")).Descendants("add").ToArray();
            prm1 = ayarlar.First(a => (string)a.Attribute("key") == "prm1").Attribute("value").Value;
            prm2 = ayarlar.First(a => (string)a.Attribute("key") == "prm2").Attribute("value").Value;
            // The Guid makes the working folder unique, so data and mail from other runs never
            // mix; the script receives it as CALISMA.
            string calisma = Path.Combine(Path.GetTempPath(), "mutabakat-test-" + Guid.NewGuid().ToString("N"));
            Veri = Path.Combine(calisma, "veri");
            Posta = Path.Combine(calisma, "posta");
            WebPort = BosPort();
            SqlPort = BosPort();
            SmtpPort = BosPort();
            ProcessStartInfo bilgi = new ProcessStartInfo("bash", Path.Combine(Kok, "deploy", "baslat.sh")) { UseShellExecute = false };
            bilgi.EnvironmentVariables["WEB_PORT"] = WebPort.ToString();
            // The FastCGI port is only handed to the script and is not kept, since no helper talks
            // to it.
            bilgi.EnvironmentVariables["FCGI_PORT"] = BosPort().ToString();
            bilgi.EnvironmentVariables["SQL_PORT"] = SqlPort.ToString();
            bilgi.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
            bilgi.EnvironmentVariables["CALISMA"] = calisma;
            surec = Process.Start(bilgi);
            // Ready means both TCP ports accept and the root page returns a non-empty body. Each
            // failed attempt sleeps 500 ms, so about a minute of failures leads to the exception
            // below.
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", SqlPort).Close();
                    new TcpClient("127.0.0.1", SmtpPort).Close();
                    if (new WebClient().DownloadString("http://127.0.0.1:" + WebPort + "/").Length > 0)
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(500);
                }
            }
            throw new Exception("The site did not start.");
        }

        public void Dispose()
        {
            // SIGTERM goes to the bash process through the kill command, then the test waits up to
            // 20 seconds for it to exit.
            Process.Start("kill", "-TERM " + surec.Id).WaitForExit();
            surec.WaitForExit(20000);
        }

        public static int BosPort()
        {
            // Binding to port 0 lets the OS choose a free loopback port; the listener is stopped
            // right away so the script can bind that port itself.
            TcpListener dinleyici = new TcpListener(IPAddress.Loopback, 0);
            dinleyici.Start();
            int port = ((IPEndPoint)dinleyici.LocalEndpoint).Port;
            dinleyici.Stop();
            return port;
        }

        /// <summary>A new company database made from the schema, through SqlClient and the stand-in.</summary>
        public string VeritabaniOlustur(string ad = "FIRMA")
        {
            // With the default name, the first call yields "FIRMA1" and the next "FIRMA2".
            ad += Interlocked.Increment(ref sayac);
            // An empty <name>.sqlite file is written under Veri before the schema is run with that
            // name as InitialCatalog.
            File.WriteAllBytes(Path.Combine(Veri, ad + ".sqlite"), new byte[0]);
            Calistir(ad, File.ReadAllText(Path.Combine(WebKoku, "App_Data", "Sema.sql")), new Dictionary<string, object>());
            return ad;
        }

        public void Ekle(string veritabani, string tablo, object satir)
        {
            // Property names of the given object serve as both column names and parameter names;
            // new { Guid = "g", Tutar = 5 } gives INSERT INTO [T] ([Guid],[Tutar]) VALUES
            // (@Guid,@Tutar).
            Dictionary<string, object> degerler = satir.GetType().GetProperties().ToDictionary(o => o.Name, o => o.GetValue(satir));
            Calistir(veritabani, "INSERT INTO [" + tablo + "] ([" + string.Join("],[", degerler.Keys) + "]) VALUES (@" +
                string.Join(",@", degerler.Keys) + ")", degerler);
        }

        public object Oku(string veritabani, string kolon, string guid)
        {
            using (SqlConnection baglanti = new SqlConnection(Baglanti(veritabani)))
            using (SqlCommand komut = new SqlCommand("SELECT [" + kolon + "] FROM [_Lannezo_Mutabakat_Log] WHERE [Guid]=@Guid", baglanti))
            {
                baglanti.Open();
                komut.Parameters.AddWithValue("@Guid", guid);
                // ExecuteScalar returns null when no row has that Guid, and DBNull when the row
                // exists but the column is NULL.
                return komut.ExecuteScalar();
            }
        }

        void Calistir(string veritabani, string sql, Dictionary<string, object> degerler)
        {
            // Each call opens its own connection and disposes it afterwards, so no connection is
            // held between helper calls.
            using (SqlConnection baglanti = new SqlConnection(Baglanti(veritabani)))
            using (SqlCommand komut = new SqlCommand(sql, baglanti))
            {
                baglanti.Open();
                foreach (KeyValuePair<string, object> deger in degerler)
                {
                    komut.Parameters.AddWithValue("@" + deger.Key, deger.Value);
                }
                komut.ExecuteNonQuery();
            }
        }

        string Baglanti(string veritabani)
        {
            return new SqlConnectionStringBuilder { UserID = prm1, Password = prm2, InitialCatalog = veritabani, DataSource = "127.0.0.1," + SqlPort }.ConnectionString;
        }

        /// <summary>The link of a reconciliation mail.</summary>
        public string Link(string guid, string veritabani)
        {
            // Id carries the guid unchanged, while the server address and database name are passed
            // through frmMutabakatCevap.Sifrele with Encoding.Unicode. The result is a
            // site-relative path for Tarayici.Ac.
            return "/frmMutabakatCevap.aspx?Id=" + guid + "&Id2=" + frmMutabakatCevap.Sifrele("127.0.0.1," + SqlPort, Encoding.Unicode) +
                "&Id3=" + frmMutabakatCevap.Sifrele(veritabani, Encoding.Unicode);
        }

        public string LogDosyasi
        {
            // The log lives in the source tree rather than the temp folder, so it outlives runs;
            // tests compare lengths instead of reading it whole.
            get { return Path.Combine(WebKoku, "App_Data", "Logs", "Log.txt"); }
        }

        public long LogUzunlugu()
        {
            // Returns 0 when the file does not exist yet, so a later YeniLog(0) returns the whole
            // file.
            return File.Exists(LogDosyasi) ? new FileInfo(LogDosyasi).Length : 0;
        }

        /// <summary>What the application logged since the log had the given length.</summary>
        public string YeniLog(long uzunluk)
        {
            byte[] log = File.ReadAllBytes(LogDosyasi);
            // Returns the bytes past the earlier length, decoded as UTF-8; a length of 100 before
            // and 160 after gives the last 60 bytes.
            return Encoding.UTF8.GetString(log, (int)uzunluk, log.Length - (int)uzunluk);
        }

        /// <summary>The mails that reached the given address.</summary>
        public Mail[] Mailler(string kime)
        {
            // Only files in the new subfolder are read, and a mail counts when its text contains
            // "X-RcptTo: " plus the address. An empty array comes back while that folder does not
            // exist.
            string klasor = Path.Combine(Posta, "new");
            return Directory.Exists(klasor) ? Directory.GetFiles(klasor).Select(File.ReadAllText)
                .Where(m => m.Contains("X-RcptTo: " + kime)).Select(m => new Mail(m)).ToArray() : new Mail[0];
        }
    }

    /// <summary>An SMTP server that asks for AUTH LOGIN, as Mono's SmtpClient gives it, and keeps the user names.</summary>
    public class GirisIsteyenSmtp
    {
        readonly TcpListener dinleyici = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Kullanicilar = new List<string>();

        public GirisIsteyenSmtp()
        {
            // The listener starts in the constructor, so Port is valid at once and a client can
            // connect before the thread reaches AcceptTcpClient.
            dinleyici.Start();
            new Thread(Dinle) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)dinleyici.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Accepts exactly one connection; once it ends, the thread ends and later connections are
        /// never served.
        /// </summary>
        void Dinle()
        {
            using (TcpClient istemci = dinleyici.AcceptTcpClient())
            {
                StreamReader okuyucu = new StreamReader(istemci.GetStream());
                StreamWriter yazici = new StreamWriter(istemci.GetStream()) { AutoFlush = true };
                yazici.Write("220 test\r\n");
                for (string satir = okuyucu.ReadLine(); satir != null && satir != "QUIT"; satir = okuyucu.ReadLine())
                {
                    if (satir.StartsWith("EHLO"))
                    {
                        // Advertises AUTH LOGIN as the only extension, so the client has to
                        // authenticate.
                        yazici.Write("250-test\r\n250 AUTH LOGIN\r\n");
                    }
                    else if (satir == "AUTH LOGIN")
                    {
                        // The first reply line is base64-decoded and kept as the user name; the
                        // second line is read and discarded, and 235 is always answered.
                        yazici.Write("334 VXNlcm5hbWU6\r\n");
                        Kullanicilar.Add(Encoding.UTF8.GetString(Convert.FromBase64String(okuyucu.ReadLine())));
                        yazici.Write("334 UGFzc3dvcmQ6\r\n");
                        okuyucu.ReadLine();
                        yazici.Write("235 ok\r\n");
                    }
                    else if (satir == "DATA")
                    {
                        yazici.Write("354 go\r\n");
                        // Consumes the message body up to the lone "." line that ends DATA.
                        while (okuyucu.ReadLine() != ".")
                        {
                        }
                        yazici.Write("250 ok\r\n");
                    }
                    else
                    {
                        // Every other command, such as MAIL FROM or RCPT TO, is accepted with 250.
                        yazici.Write("250 ok\r\n");
                    }
                }
                yazici.Write("221 bye\r\n");
            }
        }
    }

    /// <summary>A mail as Mono's SmtpClient writes it: Q-encoded subject, base64 parts.</summary>
    public class Mail
    {
        public readonly string Konu, Govde = "";
        public readonly bool Pdf;

        public Mail(string ham)
        {
            // Reads only the first physical Subject line. Each =?utf-8?Q?...?= word is split
            // around =XX tokens; those become hex bytes, and other text becomes ASCII with '_' as
            // a space, and the bytes are decoded as UTF-8. For example,
            // "=?utf-8?Q?Mutabakat_=C3=BC?=" becomes "Mutabakat ü".
            Konu = Regex.Replace(Regex.Match(ham, @"^Subject: (.*?)\r?$", RegexOptions.Multiline).Groups[1].Value, @"=\?utf-8\?Q\?(.*?)\?=",
                e => Encoding.UTF8.GetString(Regex.Split(e.Groups[1].Value, "(=[0-9A-F]{2})").SelectMany(p => p.StartsWith("=") && p.Length == 3 ?
                    new[] { Convert.ToByte(p.Substring(1), 16) } : Encoding.ASCII.GetBytes(p.Replace('_', ' '))).ToArray()), RegexOptions.IgnoreCase);
            // Blocks between blank lines that contain only base64 characters and line breaks are
            // decoded and appended to Govde. Header blocks fail the pattern because of their
            // colons and spaces. Pdf is set once any decoded block starts with "%PDF".
            foreach (string parca in Regex.Split(ham, @"\r?\n\r?\n").Select(p => p.Trim()))
            {
                if (Regex.IsMatch(parca, @"^[A-Za-z0-9+/=\r\n]+$"))
                {
                    string icerik = Encoding.UTF8.GetString(Convert.FromBase64String(parca));
                    Pdf |= icerik.StartsWith("%PDF");
                    Govde += icerik;
                }
            }
        }
    }

    /// <summary>A browser: keeps the session cookie, follows redirects, posts the page's form back.</summary>
    public class Tarayici
    {
        readonly HttpClient istemci;
        readonly string adres;
        public string Yol, Sayfa;

        public Tarayici(Site site)
        {
            adres = "http://127.0.0.1:" + site.WebPort;
            // The CookieContainer carries the session cookie from Ac into later Tikla posts;
            // redirects are followed by the handler, so Oku sees the final response.
            istemci = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        }

        public void Ac(string yol)
        {
            Oku(istemci.GetAsync(adres + yol).Result);
        }

        /// <summary>Posts the form back with the page's hidden fields, as the given button's click.</summary>
        public void Tikla(string dugme, string cevaplayan, string aciklama)
        {
            // Matches hidden inputs only when their attributes appear in the order type, name, id,
            // value; values are HTML-decoded because the page writes them encoded.
            Dictionary<string, string> alanlar = Regex.Matches(Sayfa, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(e => e.Groups[1].Value, e => WebUtility.HtmlDecode(e.Groups[2].Value));
            alanlar["txtCevaplayan"] = cevaplayan;
            alanlar["txtAciklama"] = aciklama;
            // Sends the button's own name and value, as a browser does for the clicked submit
            // button; if the button is not found, its value is empty.
            alanlar[dugme] = Regex.Match(Sayfa, "name=\"" + dugme + "\" value=\"([^\"]*)\"").Groups[1].Value;
            Oku(istemci.PostAsync(adres + Yol, new FormUrlEncodedContent(alanlar)).Result);
        }

        void Oku(HttpResponseMessage yanit)
        {
            // Yol is the final path after redirects, without the query string, and Tikla posts
            // back to it.
            Yol = yanit.RequestMessage.RequestUri.AbsolutePath;
            Sayfa = Encoding.UTF8.GetString(yanit.Content.ReadAsByteArrayAsync().Result);
        }

        public string Etiket(string id)
        {
            // Returns the decoded inner text of the span with exactly this id, or an empty string
            // when none matches; Singleline lets the text span lines.
            return WebUtility.HtmlDecode(Regex.Match(Sayfa, "<span id=\"" + id + "\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value);
        }
    }
}
