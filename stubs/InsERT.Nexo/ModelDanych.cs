// Stand-in of the InsERT nexo API for tests and tries: the entities (rows) of the in-memory
// company database, with only the members the ERPnexo part reads or writes. Not the real nexo.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Mox.Core;

namespace InsERT.Moria.ModelDanych
{
    public class Asortyment : Encja
    {
        public const int RolaProducenta = 1;
        public const int RolaDostawcy = 2;

        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public string Opis { get; set; } = "";
        public string PelnaCharakterystyka { get; set; } = "";
        public string Uwagi { get; set; } = "";
        public string StronaWWW { get; set; } = "";
        public bool SklepInternetowy { get; set; }
        public bool IsInRecycleBin { get; internal set; }
        public decimal CenaEwidencyjna { get; set; }
        public int SposobRozbiciaNaPartie { get; set; }
        public RodzajAsortymentu Rodzaj { get; set; }
        public GrupaAsortymentu Grupa { get; set; }
        public Model Model { get; set; }
        public Naglowek Naglowek { get; } = new Naglowek();
        public PolaWlasneAsortymentu PolaWlasne { get; } = new PolaWlasneAsortymentu();
        public StawkaVat StawkaVatSprzedaz { get; set; }
        public StawkaVat StawkaVatKupno { get; set; }
        public JednostkaMiaryAsortymentu PodstawowaJednostkaMiaryAsortymentu { get; internal set; }
        public JednostkaMiaryAsortymentu JednostkaSprzedazy => PodstawowaJednostkaMiaryAsortymentu;
        public Kolekcja<AtrybutPorownywarekInternetowych> AtrybutyPorownywarekInternetowych { get; } = new Kolekcja<AtrybutPorownywarekInternetowych>();
        public Kolekcja<DaneAsortymentuDlaPodmiotu> DaneAsortymentuDlaPodmiotow { get; } = new Kolekcja<DaneAsortymentuDlaPodmiotu>();
        public Kolekcja<CechaAsortymentu> Cechy { get; } = new Kolekcja<CechaAsortymentu>();
        public Kolekcja<MediaDokumentElement_Asortyment> MediaDokumenty { get; } = new Kolekcja<MediaDokumentElement_Asortyment>();
        public Kolekcja<WlasciwoscAsortymentu> WlasciwosciAsortymentu { get; } = new Kolekcja<WlasciwoscAsortymentu>();
        public Kolekcja<InsERT.Moria.Magazyny.StanMagazynowy> StanyMagazynowe { get; } = new Kolekcja<InsERT.Moria.Magazyny.StanMagazynowy>();
        public IEnumerable<PozycjaCennika> PozycjeCennika => Baza.Tabela<PozycjaCennika>().Where(p => p.Asortyment == this).ToList();

        public DaneAsortymentuDlaPodmiotu Producent()
        {
            return DaneAsortymentuDlaPodmiotow.FirstOrDefault(d => d.Rola == RolaProducenta);
        }

        public DaneAsortymentuDlaPodmiotu DostawcaPodstawowy()
        {
            return DaneAsortymentuDlaPodmiotow.FirstOrDefault(d => d.Rola == RolaDostawcy && d.Podstawowy);
        }

        internal override string Klucz => Symbol ?? "";

        internal override void Sprawdz(List<string> bledy)
        {
            base.Sprawdz(bledy);
            if (Nazwa == null || Nazwa.Trim() == "")
            {
                bledy.Add("Asortyment: pole Nazwa jest wymagane.");
            }
            else if (Nazwa.Length > 255)
            {
                bledy.Add("Asortyment: pole Nazwa może mieć najwyżej 255 znaków.");
            }
            if (Opis != null && Opis.Length > 4000)
            {
                bledy.Add("Asortyment: pole Opis może mieć najwyżej 4000 znaków.");
            }
            if (PodstawowaJednostkaMiaryAsortymentu == null)
            {
                bledy.Add("Asortyment: brak podstawowej jednostki miary.");
            }
        }

        /// <summary>A new item is a goods item, not a service, with the 23% VAT rate.</summary>
        internal override void PoUtworzeniu()
        {
            Rodzaj = Baza.Rodzaje.Towar;
            StawkaVatSprzedaz = StawkaVatKupno = Baza.Tabela<StawkaVat>().FirstOrDefault(s => s.Symbol == "23");
        }

        internal override void PoOtwarciu()
        {
            Naglowek.Ustawiono = false;
        }

        /// <summary>
        /// A new item gets a row in every price list; every save stamps the change time unless the
        /// caller set it since the item was opened.
        /// </summary>
        internal override void PoZapisie(bool nowy)
        {
            if (nowy)
            {
                foreach (Cennik cennik in Baza.Tabela<Cennik>())
                {
                    Baza.Dodaj(new PozycjaCennika { Asortyment = this, Cennik = cennik });
                }
            }
            if (!Naglowek.Ustawiono)
            {
                Naglowek.Zmieniono = DateTimeOffset.Now;
            }
            Naglowek.Ustawiono = false;
        }
    }

    public class Naglowek
    {
        private DateTimeOffset zmieniono;
        internal bool Ustawiono;

        public DateTimeOffset Zmieniono
        {
            get { return zmieniono; }
            set { zmieniono = value; Ustawiono = true; }
        }
    }

    public class PolaWlasneAsortymentu
    {
        public string PoleWlasne1 { get; set; } = "";
        public string PoleWlasne2 { get; set; } = "";
        public string PoleWlasne3 { get; set; } = "";
        public string PoleWlasne4 { get; set; } = "";
        public string PoleWlasne5 { get; set; } = "";
        public string PoleWlasne6 { get; set; } = "";
        public string PoleWlasne7 { get; set; } = "";
        public string PoleWlasne8 { get; set; } = "";
    }

    public class RodzajAsortymentu
    {
        internal bool Usluga;

        public bool CzyUsluga()
        {
            return Usluga;
        }
    }

    public class Model : Encja
    {
        public string Nazwa { get; set; } = "";
        public string Opis { get; set; } = "";
        public Sygnatura Sygnatura { get; } = new Sygnatura();
        public ICollection<Asortyment> Asortymenty => Baza.Tabela<Asortyment>().Where(a => a.Model == this).ToList();
        public Kolekcja<MediaDokumentElement_Model> MediaDokumenty { get; } = new Kolekcja<MediaDokumentElement_Model>();
        public Kolekcja<WlasciwoscModelu> WlasciwosciModelu { get; } = new Kolekcja<WlasciwoscModelu>();

        internal override string Klucz => Sygnatura.PelnaSygnatura ?? "";
        internal override string NazwaKlucza => "Sygnatura";
    }

    public class Sygnatura
    {
        public string PelnaSygnatura { get; set; } = "";
    }

    /// <summary>A variant property, e.g. "Kolor"; its values are the features linked to it.</summary>
    public class Wlasciwosc : Encja
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public IEnumerable<CechaAsortymentu> CechyAsortymentu => Baza.Tabela<CechaAsortymentu>().Where(c => c.Wlasciwosci.Contains(this)).ToList();

        internal override string Klucz => Symbol ?? "";
    }

    public class WlasciwoscModelu
    {
        public Wlasciwosc Wlasciwosc { get; set; }
        public bool Wymagana { get; set; }
        public bool Unikalna { get; set; }
        public CechaAsortymentu DomyslnaCechaAsortymentu { get; set; }
    }

    public class WlasciwoscAsortymentu
    {
        public Wlasciwosc Wlasciwosc { get; set; }
        public bool Wymagana { get; set; }
        public bool Unikalna { get; set; }
        public Kolekcja<CechaAsortymentu> CechyAsortymentu { get; } = new Kolekcja<CechaAsortymentu>();
    }

    public class CechaAsortymentu : Encja
    {
        public string Nazwa { get; set; } = "";
        public IEnumerable<Asortyment> Asortymenty => Baza.Tabela<Asortyment>().Where(a => a.Cechy.Contains(this)).ToList();
        public Kolekcja<Wlasciwosc> Wlasciwosci { get; } = new Kolekcja<Wlasciwosc>();

        internal override string Klucz => Nazwa ?? "";
        internal override string NazwaKlucza => "Nazwa";
        internal override int DlugoscKlucza => 255;
    }

    public class GrupaAsortymentu : Encja
    {
        public string Nazwa { get; set; } = "";
        public IEnumerable<Asortyment> Asortymenty => Baza.Tabela<Asortyment>().Where(a => a.Grupa == this).ToList();

        internal override string Klucz => Nazwa ?? "";
        internal override string NazwaKlucza => "Nazwa";
        internal override int DlugoscKlucza => 255;
    }

    public class JednostkaMiary : Encja
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        public byte Precyzja { get; set; }

        internal override string Klucz => Symbol ?? "";
    }

    public class JednostkaMiaryAsortymentu
    {
        public JednostkaMiary JednostkaMiary { get; set; }
        public Kolekcja<KodKreskowy> KodyKreskowe { get; } = new Kolekcja<KodKreskowy>();
        public KodKreskowy PodstawowyKodKreskowy { get; set; }
        public decimal? Masa { get; set; }
        public decimal? RozmiarWysokosc { get; set; }
        public decimal? RozmiarSzerokosc { get; set; }
        public decimal? RozmiarDlugosc { get; set; }
        public JednostkaMiary JednostkaMiaryMasy { get; set; }
        public JednostkaMiary JednostkaMiaryRozmiaru { get; set; }
    }

    public class KodKreskowy
    {
        public string Kod { get; set; } = "";
    }

    public class StawkaVat : Encja
    {
        public string Symbol { get; set; } = "";
        public string Nazwa { get; set; } = "";
        /// <summary>A fraction: 0.23 for 23%.</summary>
        public decimal Stawka { get; set; }

        internal override string Klucz => Symbol ?? "";
    }

    public class Cennik : Encja
    {
        public string Tytul { get; set; } = "";
        public bool Bazowy { get; set; }
        public DateTime DataUtworzenia { get; set; }
        public DateTime? DataZatwierdzenia { get; set; }
        public DateTime? DataZamkniecia { get; set; }
        public PoziomCen PoziomCen { get; set; }
    }

    public class PoziomCen
    {
        public int Id { get; set; }
    }

    public class Waluta
    {
        public byte Precyzja { get; set; }
    }

    /// <summary>The row of one item in one price list.</summary>
    public class PozycjaCennika : Encja
    {
        internal Asortyment Asortyment;
        public Cennik Cennik { get; internal set; }
        public decimal CenaNetto { get; set; }
        public decimal CenaKalkulacyjna { get; set; }
        public decimal IloscMinAsortymentu { get; set; }
        public Waluta WalutaCenyBazowej => Baza.Waluta;
    }

    /// <summary>Comparison-site attribute; Typ is one of TypAtrybutuPorownywarekInternetowych.</summary>
    public class AtrybutPorownywarekInternetowych
    {
        public int Typ { get; set; }
        public string Wartosc { get; set; } = "";
    }

    public static class TypAtrybutuPorownywarekInternetowych
    {
        public const int Producent = 0;
        public const int KodProducenta = 1;
        public const int EAN = 2;
    }

    /// <summary>An item's entry for a contractor: its manufacturer (Rola 1) or a supplier (Rola 2).</summary>
    public class DaneAsortymentuDlaPodmiotu
    {
        public Podmiot Podmiot { get; internal set; }
        public string Symbol { get; set; } = "";
        public int Rola { get; internal set; }
        internal bool Podstawowy;
    }

    public class MediaDokument : Encja
    {
        public DokumentZawartosc DokumentZawartosc { get; } = new DokumentZawartosc();
        public string Nazwa { get; set; } = "";
    }

    public class DokumentZawartosc
    {
        public byte[] Dane { get; set; }
    }

    public abstract class MediaDokumentElement
    {
        public MediaDokument MediaDokument { get; set; }
        public bool ZdjecieGlowne { get; set; }
    }

    public class MediaDokumentElement_Asortyment : MediaDokumentElement { }

    public class MediaDokumentElement_Model : MediaDokumentElement { }

    public class Podmiot : Encja
    {
        public Sygnatura Sygnatura { get; } = new Sygnatura();
        public string NazwaSkrocona { get; set; } = "";
        public string NIP { get; set; } = "";
        /// <summary>The NIP without dashes and spaces.</summary>
        public string NIPSformatowany => (NIP ?? "").Replace("-", "").Replace(" ", "");
        public string NIPUE { get; set; } = "";
        public bool PodatnikUE { get; set; }
        public bool Aktywny { get; internal set; } = true;
        public Kolekcja<Kontakt> Kontakty { get; } = new Kolekcja<Kontakt>();
        public AdresPodmiotu AdresPodstawowy { get; internal set; }
        public Firma Firma { get; internal set; }
        public TransakcjaHandlowa DomyslnaTransakcjaHandlowaSprzedaz { get; set; }
        public TransakcjaHandlowa DomyslnaTransakcjaHandlowaZakup { get; set; }
        public bool MozliwoscNegocjacjiCeny { get; set; }

        internal override string Klucz => Sygnatura.PelnaSygnatura ?? "";
        internal override string NazwaKlucza => "Sygnatura";

        internal override void Sprawdz(List<string> bledy)
        {
            base.Sprawdz(bledy);
            if (NazwaSkrocona == null || NazwaSkrocona.Length > 255)
            {
                bledy.Add("Podmiot: pole NazwaSkrocona może mieć najwyżej 255 znaków.");
            }
            if (AdresPodstawowy != null && AdresPodstawowy.Szczegoly.KodPocztowy.Length > 10)
            {
                bledy.Add("Podmiot: kod pocztowy może mieć najwyżej 10 znaków.");
            }
        }
    }

    public class Firma
    {
        public string Nazwa { get; set; } = "";
    }

    public class TransakcjaHandlowa
    {
        public string Nazwa { get; set; } = "";
    }

    public class Kontakt
    {
        public RodzajKontaktu Rodzaj { get; set; }
        public string Wartosc { get; set; } = "";
        public bool Podstawowy { get; set; }
    }

    public class RodzajKontaktu
    {
        public string Nazwa { get; set; } = "";
    }

    public class AdresPodmiotu
    {
        public string Nazwa { get; set; } = "";
        public SzczegolyAdresu Szczegoly { get; } = new SzczegolyAdresu();
        public Panstwo Panstwo { get; set; }
    }

    public class SzczegolyAdresu
    {
        public string Ulica { get; set; } = "";
        public string Miejscowosc { get; set; } = "";
        public string KodPocztowy { get; set; } = "";
    }

    public class Panstwo : Encja
    {
        public string Nazwa { get; set; } = "";
        public bool CzlonekUE { get; set; }
        public string KodPanstwaUE { get; set; } = "";

        internal override string Klucz => Nazwa ?? "";
        internal override string NazwaKlucza => "Nazwa";
    }
}

namespace InsERT.Moria.Magazyny
{
    public class Magazyn : Encja
    {
        public string Symbol { get; set; } = "";

        internal override string Klucz => Symbol ?? "";
    }

    /// <summary>The stock of one item in one warehouse.</summary>
    public class StanMagazynowy
    {
        public Magazyn Magazyn { get; set; }
        public decimal IloscDostepna { get; set; }
        public decimal IloscZarezerwowanaIlosciowo { get; set; }
        public decimal IloscZarezerwowanaDostawowo { get; set; }
    }
}
