// Stand-in of Subiekt GT's object model (namespace InsERT) for tests and tries: GT starts a
// Subiekt session on one SQLite file (the "database"), which a new file gets the schema and the
// dictionary rows of. Objects keep their data in the tables the callers' SQL names. Not the real GT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace InsERT
{
    public enum TowarParamWyszukEnum { gtaTowarWgSymbolu = 1, gtaTowarWgKoduKreskowego = 2 }
    public enum KontrahentParamWyszukEnum { gtaKontrahentWgSymbolu = 1, gtaKontrahentWgNip = 2 }
    public enum KontrahentTypEnum { gtaKontrahentTypDostOdb = 3 }
    public enum SubiektDokumentStatusEnum { gtaSubiektDokumentStatusZarezerwowany = 2 }

    /// <summary>
    /// The launcher: given the database (here the SQLite file's path) and the operator's name and
    /// password, Uruchom logs in and gives the Subiekt session.
    /// </summary>
    public class GT
    {
        /// <summary>
        /// Ignored in this stub, which opens only the SQLite file named by Baza. In Subiekt GT it
        /// names the SQL Server instance that holds the company database.
        /// </summary>
        public string Serwer { get; set; }
        public string Baza { get; set; }
        public string Operator { get; set; }
        public string OperatorHaslo { get; set; }

        /// <summary>
        /// Takes no arguments in this stub and only checks the operator's name and password against
        /// us_Uzytkownik, reading a null as an empty string. Subiekt GT's Uruchom takes arguments
        /// that control how it starts, and connects to the company database on SQL Server.
        /// </summary>
        public Subiekt Uruchom()
        {
            Baza baza = new Baza(Baza);
            if (!baza.Wiersze("SELECT uz_Id FROM us_Uzytkownik WHERE uz_Nazwa = ? AND uz_Haslo = ?", Operator ?? "", OperatorHaslo ?? "").Any())
                throw new Exception("Nieprawidłowa nazwa operatora lub hasło");
            return new Subiekt(baza);
        }
    }

    public class Subiekt
    {
        public Baza Baza { get; private set; }
        public TowaryManager TowaryManager { get; private set; }
        public KontrahenciManager KontrahenciManager { get; private set; }
        public SuDokumentyManager SuDokumentyManager { get; private set; }
        private int magazynId;

        internal Subiekt(Baza baza)
        {
            Baza = baza;
            TowaryManager = new TowaryManager(baza);
            KontrahenciManager = new KontrahenciManager(baza);
            SuDokumentyManager = new SuDokumentyManager(this);
            magazynId = (int)baza.Wiersze("SELECT MIN(mag_Id) AS mag_Id FROM sl_Magazyn")[0]["mag_Id"];
        }

        /// <summary>
        /// The session's current warehouse; new documents are stored in it on their first save.
        /// </summary>
        public int MagazynId
        {
            get { return magazynId; }
            set
            {
                if (!Baza.Wiersze("SELECT mag_Id FROM sl_Magazyn WHERE mag_Id = ?", value).Any())
                    throw new Exception("Nie ma magazynu o ID " + value);
                magazynId = value;
            }
        }
    }

    /// <summary>
    /// The company database: Polaczenie is an open ADODB connection to it.
    /// </summary>
    public class Baza
    {
        public ADODB.Connection Polaczenie { get; private set; }

        /// <summary>
        /// In this stub the connection opens a SQLite file, and a missing or empty file first gets
        /// the tables and dictionary rows of Schemat. In Subiekt GT the company database lives on
        /// SQL Server and is not created on opening.
        /// </summary>
        internal Baza(string plik)
        {
            bool nowa = !File.Exists(plik) || new FileInfo(plik).Length == 0;
            Polaczenie = new ADODB.Connection();
            Polaczenie.Open("Data Source=" + plik);
            if (nowa)
                using (SqliteCommand cmd = Polaczenie.Sqlite.CreateCommand())
                {
                    cmd.CommandText = Schemat;
                    cmd.ExecuteNonQuery();
                }
        }

        internal List<Dictionary<string, object>> Wiersze(string sql, params object[] wartosci)
        {
            List<Dictionary<string, object>> wynik = new List<Dictionary<string, object>>();
            using (SqliteCommand cmd = Polaczenie.Polecenie(sql, wartosci))
            using (SqliteDataReader r = cmd.ExecuteReader())
                while (r.Read())
                {
                    Dictionary<string, object> w = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < r.FieldCount; i++) w[r.GetName(i)] = ADODB.Connection.Wartosc(r, i);
                    wynik.Add(w);
                }
            return wynik;
        }

        internal int Wykonaj(string sql, params object[] wartosci)
        {
            using (SqliteCommand cmd = Polaczenie.Polecenie(sql + "; SELECT last_insert_rowid()", wartosci))
                return Convert.ToInt32(cmd.ExecuteScalar());
        }

        private static readonly string Schemat = @"
CREATE TABLE us_Uzytkownik (uz_Id integer PRIMARY KEY, uz_Nazwa nvarchar(50), uz_Haslo nvarchar(50));
CREATE TABLE tw__Towar (tw_Id integer PRIMARY KEY, tw_Rodzaj int, tw_Symbol nvarchar(20) COLLATE NOCASE UNIQUE, tw_Nazwa nvarchar(50) COLLATE NOCASE,
  tw_Opis nvarchar(255) COLLATE NOCASE, tw_SklepInternet bit DEFAULT 0, tw_Zablokowany bit DEFAULT 0, tw_IdModel int, tw_Wysokosc money,
  tw_Szerokosc money, tw_Glebokosc money, tw_Objetosc money, tw_Masa money, tw_IdVatSp int, tw_WWW nvarchar(255), tw_Charakter ntext,
  tw_Uwagi nvarchar(255), tw_DostSymbol nvarchar(20) COLLATE NOCASE, tw_JednMiary nvarchar(10), tw_PodstKodKresk nvarchar(20),
  tw_CenaKart money, " + string.Join(", ", Enumerable.Range(1, 10).Select(n => "tw_CenaNetto" + n + " money")) + @",
  tw_IdPodstDostawca int, tw_IdProducenta int, tw_IdOpakowania int, tw_DataMod datetime);
CREATE TABLE tw_Zdjecie (zd_Id integer PRIMARY KEY, zd_IdTowar int, zd_Zdjecie image, zd_Glowne bit DEFAULT 0);
CREATE TABLE sl_CechaTw (ctw_Id integer PRIMARY KEY, ctw_Nazwa nvarchar(50) COLLATE NOCASE UNIQUE);
CREATE TABLE tw_CechaTw (cht_Id integer PRIMARY KEY, cht_IdTowar int, cht_IdCecha int);
CREATE TABLE sl_Model (mod_Id integer PRIMARY KEY, mod_Nazwa nvarchar(50) COLLATE NOCASE UNIQUE);
CREATE TABLE tw_Parametr (twp_SymbolAuto bit);
CREATE TABLE kh__Kontrahent (kh_Id integer PRIMARY KEY, kh_Symbol nvarchar(20) COLLATE NOCASE UNIQUE, kh_Typ int, kh_Osoba bit DEFAULT 0,
  kh_Imie nvarchar(20), kh_Nazwisko nvarchar(51), kh_EMail nvarchar(255) COLLATE NOCASE, kh_Zablokowany bit DEFAULT 0, kh_IdTerminu int,
  kh_AdresDostawy bit DEFAULT 0);
CREATE TABLE adr__Ewid (adr_Id integer PRIMARY KEY, adr_IdObiektu int, adr_TypAdresu int, adr_Nazwa nvarchar(50) COLLATE NOCASE,
  adr_NazwaPelna nvarchar(255), adr_NIP nvarchar(20), adr_Ulica nvarchar(60), adr_Miejscowosc nvarchar(40), adr_Kod nvarchar(10), adr_IdPanstwo int);
CREATE TABLE tel__Ewid (tel_Id integer PRIMARY KEY, tel_IdObiektu int, tel_Numer nvarchar(35));
CREATE TABLE kh_Parametr (khp_SymbolAuto bit);
CREATE TABLE sl_FormaPlatnosci (fp_Id integer PRIMARY KEY, fp_Nazwa nvarchar(50), fp_Typ int, fp_Termin int);
CREATE TABLE sl_StawkaVAT (vat_Id integer PRIMARY KEY, vat_Symbol nvarchar(5), vat_Stawka money);
CREATE TABLE sl_Panstwo (pa_Id integer PRIMARY KEY, pa_Nazwa nvarchar(50), pa_KodUE nvarchar(2));
CREATE TABLE sl_Magazyn (mag_Id integer PRIMARY KEY, mag_Symbol nvarchar(3), mag_Nazwa nvarchar(50));
CREATE TABLE sl_Flaga (flg_Id integer PRIMARY KEY, flg_Nazwa nvarchar(50), flg_TypDok int);
CREATE TABLE dok__Dokument (dok_Id integer PRIMARY KEY, dok_Typ int, dok_Nr int, dok_NrPelny nvarchar(30), dok_NrPelnyOryg nvarchar(30), dok_MagId int,
  dok_PlatnikId int, dok_KatId int, dok_DataWyst datetime, dok_DataOtrzym datetime, dok_TerminRealizacji datetime, dok_Uwagi nvarchar(500),
  dok_Podtytul nvarchar(50), dok_WalutaSymbol nvarchar(3), dok_CenyBrutto bit, dok_Rezerwacja bit, dok_Rabat money, dok_WartNetto money,
  dok_WartBrutto money, dok_PlatKredytId int, dok_PlatKredytKwota money, dok_PlatKartaId int, dok_PlatKartaKwota money, dok_PlatRatyId int,
  dok_PlatRatyKwota money, dok_PlatPrzelewKwota money, dok_PlatGotowkaKwota money, dok_FlagaNazwa nvarchar(50));
CREATE TABLE dok_Pozycja (ob_Id integer PRIMARY KEY, ob_DokHanId int, ob_TowId int, ob_VatId int, ob_Ilosc money, ob_CenaNettoPrzed money,
  ob_CenaNetto money, ob_CenaBrutto money, ob_WartNetto money, ob_WartBrutto money, ob_UslJednNazwa nvarchar(50), ob_Opis nvarchar(255));
INSERT INTO us_Uzytkownik (uz_Nazwa, uz_Haslo) VALUES ('Szef', '');
INSERT INTO tw_Parametr VALUES (0);
INSERT INTO kh_Parametr VALUES (0);
INSERT INTO sl_StawkaVAT (vat_Symbol, vat_Stawka) VALUES ('23', 23), ('8', 8), ('5', 5), ('0', 0), ('zw', 0);
INSERT INTO sl_Panstwo (pa_Nazwa, pa_KodUE) VALUES ('Polska', 'PL'), ('Niemcy', 'DE'), ('Czechy', 'CZ'), ('Słowacja', 'SK'), ('Norwegia', '');
INSERT INTO sl_Magazyn (mag_Symbol, mag_Nazwa) VALUES ('MAG', 'Magazyn główny');
INSERT INTO sl_FormaPlatnosci (fp_Nazwa, fp_Typ, fp_Termin) VALUES ('Przelew 7 dni', 0, 7), ('Przelew 14 dni', 0, 14), ('Karta płatnicza', 1, 0), ('Raty', 3, 0);
INSERT INTO sl_Flaga (flg_Nazwa, flg_TypDok) VALUES ('Nowe', 16), ('W realizacji', 16), ('Wysłane', 16), ('Anulowane', 16);";
    }

    /// <summary>
    /// One row of a table, kept as column values until Zapisz stores it: an INSERT the first time
    /// (the new id goes to the id column), an UPDATE after that.
    /// </summary>
    internal class Wiersz
    {
        private readonly Baza baza;
        private readonly string tabela, kolumnaId;
        internal Dictionary<string, object> Pola = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal Wiersz(Baza baza, string tabela, string kolumnaId)
        {
            this.baza = baza;
            this.tabela = tabela;
            this.kolumnaId = kolumnaId;
        }

        internal int Id => this[kolumnaId] is int id ? id : 0;

        internal object this[string kolumna]
        {
            get { return Pola.TryGetValue(kolumna, out object v) ? v : DBNull.Value; }
            set { Pola[kolumna] = value ?? DBNull.Value; }
        }

        internal string Tekst(string kolumna) => this[kolumna] as string ?? "";
        internal int Liczba(string kolumna) => this[kolumna] is DBNull ? 0 : Convert.ToInt32(this[kolumna]);
        internal decimal Kwota(string kolumna) => this[kolumna] is DBNull ? 0 : Convert.ToDecimal(this[kolumna]);
        internal bool Flaga(string kolumna) => this[kolumna] is bool b && b;

        internal bool Wczytaj(string warunek, params object[] wartosci)
        {
            Dictionary<string, object> w = baza.Wiersze("SELECT * FROM " + tabela + " WHERE " + warunek, wartosci).FirstOrDefault();
            if (w != null) Pola = w;
            return w != null;
        }

        internal void Zapisz()
        {
            List<string> kolumny = Pola.Keys.Where(k => !k.Equals(kolumnaId, StringComparison.OrdinalIgnoreCase)).ToList();
            List<object> wartosci = kolumny.Select(k => Pola[k]).ToList();
            if (Id == 0)
                this[kolumnaId] = baza.Wykonaj("INSERT INTO " + tabela + " (" + string.Join(", ", kolumny) + ") VALUES (" + string.Join(", ", kolumny.Select(k => "?")) + ")", wartosci.ToArray());
            else if (kolumny.Count > 0)
            {
                wartosci.Add(Id);
                baza.Wykonaj("UPDATE " + tabela + " SET " + string.Join(", ", kolumny.Select(k => k + " = ?")) + " WHERE " + kolumnaId + " = ?", wartosci.ToArray());
            }
        }
    }
}
