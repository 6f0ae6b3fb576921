// Stand-in for Microsoft SQL Server, which can't be had on these machines. A small TDS 7.4 server
// that answers only what System.Data.SqlClient needs for this application (PRELOGIN without
// encryption, LOGIN7 with an SQL login, SQL batches and sp_executesql RPCs) and hands the SQL on,
// as written, to SQLite through Mono.Data.Sqlite. Each database is the SQLite file
// <data folder>/<database>.sqlite.
// Usage: mono SqlServerStandIn.exe <port> <data folder> <user> <password>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            // Listens only on the loopback address, so only clients on the same machine can
            // connect, unlike SQL Server, which listens on whatever addresses it is configured
            // for.
            TcpListener dinleyici = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            dinleyici.Start();
            Console.WriteLine("SQL Server stand-in: 127.0.0.1:" + args[0] + ", data " + args[1]);
            while (true)
            {
                TcpClient istemci = dinleyici.AcceptTcpClient();
                Oturum oturum = new Oturum(istemci, args[1], args[2], args[3]);
                new Thread(oturum.Calis) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection.</summary>
    class Oturum
    {
        const int PaketBoyu = 4096;
        /// <summary>
        /// Every nvarchar column is described with this one collation, whereas SQL Server sends
        /// each column's own collation.
        /// </summary>
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime Baz = new DateTime(1900, 1, 1);

        readonly TcpClient istemci;
        readonly NetworkStream akis;
        readonly string veriKlasoru, kullanici, sifre;
        SqliteConnection baglanti;

        public Oturum(TcpClient istemci, string veriKlasoru, string kullanici, string sifre)
        {
            this.istemci = istemci;
            akis = istemci.GetStream();
            this.veriKlasoru = veriKlasoru;
            this.kullanici = kullanici;
            this.sifre = sifre;
        }

        public void Calis()
        {
            try
            {
                while (true)
                {
                    byte tip;
                    byte[] mesaj = MesajOku(out tip);
                    if (mesaj == null)
                    {
                        break;
                    }
                    if (tip == 18)
                    {
                        // PRELOGIN: VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off).
                        Gonder(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                            15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
                    }
                    else if (tip == 16)
                    {
                        if (!Giris(mesaj))
                        {
                            break;
                        }
                    }
                    else if (tip == 1)
                    {
                        int basliklar = BitConverter.ToInt32(mesaj, 0);
                        Gonder(Calistir(Encoding.Unicode.GetString(mesaj, basliklar, mesaj.Length - basliklar), null, false));
                    }
                    else if (tip == 3)
                    {
                        Gonder(Rpc(mesaj));
                    }
                    else if (tip == 6)
                    {
                        // Attention: acknowledge the cancel.
                        Yazici y = new Yazici();
                        y.Done(0xFD, 0x20, 0, 0);
                        Gonder(y.Bayt());
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (baglanti != null)
                {
                    baglanti.Dispose();
                }
                istemci.Close();
            }
        }

        /// <summary>LOGIN7: checks the login, opens the database's SQLite file.</summary>
        bool Giris(byte[] m)
        {
            string ad = Metin(m, 40);
            byte[] s = new byte[BitConverter.ToUInt16(m, 46) * 2];
            for (int i = 0; i < s.Length; i++)
            {
                int b = m[BitConverter.ToUInt16(m, 44) + i] ^ 0xA5;
                s[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            string veritabani = Metin(m, 68);
            string dosya = Path.Combine(veriKlasoru, veritabani + ".sqlite");
            Yazici y = new Yazici();
            // Only the single user and password given on the command line are accepted, whereas
            // SQL Server checks against its own logins.
            if (ad != kullanici || Encoding.Unicode.GetString(s) != sifre)
            {
                y.Hata(18456, 14, "Login failed for user '" + ad + "'.");
                y.Done(0xFD, 0x02, 0, 0);
                Gonder(y.Bayt());
                return false;
            }
            if (veritabani.Length == 0 || !File.Exists(dosya))
            {
                y.Hata(4060, 11, "Cannot open database \"" + veritabani + "\" requested by the login. The login failed.");
                y.Done(0xFD, 0x02, 0, 0);
                Gonder(y.Bayt());
                return false;
            }
            baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dosya, Version = 3 }.ConnectionString);
            baglanti.Open();

            Yazici ack = new Yazici();
            ack.W.Write((byte)1);
            ack.W.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.W.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            y.Jeton(0xAD, ack);

            Yazici env = new Yazici();
            env.W.Write((byte)1);
            env.BVarChar(veritabani);
            env.BVarChar("master");
            y.Jeton(0xE3, env);

            env = new Yazici();
            env.W.Write((byte)7);
            env.W.Write((byte)Collation.Length);
            env.W.Write(Collation);
            env.W.Write((byte)0);
            y.Jeton(0xE3, env);

            y.Done(0xFD, 0, 0, 0);
            Gonder(y.Bayt());
            return true;
        }

        static string Metin(byte[] m, int konum)
        {
            return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, konum), BitConverter.ToUInt16(m, konum + 2) * 2);
        }

        /// <summary>RPC: sp_executesql, whose first value is the SQL and the rest its parameters.</summary>
        byte[] Rpc(byte[] m)
        {
            int p = BitConverter.ToInt32(m, 0);
            int adUzunlugu = BitConverter.ToUInt16(m, p);
            p += 2;
            if (adUzunlugu != 0xFFFF || BitConverter.ToUInt16(m, p) != 10)
            {
                Yazici y = new Yazici();
                y.Hata(2812, 16, "Only sp_executesql is supported.");
                y.Done(0xFE, 0x02, 0, 0);
                return y.Bayt();
            }
            p += 4;
            List<KeyValuePair<string, object>> degerler = new List<KeyValuePair<string, object>>();
            while (p < m.Length && m[p] < 0x80)
            {
                string ad = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                p += 1 + m[p] * 2 + 1;
                degerler.Add(new KeyValuePair<string, object>(ad, DegerOku(m, ref p)));
            }
            // The second value, sp_executesql's parameter declarations, is skipped. Parameters are
            // bound to SQLite by name with the types read from the wire, whereas SQL Server types
            // them by those declarations.
            return Calistir((string)degerler[0].Value, degerler.GetRange(Math.Min(2, degerler.Count), Math.Max(0, degerler.Count - 2)), true);
        }

        /// <summary>Reads a parameter's TYPE_INFO and value.</summary>
        static object DegerOku(byte[] m, ref int p)
        {
            byte tip = m[p++];
            if (tip == 0xE7 || tip == 0xEF)
            {
                int enCok = BitConverter.ToUInt16(m, p);
                p += 2 + 5;
                if (enCok == 0xFFFF)
                {
                    ulong toplam = BitConverter.ToUInt64(m, p);
                    p += 8;
                    if (toplam == ulong.MaxValue)
                    {
                        return DBNull.Value;
                    }
                    StringBuilder sb = new StringBuilder();
                    int parca;
                    while ((parca = BitConverter.ToInt32(m, p)) != 0)
                    {
                        sb.Append(Encoding.Unicode.GetString(m, p + 4, parca));
                        p += 4 + parca;
                    }
                    p += 4;
                    return sb.ToString();
                }
                int uzunluk = BitConverter.ToUInt16(m, p);
                p += 2;
                if (uzunluk == 0xFFFF)
                {
                    return DBNull.Value;
                }
                p += uzunluk;
                return Encoding.Unicode.GetString(m, p - uzunluk, uzunluk);
            }
            if (tip == 0x6A || tip == 0x6C)
            {
                byte olcek = m[p + 2];
                p += 3;
                int n = m[p++];
                if (n == 0)
                {
                    return DBNull.Value;
                }
                byte[] b = new byte[12];
                Buffer.BlockCopy(m, p + 1, b, 0, Math.Min(12, n - 1));
                decimal d = new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), m[p] == 0, olcek);
                p += n;
                return d;
            }
            if (tip == 0x26 || tip == 0x68 || tip == 0x6D || tip == 0x6F)
            {
                p++;
                int n = m[p++];
                p += n;
                int k = p - n;
                if (n == 0)
                {
                    return DBNull.Value;
                }
                if (tip == 0x68)
                {
                    return m[k] != 0;
                }
                if (tip == 0x6D)
                {
                    return n == 4 ? BitConverter.ToSingle(m, k) : BitConverter.ToDouble(m, k);
                }
                if (tip == 0x6F)
                {
                    return Baz.AddDays(BitConverter.ToInt32(m, k)).AddTicks(BitConverter.ToUInt32(m, k + 4) * 100000L / 3);
                }
                return n == 8 ? BitConverter.ToInt64(m, k) : n == 4 ? BitConverter.ToInt32(m, k) : n == 2 ? BitConverter.ToInt16(m, k) : (long)m[k];
            }
            // Parameters of any other type, such as varbinary or uniqueidentifier, throw here,
            // outside Calistir's try. Calis then closes the connection without sending an error
            // token, while SQL Server accepts those types.
            throw new NotSupportedException("TDS type 0x" + tip.ToString("X2"));
        }

        /// <summary>Runs the SQL on SQLite and writes its result set or row count, or the error.</summary>
        byte[] Calistir(string sql, List<KeyValuePair<string, object>> parametreler, bool rpc)
        {
            Yazici y = new Yazici();
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            ushort devam = rpc ? (ushort)1 : (ushort)0;
            try
            {
                using (SqliteCommand komut = new SqliteCommand(sql, baglanti))
                {
                    if (parametreler != null)
                    {
                        foreach (KeyValuePair<string, object> parametre in parametreler)
                        {
                            komut.Parameters.Add(new SqliteParameter(parametre.Key, parametre.Value));
                        }
                    }
                    using (SqliteDataReader okuyucu = komut.ExecuteReader())
                    {
                        if (okuyucu.FieldCount == 0)
                        {
                            y.Done(done, (ushort)(devam | 0x10), 0xC5, Math.Max(0, okuyucu.RecordsAffected));
                        }
                        else
                        {
                            List<object[]> satirlar = new List<object[]>();
                            while (okuyucu.Read())
                            {
                                object[] satir = new object[okuyucu.FieldCount];
                                okuyucu.GetValues(satir);
                                satirlar.Add(satir);
                            }
                            Kolon[] kolonlar = new Kolon[okuyucu.FieldCount];
                            for (int i = 0; i < kolonlar.Length; i++)
                            {
                                object ilk = satirlar.Count > 0 ? satirlar[0][i] : DBNull.Value;
                                kolonlar[i] = new Kolon(okuyucu.GetName(i), okuyucu.GetDataTypeName(i), ilk);
                            }
                            y.W.Write((byte)0x81);
                            y.W.Write((ushort)kolonlar.Length);
                            foreach (Kolon kolon in kolonlar)
                            {
                                y.W.Write(0);
                                y.W.Write((ushort)1);
                                kolon.TipYaz(y);
                                y.BVarChar(kolon.Ad);
                            }
                            foreach (object[] satir in satirlar)
                            {
                                y.W.Write((byte)0xD1);
                                for (int i = 0; i < kolonlar.Length; i++)
                                {
                                    kolonlar[i].DegerYaz(y, satir[i]);
                                }
                            }
                            y.Done(done, (ushort)(devam | 0x10), 0xC1, satirlar.Count);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                y = new Yazici();
                // Every failure is reported as error 50000, severity 16, with SQLite's message,
                // while SQL Server gives each error its own number and text.
                y.Hata(50000, 16, ex.Message);
                y.Done(done, (ushort)(devam | 0x02), 0, 0);
            }
            if (rpc)
            {
                y.W.Write((byte)0x79);
                y.W.Write(0);
                y.Done(0xFE, 0, 0xE0, 0);
            }
            return y.Bayt();
        }

        byte[] MesajOku(out byte tip)
        {
            tip = 0;
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                byte[] baslik = TamOku(8);
                if (baslik == null)
                {
                    return null;
                }
                tip = baslik[0];
                byte[] govde = TamOku(((baslik[2] << 8) | baslik[3]) - 8);
                if (govde == null)
                {
                    return null;
                }
                ms.Write(govde, 0, govde.Length);
                if ((baslik[1] & 1) != 0)
                {
                    return ms.ToArray();
                }
            }
        }

        byte[] TamOku(int n)
        {
            byte[] b = new byte[n];
            for (int okunan = 0, k; okunan < n; okunan += k)
            {
                k = akis.Read(b, okunan, n - okunan);
                if (k == 0)
                {
                    return null;
                }
            }
            return b;
        }

        /// <summary>Sends a tabular result in packets of the login's packet size.</summary>
        void Gonder(byte[] veri)
        {
            int konum = 0;
            byte no = 1;
            do
            {
                // Packets are cut at 4096 bytes, and no packet-size change is sent at login,
                // whatever size LOGIN7 asks for. SQL Server settles the size with the client and
                // reports it.
                int n = Math.Min(PaketBoyu - 8, veri.Length - konum);
                byte[] paket = new byte[n + 8];
                paket[0] = 4;
                paket[1] = (byte)(konum + n >= veri.Length ? 1 : 0);
                paket[2] = (byte)((n + 8) >> 8);
                paket[3] = (byte)(n + 8);
                paket[6] = no++;
                Buffer.BlockCopy(veri, konum, paket, 8, n);
                akis.Write(paket, 0, paket.Length);
                konum += n;
            }
            while (konum < veri.Length);
        }

        /// <summary>A result column, typed by its declared SQL type, or by its value when it has none.</summary>
        class Kolon
        {
            public readonly string Ad;
            readonly byte tip;
            readonly int boy;
            readonly byte hassasiyet, olcek;

            public Kolon(string ad, string tanim, object ilk)
            {
                Ad = ad;
                tanim = (tanim ?? "").ToLowerInvariant().Replace(" ", "");
                if (tanim.Length == 0)
                {
                    tanim = ilk is long ? "int" : ilk is double ? "float" : "ntext";
                }
                string[] sayilar = tanim.Contains("(") ? tanim.Substring(tanim.IndexOf('(') + 1).TrimEnd(')').Split(',') : new string[0];
                if (tanim.StartsWith("bigint"))
                {
                    tip = 0x26;
                    boy = 8;
                }
                else if (tanim.StartsWith("int") || tanim.StartsWith("smallint") || tanim.StartsWith("tinyint"))
                {
                    // smallint and tinyint go out as a 4-byte int, where SQL Server sends them as
                    // 2-byte and 1-byte values.
                    tip = 0x26;
                    boy = 4;
                }
                else if (tanim.StartsWith("bit"))
                {
                    tip = 0x68;
                    boy = 1;
                }
                else if (tanim.StartsWith("decimal") || tanim.StartsWith("numeric") || tanim.StartsWith("money"))
                {
                    // money columns are sent as decimal(19,4) rather than as SQL Server's own
                    // money type.
                    tip = 0x6A;
                    boy = 17;
                    hassasiyet = (byte)(sayilar.Length > 0 ? int.Parse(sayilar[0]) : tanim.StartsWith("money") ? 19 : 18);
                    olcek = (byte)(sayilar.Length > 1 ? int.Parse(sayilar[1]) : tanim.StartsWith("money") ? 4 : 0);
                }
                else if (tanim.Contains("date"))
                {
                    // Any declared type containing date, including date and datetime2, goes out as
                    // datetime, with that type's range and 1/300-second precision. SQL Server
                    // sends each date type as itself.
                    tip = 0x6F;
                    boy = 8;
                }
                else if (tanim.StartsWith("float") || tanim.StartsWith("real") || tanim.StartsWith("double"))
                {
                    tip = 0x6D;
                    boy = 8;
                }
                else
                {
                    int n;
                    // Character columns of every kind, and untyped values that are neither
                    // integers nor reals, are sent as nvarchar. Without a declared length, or with
                    // one over 4000, they become nvarchar(max), while SQL Server keeps varchar,
                    // char and text as declared.
                    tip = 0xE7;
                    boy = sayilar.Length > 0 && int.TryParse(sayilar[0], out n) && n <= 4000 ? n * 2 : 0xFFFF;
                }
            }

            public void TipYaz(Yazici y)
            {
                y.W.Write(tip);
                if (tip == 0xE7)
                {
                    y.W.Write((ushort)boy);
                    y.W.Write(Collation);
                    return;
                }
                y.W.Write((byte)boy);
                if (tip == 0x6A)
                {
                    y.W.Write(hassasiyet);
                    y.W.Write(olcek);
                }
            }

            public void DegerYaz(Yazici y, object deger)
            {
                bool bos = deger == null || deger is DBNull;
                if (tip == 0xE7)
                {
                    byte[] b = bos ? null : Encoding.Unicode.GetBytes(Convert.ToString(deger, CultureInfo.InvariantCulture));
                    if (boy != 0xFFFF)
                    {
                        y.W.Write(bos ? (ushort)0xFFFF : (ushort)b.Length);
                    }
                    else if (bos)
                    {
                        y.W.Write(ulong.MaxValue);
                    }
                    else
                    {
                        y.W.Write((ulong)b.Length);
                        if (b.Length > 0)
                        {
                            y.W.Write(b.Length);
                        }
                        y.W.Write(b);
                        y.W.Write(0);
                        return;
                    }
                    if (!bos)
                    {
                        y.W.Write(b);
                    }
                    return;
                }
                if (bos)
                {
                    y.W.Write((byte)0);
                    return;
                }
                y.W.Write((byte)boy);
                if (tip == 0x26 && boy == 8)
                {
                    y.W.Write(Convert.ToInt64(deger));
                }
                else if (tip == 0x26)
                {
                    y.W.Write(Convert.ToInt32(deger));
                }
                else if (tip == 0x68)
                {
                    y.W.Write(Convert.ToBoolean(deger));
                }
                else if (tip == 0x6D)
                {
                    y.W.Write(Convert.ToDouble(deger, CultureInfo.InvariantCulture));
                }
                else if (tip == 0x6F)
                {
                    DateTime t = deger is DateTime ? (DateTime)deger : DateTime.Parse(Convert.ToString(deger, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    y.W.Write((t.Date - Baz).Days);
                    y.W.Write((uint)Math.Min(25919999, Math.Round(t.TimeOfDay.Ticks * 3 / 100000.0)));
                }
                else
                {
                    decimal d = Math.Round(Convert.ToDecimal(deger, CultureInfo.InvariantCulture), olcek);
                    int[] bitler = decimal.GetBits(decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, olcek)));
                    y.W.Write((byte)(d < 0 ? 0 : 1));
                    y.W.Write(bitler[0]);
                    y.W.Write(bitler[1]);
                    y.W.Write(bitler[2]);
                    y.W.Write(0);
                }
            }
        }
    }

    /// <summary>Writes TDS tokens, little-endian.</summary>
    class Yazici
    {
        readonly MemoryStream ms = new MemoryStream();
        public readonly BinaryWriter W;

        public Yazici()
        {
            W = new BinaryWriter(ms, Encoding.Unicode);
        }

        public byte[] Bayt()
        {
            W.Flush();
            return ms.ToArray();
        }

        public void BVarChar(string s)
        {
            W.Write((byte)s.Length);
            W.Write(Encoding.Unicode.GetBytes(s));
        }

        public void Jeton(byte jeton, Yazici icerik)
        {
            byte[] b = icerik.Bayt();
            W.Write(jeton);
            W.Write((ushort)b.Length);
            W.Write(b);
        }

        public void Done(byte jeton, ushort durum, ushort komut, long satir)
        {
            W.Write(jeton);
            W.Write(durum);
            W.Write(komut);
            W.Write(satir);
        }

        public void Hata(int numara, byte sinif, string mesaj)
        {
            Yazici h = new Yazici();
            h.W.Write(numara);
            h.W.Write((byte)1);
            h.W.Write(sinif);
            h.W.Write((ushort)mesaj.Length);
            h.W.Write(Encoding.Unicode.GetBytes(mesaj));
            h.BVarChar("");
            h.BVarChar("");
            h.W.Write(1);
            Jeton(0xAA, h);
        }
    }
}
