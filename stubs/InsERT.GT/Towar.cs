// Stand-in of Subiekt GT's object model (namespace InsERT) for tests and tries: goods (Towar) and
// their manager, with prices, features and photos, stored in tw__Towar and the tables beside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace InsERT
{
    public class TowaryManager
    {
        private readonly Baza baza;

        internal TowaryManager(Baza baza)
        {
            this.baza = baza;
        }

        public Towar Wczytaj(int id)
        {
            return new Towar(baza, 0, "tw_Id = ?", id);
        }

        public Towar WczytajTowarWg(string wartosc, TowarParamWyszukEnum parametr)
        {
            return new Towar(baza, 0, (parametr == TowarParamWyszukEnum.gtaTowarWgSymbolu ? "tw_Symbol" : "tw_PodstKodKresk") + " = ?", wartosc);
        }

        public Towar DodajTowar() => new Towar(baza, 1, null);
        public Towar DodajUsluge() => new Towar(baza, 2, null);
        public Towar DodajKomplet() => new Towar(baza, 8, null);
    }

    /// <summary>
    /// Goods; with automatic symbols on (tw_Parametr), goods saved without a symbol get one.
    /// </summary>
    public class Towar
    {
        internal readonly Baza Baza;
        internal readonly Wiersz W;

        /// <summary>
        /// Loads the goods matching the condition, or, with no condition, starts new goods of the
        /// given kind (1 goods, 2 service, 8 set) that get their id on the first Zapisz.
        /// </summary>
        internal Towar(Baza baza, int rodzaj, string warunek, params object[] wartosci)
        {
            Baza = baza;
            W = new Wiersz(baza, "tw__Towar", "tw_Id");
            if (warunek == null)
            {
                W["tw_Rodzaj"] = rodzaj;
                W["tw_SklepInternet"] = false;
                W["tw_Zablokowany"] = false;
            }
            else if (!W.Wczytaj(warunek, wartosci))
                throw new Exception("Nie znaleziono towaru");
            Cechy = new TwCechy();
            Miary = new TwMiary(W);
            KodyKreskowe = new TwKodyKreskowe(W);
            Zdjecia = new TwZdjecia(this);
        }

        public int Identyfikator => W.Id;
        public string Symbol { get => W.Tekst("tw_Symbol"); set => W["tw_Symbol"] = value; }
        public string Nazwa { get => W.Tekst("tw_Nazwa"); set => W["tw_Nazwa"] = value; }
        public string Opis { get => W.Tekst("tw_Opis"); set => W["tw_Opis"] = value; }
        public bool DoSklepuInternetowego { get => W.Flaga("tw_SklepInternet"); set => W["tw_SklepInternet"] = value; }
        public bool Zablokowany { get => W.Flaga("tw_Zablokowany"); set => W["tw_Zablokowany"] = value; }
        public object ModelId { get => W["tw_IdModel"]; set => W["tw_IdModel"] = value; }
        public decimal Wysokosc { get => W.Kwota("tw_Wysokosc"); set => W["tw_Wysokosc"] = value; }
        public decimal Szerokosc { get => W.Kwota("tw_Szerokosc"); set => W["tw_Szerokosc"] = value; }
        public decimal Glebokosc { get => W.Kwota("tw_Glebokosc"); set => W["tw_Glebokosc"] = value; }
        public decimal Objetosc { get => W.Kwota("tw_Objetosc"); set => W["tw_Objetosc"] = value; }
        public decimal Masa { get => W.Kwota("tw_Masa"); set => W["tw_Masa"] = value; }
        public int SprzedazVatId { get => W.Liczba("tw_IdVatSp"); set => W["tw_IdVatSp"] = value; }
        public string WWW { get => W.Tekst("tw_WWW"); set => W["tw_WWW"] = value; }
        public string Charakterystyka { get => W.Tekst("tw_Charakter"); set => W["tw_Charakter"] = value; }
        public string Uwagi { get => W.Tekst("tw_Uwagi"); set => W["tw_Uwagi"] = value; }
        public string SymbolUDostawcy { get => W.Tekst("tw_DostSymbol"); set => W["tw_DostSymbol"] = value; }
        public decimal CenaKartotekowa { get => W.Kwota("tw_CenaKart"); set => W["tw_CenaKart"] = value; }
        public int DostawcaId { get => W.Liczba("tw_IdPodstDostawca"); set => W["tw_IdPodstDostawca"] = value; }
        public int ProducentId { get => W.Liczba("tw_IdProducenta"); set => W["tw_IdProducenta"] = value; }
        public TwCechy Cechy { get; private set; }
        public TwMiary Miary { get; private set; }
        public TwKodyKreskowe KodyKreskowe { get; private set; }
        public TwZdjecia Zdjecia { get; private set; }

        /// <summary>
        /// Price levels 1 to 10.
        /// </summary>
        public TwCeny Ceny => new TwCeny(W);

        public void Zapisz()
        {
            if (!(W["tw_IdVatSp"] is DBNull) && !Baza.Wiersze("SELECT vat_Id FROM sl_StawkaVAT WHERE vat_Id = ?", W["tw_IdVatSp"]).Any())
                throw new Exception("Nie ma stawki VAT o ID " + W["tw_IdVatSp"]);
            W["tw_DataMod"] = DateTime.Now;
            W.Zapisz();
            if (Symbol == "" && (bool)Baza.Wiersze("SELECT twp_SymbolAuto FROM tw_Parametr")[0]["twp_SymbolAuto"])
            {
                Symbol = "TW" + Identyfikator;
                W.Zapisz();
            }
            foreach (int idCechy in Cechy.Nowe)
                if (!Baza.Wiersze("SELECT cht_Id FROM tw_CechaTw WHERE cht_IdTowar = ? AND cht_IdCecha = ?", Identyfikator, idCechy).Any())
                    Baza.Wykonaj("INSERT INTO tw_CechaTw (cht_IdTowar, cht_IdCecha) VALUES (?, ?)", Identyfikator, idCechy);
            Cechy.Nowe.Clear();
            foreach (TwZdjecie z in Zdjecia)
            {
                z.W["zd_IdTowar"] = Identyfikator;
                z.W.Zapisz();
            }
        }

        /// <summary>
        /// Does nothing in this stub, whereas in Subiekt GT Zamknij closes the goods object.
        /// </summary>
        public void Zamknij()
        {
        }
    }

    public class TwCeny
    {
        private readonly Wiersz w;
        internal TwCeny(Wiersz w) { this.w = w; }

        public TwCena this[int poziom]
        {
            get
            {
                if (poziom < 1 || poziom > 10) throw new IndexOutOfRangeException("Nie ma poziomu cen " + poziom);
                return new TwCena(w, "tw_CenaNetto" + poziom);
            }
        }
    }

    public class TwCena
    {
        private readonly Wiersz w;
        private readonly string kolumna;
        internal TwCena(Wiersz w, string kolumna) { this.w = w; this.kolumna = kolumna; }

        public decimal Netto { get => w.Kwota(kolumna); set => w[kolumna] = value; }
    }

    public class TwCechy
    {
        internal List<int> Nowe = new List<int>();

        public void Dodaj(int idCechy)
        {
            Nowe.Add(idCechy);
        }
    }

    public class TwMiary
    {
        private readonly Wiersz w;
        internal TwMiary(Wiersz w) { this.w = w; }

        public string Podstawowa { get => w.Tekst("tw_JednMiary"); set => w["tw_JednMiary"] = value; }
    }

    public class TwKodyKreskowe
    {
        private readonly Wiersz w;
        internal TwKodyKreskowe(Wiersz w) { this.w = w; }

        public string Podstawowy { get => w.Tekst("tw_PodstKodKresk"); set => w["tw_PodstKodKresk"] = value; }
    }

    public class TwZdjecie
    {
        internal Wiersz W;
        internal TwZdjecie(Wiersz w) { W = w; }

        public bool Glowne { get => W.Flaga("zd_Glowne"); set => W["zd_Glowne"] = value; }
        public byte[] Zdjecie { get => W["zd_Zdjecie"] as byte[]; set => W["zd_Zdjecie"] = value; }
    }

    public class TwZdjecia : IEnumerable
    {
        private readonly Towar tw;
        private readonly List<TwZdjecie> lista = new List<TwZdjecie>();

        internal TwZdjecia(Towar tw)
        {
            this.tw = tw;
            if (tw.Identyfikator > 0)
                foreach (Dictionary<string, object> w in tw.Baza.Wiersze("SELECT * FROM tw_Zdjecie WHERE zd_IdTowar = ? ORDER BY zd_Id", tw.Identyfikator))
                    lista.Add(new TwZdjecie(new Wiersz(tw.Baza, "tw_Zdjecie", "zd_Id") { Pola = w }));
        }

        public int Liczba => lista.Count;

        public TwZdjecie Dodaj(byte[] zdjecie)
        {
            TwZdjecie z = new TwZdjecie(new Wiersz(tw.Baza, "tw_Zdjecie", "zd_Id"));
            z.Zdjecie = zdjecie;
            z.Glowne = false;
            lista.Add(z);
            return z;
        }

        public IEnumerator GetEnumerator() => lista.GetEnumerator();
    }
}
