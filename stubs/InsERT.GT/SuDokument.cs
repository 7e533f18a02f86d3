// Stand-in of Subiekt GT's object model (namespace InsERT) for tests and tries: sales documents
// (here the customer order ZK, type 16) with their rows, stored in dok__Dokument and dok_Pozycja.
using System;
using System.Collections.Generic;
using System.Linq;

namespace InsERT
{
    public class SuDokumentyManager
    {
        private readonly Subiekt sub;

        internal SuDokumentyManager(Subiekt sub)
        {
            this.sub = sub;
        }

        /// <summary>
        /// A new order (ZK); its first Zapisz puts it in the session's current warehouse and numbers it.
        /// </summary>
        public SuDokument DodajZK()
        {
            SuDokument dok = new SuDokument(sub.Baza, 0) { Sesja = sub };
            dok.W["dok_Typ"] = 16;
            dok.DataWystawienia = DateTime.Now;
            return dok;
        }

        public SuDokument Wczytaj(int id)
        {
            return new SuDokument(sub.Baza, id);
        }
    }

    public class SuDokument
    {
        private readonly Baza baza;
        internal readonly Wiersz W;
        internal Subiekt Sesja;

        internal SuDokument(Baza baza, int id)
        {
            this.baza = baza;
            W = new Wiersz(baza, "dok__Dokument", "dok_Id");
            if (id != 0 && !W.Wczytaj("dok_Id = ?", id))
                throw new Exception("Nie ma dokumentu o ID " + id);
            Pozycje = new SuPozycje(this);
            if (id != 0)
                foreach (Dictionary<string, object> w in baza.Wiersze("SELECT * FROM dok_Pozycja WHERE ob_DokHanId = ? ORDER BY ob_Id", id))
                    Pozycje.Lista.Add(new SuPozycja(this) { W = { Pola = w } });
        }

        internal Baza Baza => baza;
        public int Identyfikator => W.Id;
        public SuPozycje Pozycje { get; private set; }
        public int KontrahentId { get => W.Liczba("dok_PlatnikId"); set => W["dok_PlatnikId"] = value; }
        public int KategoriaId { get => W.Liczba("dok_KatId"); set => W["dok_KatId"] = value; }
        public DateTime DataWystawienia { get => (DateTime)W["dok_DataWyst"]; set => W["dok_DataWyst"] = value; }
        public DateTime DataOtrzymania { set => W["dok_DataOtrzym"] = value; }
        public DateTime DataZakonczeniaDostawy { set => W["dok_TerminRealizacji"] = value; }
        public string NumerOryginalny { get => W.Tekst("dok_NrPelnyOryg"); set => W["dok_NrPelnyOryg"] = value; }
        public string Uwagi { get => W.Tekst("dok_Uwagi"); set => W["dok_Uwagi"] = value; }
        public string Podtytul { get => W.Tekst("dok_Podtytul"); set => W["dok_Podtytul"] = value; }
        public string WalutaSymbol { get => W.Tekst("dok_WalutaSymbol"); set => W["dok_WalutaSymbol"] = value; }
        public bool LiczonyOdCenBrutto { get => W.Flaga("dok_CenyBrutto"); set => W["dok_CenyBrutto"] = value; }
        public bool Rezerwacja { get => W.Flaga("dok_Rezerwacja"); set => W["dok_Rezerwacja"] = value; }
        /// <summary>
        /// Stored but never read in this stub: Zapisz calls Przelicz whatever the value. In Subiekt
        /// GT, turning it off stops the document's automatic recalculation.
        /// </summary>
        public bool AutoPrzeliczanie { get; set; } = true;

        public SubiektDokumentStatusEnum StatusDokumentu { set => Rezerwacja = value == SubiektDokumentStatusEnum.gtaSubiektDokumentStatusZarezerwowany; }

        public int PlatnoscKredytId { get => W.Liczba("dok_PlatKredytId"); set => W["dok_PlatKredytId"] = value; }
        public int PlatnoscKartaId { get => W.Liczba("dok_PlatKartaId"); set => W["dok_PlatKartaId"] = value; }
        public int PlatnoscRatyId { get => W.Liczba("dok_PlatRatyId"); set => W["dok_PlatRatyId"] = value; }
        public decimal PlatnoscKredytKwota { get => W.Kwota("dok_PlatKredytKwota"); set => W["dok_PlatKredytKwota"] = value; }
        public decimal PlatnoscKartaKwota { get => W.Kwota("dok_PlatKartaKwota"); set => W["dok_PlatKartaKwota"] = value; }
        public decimal PlatnoscRatyKwota { get => W.Kwota("dok_PlatRatyKwota"); set => W["dok_PlatRatyKwota"] = value; }
        public decimal PlatnoscPrzelewKwota { get => W.Kwota("dok_PlatPrzelewKwota"); set => W["dok_PlatPrzelewKwota"] = value; }
        public decimal PlatnoscGotowkaKwota { get => W.Kwota("dok_PlatGotowkaKwota"); set => W["dok_PlatGotowkaKwota"] = value; }
        public dynamic FlagaNazwa { get => W["dok_FlagaNazwa"]; set => W["dok_FlagaNazwa"] = value; }

        /// <summary>
        /// The gross value of the rows less the header discount.
        /// </summary>
        public decimal KwotaDoZaplaty => Math.Round(Pozycje.Lista.Sum(p => p.WartoscBrutto) * (100 - W.Kwota("dok_Rabat")) / 100, 2);

        /// <summary>
        /// Sets the header discount (in percent) that brings the document's value to the given one.
        /// </summary>
        public void NadajRabatDoWartosci(decimal wartosc)
        {
            decimal suma = Pozycje.Lista.Sum(p => p.WartoscBrutto);
            W["dok_Rabat"] = suma == 0 ? 0 : (1 - wartosc / suma) * 100;
        }

        public void Przelicz()
        {
            decimal rabat = (100 - W.Kwota("dok_Rabat")) / 100;
            W["dok_WartNetto"] = Math.Round(Pozycje.Lista.Sum(p => p.WartoscNetto) * rabat, 2);
            W["dok_WartBrutto"] = KwotaDoZaplaty;
        }

        /// <summary>
        /// The first save gives the document the session's current warehouse, its id and its
        /// number "ZK n/year".
        /// </summary>
        public void Zapisz()
        {
            Przelicz();
            if (Identyfikator == 0)
            {
                W["dok_MagId"] = Sesja.MagazynId;
                int rok = DataWystawienia.Year;
                int nr = 1 + baza.Wiersze("SELECT dok_Nr, dok_DataWyst FROM dok__Dokument WHERE dok_Typ = ?", W["dok_Typ"])
                    .Where(w => ((DateTime)w["dok_DataWyst"]).Year == rok).Select(w => (int)w["dok_Nr"]).DefaultIfEmpty(0).Max();
                W["dok_Nr"] = nr;
                W["dok_NrPelny"] = "ZK " + nr + "/" + rok;
            }
            W.Zapisz();
            foreach (SuPozycja p in Pozycje.Lista)
            {
                p.W["ob_DokHanId"] = Identyfikator;
                p.W.Zapisz();
            }
        }

        /// <summary>
        /// Does nothing in this stub, whereas in Subiekt GT Zamknij closes the document object.
        /// </summary>
        public void Zamknij()
        {
        }
    }

    public class SuPozycje
    {
        private readonly SuDokument dok;
        internal List<SuPozycja> Lista = new List<SuPozycja>();

        internal SuPozycje(SuDokument dok)
        {
            this.dok = dok;
        }

        public int Liczba => Lista.Count;

        /// <summary>
        /// Numbered from 1.
        /// </summary>
        public object this[int indeks] => Lista[indeks - 1];

        /// <summary>
        /// Adds a row of the goods at its VAT rate and first-level net price; goods with a returnable
        /// package get the package's row right after their own.
        /// </summary>
        public object Dodaj(int idTw)
        {
            Towar tw = new Towar(dok.Baza, 0, "tw_Id = ?", idTw);
            SuPozycja poz = new SuPozycja(this.dok);
            poz.W["ob_TowId"] = idTw;
            poz.W["ob_VatId"] = tw.SprzedazVatId;
            poz.W["ob_Ilosc"] = 1m;
            poz.W["ob_CenaNetto"] = tw.Ceny[1].Netto;
            Lista.Add(poz);
            if (tw.W.Liczba("tw_IdOpakowania") > 0)
                Dodaj(tw.W.Liczba("tw_IdOpakowania"));
            return poz;
        }

        public object DodajUslugeJednorazowa()
        {
            SuPozycja poz = new SuPozycja(dok);
            poz.W["ob_VatId"] = (int)dok.Baza.Wiersze("SELECT MIN(vat_Id) AS vat_Id FROM sl_StawkaVAT")[0]["vat_Id"];
            poz.W["ob_Ilosc"] = 1m;
            Lista.Add(poz);
            return poz;
        }
    }

    /// <summary>
    /// A row: the last of its net and gross unit prices set counts, the other follows by its VAT
    /// rate; row values set directly stand instead of quantity times price.
    /// </summary>
    public class SuPozycja
    {
        private readonly SuDokument dok;
        internal Wiersz W;

        internal SuPozycja(SuDokument dok)
        {
            this.dok = dok;
            W = new Wiersz(dok.Baza, "dok_Pozycja", "ob_Id");
        }

        public int VatId { get => W.Liczba("ob_VatId"); set => W["ob_VatId"] = value; }
        public decimal IloscJm { get => W.Kwota("ob_Ilosc"); set => W["ob_Ilosc"] = value; }
        public decimal CenaNettoPrzedRabatem { get => W.Kwota("ob_CenaNettoPrzed"); set => W["ob_CenaNettoPrzed"] = value; }
        public decimal CenaNettoPoRabacie { get => W.Kwota("ob_CenaNetto"); set { W["ob_CenaNetto"] = value; W["ob_CenaBrutto"] = null; } }
        public decimal CenaBruttoPoRabacie { get => W.Kwota("ob_CenaBrutto"); set { W["ob_CenaBrutto"] = value; W["ob_CenaNetto"] = null; } }
        public decimal WartoscNettoPoRabacie { get => W.Kwota("ob_WartNetto"); set => W["ob_WartNetto"] = value; }
        public decimal WartoscBruttoPoRabacie { get => W.Kwota("ob_WartBrutto"); set => W["ob_WartBrutto"] = value; }
        public string UslJednNazwa { get => W.Tekst("ob_UslJednNazwa"); set => W["ob_UslJednNazwa"] = value; }
        public string Opis { get => W.Tekst("ob_Opis"); set => W["ob_Opis"] = value; }

        private decimal Vat => 1 + Convert.ToDecimal(dok.Baza.Wiersze("SELECT vat_Stawka FROM sl_StawkaVAT WHERE vat_Id = ?", VatId).Select(w => w["vat_Stawka"]).FirstOrDefault() ?? 0m) / 100;

        internal decimal WartoscBrutto => !(W["ob_WartBrutto"] is DBNull) ? WartoscBruttoPoRabacie
            : Math.Round(IloscJm * (W["ob_CenaBrutto"] is DBNull ? CenaNettoPoRabacie * Vat : CenaBruttoPoRabacie), 2);

        internal decimal WartoscNetto => !(W["ob_WartNetto"] is DBNull) ? WartoscNettoPoRabacie
            : Math.Round(IloscJm * (W["ob_CenaNetto"] is DBNull ? CenaBruttoPoRabacie / Vat : CenaNettoPoRabacie), 2);
    }
}
