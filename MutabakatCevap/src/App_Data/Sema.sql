-- Mutabakat tabloları: sayfaların okuduğu ve yazdığı kolonlar.
CREATE TABLE [_Lannezo_Mutabakat_Log] (
    [Guid] nvarchar(50) NOT NULL PRIMARY KEY,
    [Tur] nvarchar(10),
    [Durumu] nvarchar(50),
    [SubeKodu] int,
    [CariKodu] nvarchar(50),
    [CariAdi] nvarchar(250),
    [Tarih] datetime,
    [OlusturmaTarihi] datetime,
    [BaBsBaslangicTarihi] datetime,
    [BaBsBitisTarihi] datetime,
    [BaBelgeAdet] int,
    [BaTutar] decimal(18,2),
    [BsBelgeAdet] int,
    [BsTutar] decimal(18,2),
    [ChBorc] decimal(18,2),
    [ChAlacak] decimal(18,2),
    [dizaynHtmlKodu] ntext,
    [Cevaplayan] nvarchar(250),
    [CevapAciklama] nvarchar(1000),
    [CevaplananTarih] datetime,
    [CevaplayanIP] nvarchar(50)
);

CREATE TABLE [_Lannezo_Mutabakat_Parametreler] (
    [SubeKodu] int NOT NULL PRIMARY KEY,
    [txtFirmaUnvani] nvarchar(250),
    [txtFirmaMailHesapAdi] nvarchar(250),
    [txtFirmaMailKullaniciAdi] nvarchar(250),
    [txtFirmaMailHesapSifresi] nvarchar(250),
    [txtFirmaSMTP] nvarchar(250),
    [txtFirmaSMTPPort] nvarchar(10),
    [txtSSL] bit,
    [txtCevapMailHesapAdi] nvarchar(250),
    [ce_BildirimMailiOnay] bit,
    [ce_BildirimMailEkineOnay] bit
);
