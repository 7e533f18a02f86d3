/*
 * Starts a Subiekt GT session from the server, database and operator details, then builds the
 * customer and goods helpers on that one session. It also reads dictionaries such as VAT rates,
 * countries, warehouses, payment forms and order flags from the session's database connection.
 * Each dictionary method runs its query again and builds a new list on every call; nothing is
 * cached. The settings object and the small data classes only carry values, and the enums choose
 * lookup keys and item kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT;

namespace ERPgt
{
    /// <summary>
    /// Sesja Subiekta GT: uruchamia Subiekta i trzyma pomocników towarów i klientów zbudowanych
    /// na tej samej sesji oraz słowniki czytane z jego bazy.
    /// </summary>
    public class SGTHelperCore
    {
        public Subiekt Sub;
        public SGTUstawienia Ustawienia = new SGTUstawienia();
        public KlienciHelper Klienci;
        public TowaryHelper Towary;

        /// <summary>
        /// Konstruktor klasy SGTHelperCore.
        /// <param name="serwer">Serwer SQL Subiekta</param>
        /// <param name="baza">Nazwa bazy (podmiotu) Subiekta</param>
        /// <param name="operatorNazwa">Nazwa operatora Subiekta</param>
        /// <param name="operatorHaslo">Hasło operatora Subiekta</param>
        /// </summary>
        public SGTHelperCore(string serwer, string baza, string operatorNazwa, string operatorHaslo)
        {
            GT gt = new GT();
            gt.Serwer = serwer;
            gt.Baza = baza;
            gt.Operator = operatorNazwa;
            gt.OperatorHaslo = operatorHaslo;
            // Sub has to be assigned before the helpers are built, because KlienciHelper's
            // constructor reads core.Sub and its database connection.
            Sub = gt.Uruchom();

            // Each helper gets this core object, so they share one session and can call its
            // dictionary methods, as KlienciHelper does with Panstwa.
            Klienci = new KlienciHelper(this);
            Towary = new TowaryHelper(this);
        }

        public List<StawkaVAT> StawkiVAT()
        {
            // Convert.ToDecimal takes the rate whatever numeric type the column returns, while the
            // direct (int) cast on the ID throws if that column does not come back as an int.
            return Funkcje.Zapytanie(Sub.Baza.Polaczenie, "SELECT vat_Id, vat_Symbol, vat_Stawka FROM sl_StawkaVAT", new[] { "vat_Id", "vat_Symbol", "vat_Stawka" })
                .Select(w => new StawkaVAT { ID = (int)w[0], Symbol = w[1].ToString(), Stawka = Convert.ToDecimal(w[2]) }).ToList();
        }

        public List<Panstwo> Panstwa()
        {
            // KlienciHelper compares country names and EU codes against these values after
            // changing their case, so the strings built here are what its country matching depends
            // on.
            return Funkcje.Zapytanie(Sub.Baza.Polaczenie, "SELECT pa_Id, pa_Nazwa, pa_KodUE FROM sl_Panstwo", new[] { "pa_Id", "pa_Nazwa", "pa_KodUE" })
                .Select(w => new Panstwo { ID = (int)w[0], Nazwa = w[1].ToString(), KodUE = w[2].ToString() }).ToList();
        }

        public List<Magazyn> Magazyny()
        {
            return Funkcje.Zapytanie(Sub.Baza.Polaczenie, "SELECT mag_Id, mag_Symbol FROM sl_Magazyn", new[] { "mag_Id", "mag_Symbol" })
                .Select(w => new Magazyn { Id = (int)w[0], Symbol = w[1].ToString() }).ToList();
        }

        /// <summary>
        /// Formy płatności ze słownika (Typ 0 terminy, 1 karty, 3 kredyty) oraz przelew (98) i
        /// gotówka (99).
        /// </summary>
        public List<FormaPlatnosci> FormyPlatnosci()
        {
            List<FormaPlatnosci> formy = Funkcje.Zapytanie(Sub.Baza.Polaczenie, "SELECT fp_Id, fp_Nazwa, fp_Typ FROM sl_FormaPlatnosci", new[] { "fp_Id", "fp_Nazwa", "fp_Typ" })
                .Select(w => new FormaPlatnosci { ID = (int)w[0], Nazwa = w[1].ToString(), Typ = (int)w[2] }).ToList();
            // Both added entries have ID 0 and differ only in Typ and name, so code that looks up
            // a payment form by ID alone cannot tell them apart.
            formy.Add(new FormaPlatnosci { ID = 0, Nazwa = "Przelew", Typ = 98 });
            formy.Add(new FormaPlatnosci { ID = 0, Nazwa = "Gotówka", Typ = 99 });
            return formy;
        }

        public List<Flaga> FlagiZK()
        {
            // The value 16 is bound to the ? placeholder as the flg_TypDok filter.
            return Funkcje.Zapytanie(Sub.Baza.Polaczenie, "SELECT flg_Nazwa FROM sl_Flaga WHERE flg_TypDok = ?", new[] { "flg_Nazwa" }, 16)
                .Select(w => new Flaga { Nazwa = w[0].ToString() }).ToList();
        }

        /// <summary>
        /// Flag można ustawiać, gdy w Subiekcie są flagi zamówień od klientów.
        /// </summary>
        public bool CzyMozeUzywacFlag()
        {
            // This runs the flag query again on every call.
            return FlagiZK().Count > 0;
        }
    }

    /// <summary>
    /// Ustawienia łącznika dla Subiekta GT.
    /// </summary>
    public class SGTUstawienia
    {
        public PoziomCenowy PoziomCenSprzedazy = new PoziomCenowy(-1, "Netto Detaliczna");
        public ERodzajTowaru RodzajTowaru = ERodzajTowaru.Towar;
        public string Towary_SeparatorAtrybutow = ":";
        public string Towary_SeparatorCech = ";";
        public int Towary_ZDJECIA_MAX = 999;
        public bool Towary_NieZmieniajNazwWariantowSubiekcie = false;
        /// <summary>
        /// Magazyn zamówień; 0 lub mniej zostawia magazyn sesji.
        /// </summary>
        public int MagazynId = 0;
        /// <summary>
        /// Kategoria zamówień; 0 lub mniej - bez kategorii.
        /// </summary>
        public int KategoriaDokId = 0;
        public bool RezerwujStanyZK = false;
    }

    /// <summary>
    /// Poziom cen Subiekta; Numer liczony od 1.
    /// </summary>
    public class PoziomCenowy
    {
        public int Numer;
        public string Nazwa;

        public PoziomCenowy(int numer, string nazwa)
        {
            Numer = numer;
            Nazwa = nazwa;
        }
    }

    public class StawkaVAT
    {
        public int ID;
        public string Symbol = "";
        public decimal Stawka;
    }

    public class Panstwo
    {
        public int ID;
        public string Nazwa = "";
        public string KodUE = "";
    }

    public class Magazyn
    {
        public int Id;
        public string Symbol = "";
    }

    public class FormaPlatnosci
    {
        public int ID;
        public string Nazwa = "";
        public int Typ;
    }

    public class Flaga
    {
        public string Nazwa = "";
    }

    public class DbRetUni
    {
        public int Id;
        public string Numer;

        public DbRetUni(int id, string numer)
        {
            Id = id;
            Numer = numer;
        }
    }

    /// <summary>
    /// KlienciHelper's lookup with a customer object and no key tries NIP, then EMail, then Symbol.
    /// Nazwa is used only when a caller passes that key explicitly.
    /// </summary>
    public enum ERozpoznajKontrahentaWg
    {
        Symbol,
        NIP,
        Nazwa,
        EMail
    }

    /// <summary>
    /// This enum sets the key used to find a goods item, in the same way that
    /// ERozpoznajKontrahentaWg does for contractors.
    /// </summary>
    public enum ERozpoznajTowarWg
    {
        Symbol,
        NazwaTowaru,
        KodKreskowy,
        SymbolDostawcy,
        Opis
    }

    public enum ERodzajTowaru
    {
        Towar,
        Komplet,
        Usluga
    }

    public enum StatusyZK
    {
        Nierezerwuj,
        Rezerwuj
    }
}
