// Stand-in of Subiekt GT's object model (namespace InsERT) for tests and tries: contractors
// (Kontrahent) and their manager, stored in kh__Kontrahent, adr__Ewid (main address type 1,
// delivery address type 11) and tel__Ewid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace InsERT
{
    public class KontrahenciManager
    {
        private readonly Baza baza;

        internal KontrahenciManager(Baza baza)
        {
            this.baza = baza;
        }

        /// <summary>
        /// Loads by id (a number) or by symbol (a text).
        /// </summary>
        public Kontrahent Wczytaj(object wartosc)
        {
            if (!(wartosc is string tekst))
                return new Kontrahent(baza, Convert.ToInt32(wartosc));
            return new Kontrahent(baza, (int)baza.Wiersze("SELECT kh_Id FROM kh__Kontrahent WHERE kh_Symbol = ?", tekst)[0]["kh_Id"]);
        }

        public Kontrahent WczytajKontrahentaWg(string wartosc, KontrahentParamWyszukEnum parametr)
        {
            return parametr == KontrahentParamWyszukEnum.gtaKontrahentWgNip ? new Kontrahent(baza, IdWgNip(wartosc)) : Wczytaj(wartosc);
        }

        public bool IstniejeWg(string wartosc, KontrahentParamWyszukEnum parametr)
        {
            if (parametr == KontrahentParamWyszukEnum.gtaKontrahentWgNip)
                return IdWgNip(wartosc) > 0;
            return baza.Wiersze("SELECT kh_Id FROM kh__Kontrahent WHERE kh_Symbol = ?", wartosc).Any();
        }

        public bool Istnieje(int id)
        {
            return baza.Wiersze("SELECT kh_Id FROM kh__Kontrahent WHERE kh_Id = ?", id).Any();
        }

        public Kontrahent DodajKontrahenta()
        {
            return new Kontrahent(baza, 0);
        }

        private int IdWgNip(string nip)
        {
            Dictionary<string, object> w = baza.Wiersze("SELECT adr_IdObiektu FROM adr__Ewid WHERE adr_TypAdresu = 1 AND adr_NIP = ?", nip).FirstOrDefault();
            return w == null ? 0 : (int)w["adr_IdObiektu"];
        }
    }

    public class Kontrahent
    {
        private readonly Baza baza;
        private readonly Wiersz kh, adres, adresDostawy;

        internal Kontrahent(Baza baza, int id)
        {
            this.baza = baza;
            kh = new Wiersz(baza, "kh__Kontrahent", "kh_Id");
            adres = new Wiersz(baza, "adr__Ewid", "adr_Id");
            adresDostawy = new Wiersz(baza, "adr__Ewid", "adr_Id");
            if (id == 0)
            {
                kh["kh_Zablokowany"] = false;
                kh["kh_Osoba"] = false;
                adres["adr_TypAdresu"] = 1;
                adresDostawy["adr_TypAdresu"] = 11;
            }
            else if (!kh.Wczytaj("kh_Id = ?", id))
                throw new Exception("Nie ma kontrahenta o ID " + id);
            else
            {
                adres.Wczytaj("adr_IdObiektu = ? AND adr_TypAdresu = 1", id);
                adresDostawy.Wczytaj("adr_IdObiektu = ? AND adr_TypAdresu = 11", id);
            }
            Telefony = new Telefony(baza, id);
        }

        public int Identyfikator => kh.Id;
        public bool Aktywny => !kh.Flaga("kh_Zablokowany");
        public string Symbol { get => kh.Tekst("kh_Symbol"); set => kh["kh_Symbol"] = value; }
        public KontrahentTypEnum Typ { set => kh["kh_Typ"] = (int)value; }
        public bool Osoba { get => kh.Flaga("kh_Osoba"); set => kh["kh_Osoba"] = value; }
        public string OsobaImie { get => kh.Tekst("kh_Imie"); set => kh["kh_Imie"] = value; }
        public string OsobaNazwisko { get => kh.Tekst("kh_Nazwisko"); set => kh["kh_Nazwisko"] = value; }
        public string Email { get => kh.Tekst("kh_EMail"); set => kh["kh_EMail"] = value; }
        public dynamic KredytKupieckiTerminId { get => kh["kh_IdTerminu"]; set => kh["kh_IdTerminu"] = value; }
        public bool AdresDostawy { get => kh.Flaga("kh_AdresDostawy"); set => kh["kh_AdresDostawy"] = value; }
        public string Nazwa { get => adres.Tekst("adr_Nazwa"); set => adres["adr_Nazwa"] = value; }
        public string NazwaPelna { get => adres.Tekst("adr_NazwaPelna"); set => adres["adr_NazwaPelna"] = value; }
        public string NIP { get => adres.Tekst("adr_NIP"); set => adres["adr_NIP"] = value; }
        public string Ulica { get => adres.Tekst("adr_Ulica"); set => adres["adr_Ulica"] = value; }
        public string Miejscowosc { get => adres.Tekst("adr_Miejscowosc"); set => adres["adr_Miejscowosc"] = value; }
        public string KodPocztowy { get => adres.Tekst("adr_Kod"); set => adres["adr_Kod"] = value; }
        public int Panstwo { get => adres.Liczba("adr_IdPanstwo"); set => adres["adr_IdPanstwo"] = value; }
        public string AdrDostNazwa { get => adresDostawy.Tekst("adr_Nazwa"); set => adresDostawy["adr_Nazwa"] = value; }
        public string AdrDostUlica { get => adresDostawy.Tekst("adr_Ulica"); set => adresDostawy["adr_Ulica"] = value; }
        public string AdrDostMiejscowosc { get => adresDostawy.Tekst("adr_Miejscowosc"); set => adresDostawy["adr_Miejscowosc"] = value; }
        public string AdrDostKodPocztowy { get => adresDostawy.Tekst("adr_Kod"); set => adresDostawy["adr_Kod"] = value; }

        /// <summary>
        /// A country id; a value that is no number is refused.
        /// </summary>
        public object AdrDostPanstwo { get => adresDostawy["adr_IdPanstwo"]; set => adresDostawy["adr_IdPanstwo"] = Convert.ToInt32(value); }
        public Telefony Telefony { get; private set; }

        /// <summary>
        /// A person's address name is its first and last name when no name is given.
        /// </summary>
        public void Zapisz()
        {
            if (Osoba && Nazwa == "")
                Nazwa = OsobaImie + " " + OsobaNazwisko;
            kh.Zapisz();
            adres["adr_IdObiektu"] = Identyfikator;
            adres.Zapisz();
            adresDostawy["adr_IdObiektu"] = Identyfikator;
            adresDostawy.Zapisz();
            Telefony.Zapisz(Identyfikator);
        }

        /// <summary>
        /// This does nothing in this stub, whereas Subiekt GT's Zamknij releases the loaded
        /// contractor object.
        /// </summary>
        public void Zamknij()
        {
        }
    }

    public class Telefon
    {
        internal Wiersz W;
        public string Numer => W.Tekst("tel_Numer");
    }

    public class Telefony
    {
        private readonly Baza baza;
        private readonly List<Telefon> lista = new List<Telefon>();

        internal Telefony(Baza baza, int idKh)
        {
            this.baza = baza;
            foreach (Dictionary<string, object> w in baza.Wiersze("SELECT * FROM tel__Ewid WHERE tel_IdObiektu = ? ORDER BY tel_Id", idKh))
                lista.Add(new Telefon { W = new Wiersz(baza, "tel__Ewid", "tel_Id") { Pola = w } });
        }

        public int Liczba => lista.Count;

        /// <summary>
        /// Numbered from 1.
        /// </summary>
        public Telefon this[int indeks] => lista[indeks - 1];

        public Telefon Dodaj(string numer)
        {
            Telefon t = new Telefon { W = new Wiersz(baza, "tel__Ewid", "tel_Id") };
            t.W["tel_Numer"] = numer;
            lista.Add(t);
            return t;
        }

        internal void Zapisz(int idKh)
        {
            foreach (Telefon t in lista)
            {
                t.W["tel_IdObiektu"] = idKh;
                t.W.Zapisz();
            }
        }
    }
}
