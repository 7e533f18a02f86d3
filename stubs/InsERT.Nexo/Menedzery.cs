// Stand-in of the InsERT nexo API for tests and tries: the managers handed out by
// Uchwyt.PodajObiektTypu<T>() and their business objects, each made from the generic Menedzer and
// ObiektBiznesowy. Not the real nexo.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Moria.Asortymenty
{
    public interface IAsortymenty : IMenedzer<Asortyment, IAsortyment> { }

    public interface IAsortyment : IObiektBiznesowy<Asortyment>
    {
        void AutoSymbol();
        ProducentAsortymentu Producent { get; }
        DostawcyAsortymentu Dostawcy { get; }
        JednostkiMiaryAsortymentu JednostkiMiary { get; }
    }

    public interface IModele : IMenedzer<Model, IModel> { }
    public interface IModel : IObiektBiznesowy<Model> { }
    public interface IGrupyAsortymentu : IMenedzer<GrupaAsortymentu, IGrupaAsortymentu> { }
    public interface IGrupaAsortymentu : IObiektBiznesowy<GrupaAsortymentu> { }
    public interface ICechyAsortymentu : IMenedzer<CechaAsortymentu, ICechaAsortymentu> { }
    public interface ICechaAsortymentu : IObiektBiznesowy<CechaAsortymentu> { }
    public interface IWlasciwosci : IMenedzer<Wlasciwosc, IWlasciwosc> { }
    public interface IWlasciwosc : IObiektBiznesowy<Wlasciwosc> { }
    public interface IJednostkaMiary : IObiektBiznesowy<JednostkaMiary> { }

    public interface IJednostkiMiar : IMenedzer<JednostkaMiary, IJednostkaMiary>
    {
        JednostkiMiarDaneDomyslne DaneDomyslne { get; }
    }

    public interface IRodzajeAsortymentu
    {
        RodzajeAsortymentuDaneDomyslne DaneDomyslne { get; }
    }

    public class JednostkiMiarDaneDomyslne
    {
        public JednostkaMiary Sztuka { get; internal set; }
        public JednostkaMiary Kilogram { get; internal set; }
        public JednostkaMiary Centymetr { get; internal set; }
    }

    public class RodzajeAsortymentuDaneDomyslne : IRodzajeAsortymentu
    {
        internal RodzajAsortymentu Towar = new RodzajAsortymentu();
        public RodzajAsortymentu Usluga { get; } = new RodzajAsortymentu { Usluga = true };
        RodzajeAsortymentuDaneDomyslne IRodzajeAsortymentu.DaneDomyslne => this;
    }

    public static class ZbiorAsortymentow
    {
        /// <summary>The item with this symbol (any letter case), or null.</summary>
        public static Asortyment WyszukajPoSymbolu(this Zbior<Asortyment> dane, string symbol)
        {
            return dane.Wszystkie().FirstOrDefault(a => a.Symbol == symbol);
        }
    }

    /// <summary>Sets the manufacturer entry of an item (one at most).</summary>
    public class ProducentAsortymentu
    {
        internal Asortyment Asortyment;

        /// <summary>The third argument is not used by the stand-in.</summary>
        public DaneAsortymentuDlaPodmiotu Ustaw(Podmiot podmiot, string symbol, object parametry)
        {
            foreach (var stary in Asortyment.DaneAsortymentuDlaPodmiotow.Where(d => d.Rola == Asortyment.RolaProducenta).ToList())
            {
                Asortyment.DaneAsortymentuDlaPodmiotow.Remove(stary);
            }
            var producent = new DaneAsortymentuDlaPodmiotu { Podmiot = podmiot, Symbol = symbol ?? "", Rola = Asortyment.RolaProducenta };
            Asortyment.DaneAsortymentuDlaPodmiotow.Add(producent);
            return producent;
        }
    }

    /// <summary>Adds suppliers to an item and marks the primary one.</summary>
    public class DostawcyAsortymentu
    {
        internal Asortyment Asortyment;

        /// <summary>The third argument is not used by the stand-in.</summary>
        public DaneAsortymentuDlaPodmiotu Dodaj(Podmiot podmiot, string symbol, object parametry)
        {
            var dostawca = new DaneAsortymentuDlaPodmiotu { Podmiot = podmiot, Symbol = symbol ?? "", Rola = Asortyment.RolaDostawcy };
            Asortyment.DaneAsortymentuDlaPodmiotow.Add(dostawca);
            return dostawca;
        }

        public DaneAsortymentuDlaPodmiotu Podstawowy
        {
            get { return Asortyment.DostawcaPodstawowy(); }
            set
            {
                foreach (var dane in Asortyment.DaneAsortymentuDlaPodmiotow)
                {
                    dane.Podstawowy = dane == value;
                }
            }
        }
    }

    /// <summary>The base unit of an item; setting another one keeps its barcodes and sizes.</summary>
    public class JednostkiMiaryAsortymentu
    {
        internal Asortyment Asortyment;

        public JednostkaMiaryAsortymentu PobierzPodstawowaJednostkaMiary()
        {
            return Asortyment.PodstawowaJednostkaMiaryAsortymentu;
        }

        public void DodajPodstawowaJednostkeMiary(JednostkaMiary jednostka)
        {
            if (Asortyment.PodstawowaJednostkaMiaryAsortymentu == null)
            {
                Asortyment.PodstawowaJednostkaMiaryAsortymentu = new JednostkaMiaryAsortymentu();
            }
            Asortyment.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary = jednostka;
        }

        public void UstawPodstawowaJednostkeMiary(JednostkaMiary jednostka)
        {
            DodajPodstawowaJednostkeMiary(jednostka);
        }
    }

    internal class ObiektAsortymentu : ObiektBiznesowy<Asortyment>, IAsortyment
    {
        public ProducentAsortymentu Producent => new ProducentAsortymentu { Asortyment = Dane };
        public DostawcyAsortymentu Dostawcy => new DostawcyAsortymentu { Asortyment = Dane };
        public JednostkiMiaryAsortymentu JednostkiMiary => new JednostkiMiaryAsortymentu { Asortyment = Dane };

        /// <summary>Gives the item the first free symbol of the form A00001.</summary>
        public void AutoSymbol()
        {
            var symbole = new HashSet<string>(Dane.Baza.Tabela<Asortyment>().Select(a => a.Symbol), StringComparer.OrdinalIgnoreCase);
            int numer = 1;
            while (symbole.Contains("A" + numer.ToString("D5")))
            {
                numer++;
            }
            Dane.Symbol = "A" + numer.ToString("D5");
        }
    }

    internal class ObiektModelu : ObiektBiznesowy<Model>, IModel { }
    internal class ObiektGrupy : ObiektBiznesowy<GrupaAsortymentu>, IGrupaAsortymentu { }
    internal class ObiektCechy : ObiektBiznesowy<CechaAsortymentu>, ICechaAsortymentu { }
    internal class ObiektWlasciwosci : ObiektBiznesowy<Wlasciwosc>, IWlasciwosc { }
    internal class ObiektJednostki : ObiektBiznesowy<JednostkaMiary>, IJednostkaMiary { }

    internal class Asortymenty : Menedzer<Asortyment, IAsortyment, ObiektAsortymentu>, IAsortymenty { }
    internal class Modele : Menedzer<Model, IModel, ObiektModelu>, IModele { }
    internal class GrupyAsortymentu : Menedzer<GrupaAsortymentu, IGrupaAsortymentu, ObiektGrupy>, IGrupyAsortymentu { }
    internal class CechyAsortymentu : Menedzer<CechaAsortymentu, ICechaAsortymentu, ObiektCechy>, ICechyAsortymentu { }
    internal class Wlasciwosci : Menedzer<Wlasciwosc, IWlasciwosc, ObiektWlasciwosci>, IWlasciwosci { }

    internal class JednostkiMiar : Menedzer<JednostkaMiary, IJednostkaMiary, ObiektJednostki>, IJednostkiMiar
    {
        public JednostkiMiarDaneDomyslne DaneDomyslne { get; } = new JednostkiMiarDaneDomyslne();
    }
}

namespace InsERT.Moria.CennikiICeny
{
    public interface ICenniki
    {
        Zbior<Cennik> Dane { get; }
    }

    public interface IPozycjeCennika : IMenedzer<PozycjaCennika, IPozycjaCennika> { }
    public interface IPozycjaCennika : IObiektBiznesowy<PozycjaCennika> { }

    internal class ObiektPozycjiCennika : ObiektBiznesowy<PozycjaCennika>, IPozycjaCennika { }
    internal class PozycjeCennika : Menedzer<PozycjaCennika, IPozycjaCennika, ObiektPozycjiCennika>, IPozycjeCennika { }

    internal class Cenniki : ICenniki
    {
        internal InsERT.Moria.API.Baza Baza;

        public Zbior<Cennik> Dane => new Zbior<Cennik>(Baza);
    }
}

namespace InsERT.Moria.Slowniki
{
    public interface IStawkiVat : IMenedzer<StawkaVat, IStawkaVat>
    {
        StawkiVatDaneDomyslne DaneDomyslne { get; }
    }

    public interface IStawkaVat : IObiektBiznesowy<StawkaVat> { }

    public class StawkiVatDaneDomyslne
    {
        public StawkaVat Stawka23 { get; internal set; }
    }

    internal class ObiektStawkiVat : ObiektBiznesowy<StawkaVat>, IStawkaVat { }
    internal class StawkiVat : Menedzer<StawkaVat, IStawkaVat, ObiektStawkiVat>, IStawkiVat
    {
        public StawkiVatDaneDomyslne DaneDomyslne { get; } = new StawkiVatDaneDomyslne();
    }
}

namespace InsERT.Moria.PolaWlasne
{
    public interface IPolaWlasne
    {
        IEnumerable<ProstePoleWlasne> PobierzProstePolaWlasne<TEncja>();
    }

    public class ProstePoleWlasne
    {
        public string NazwaPola { get; internal set; } = "";
    }

    /// <summary>Items have the simple custom fields 1-8; other entities have none here.</summary>
    internal class DefinicjePolWlasnych : IPolaWlasne
    {
        internal List<ProstePoleWlasne> PolaAsortymentu = new List<ProstePoleWlasne>();

        public IEnumerable<ProstePoleWlasne> PobierzProstePolaWlasne<TEncja>()
        {
            return typeof(TEncja) == typeof(Asortyment) ? PolaAsortymentu.ToList() : new List<ProstePoleWlasne>();
        }
    }
}

namespace InsERT.Moria.Klienci
{
    public interface IPodmioty : IMenedzer<Podmiot, IPodmiot>
    {
        /// <summary>A new contractor that is a company (Dane.Firma is set).</summary>
        IPodmiot UtworzFirme();
    }

    public interface IPodmiot : IObiektBiznesowy<Podmiot>
    {
        /// <summary>Adds an address; the first one becomes the primary address. The argument is not used by the stand-in.</summary>
        AdresPodmiotu DodajAdres(object rodzaj);
    }

    public interface IPanstwa : IMenedzer<Panstwo, IPanstwo> { }
    public interface IPanstwo : IObiektBiznesowy<Panstwo> { }

    public interface IRodzajeKontaktu
    {
        IRodzajeKontaktuDaneDomyslne DaneDomyslne { get; }
    }

    public interface IRodzajeKontaktuDaneDomyslne
    {
        RodzajKontaktu Email { get; }
        RodzajKontaktu Telefon { get; }
    }

    internal class RodzajeKontaktu : IRodzajeKontaktu, IRodzajeKontaktuDaneDomyslne
    {
        public RodzajKontaktu Email { get; } = new RodzajKontaktu { Nazwa = "e-mail" };
        public RodzajKontaktu Telefon { get; } = new RodzajKontaktu { Nazwa = "telefon" };
        public IRodzajeKontaktuDaneDomyslne DaneDomyslne => this;
    }

    internal class ObiektPodmiotu : ObiektBiznesowy<Podmiot>, IPodmiot
    {
        public AdresPodmiotu DodajAdres(object rodzaj)
        {
            AdresPodmiotu adres = new AdresPodmiotu();
            if (Dane.AdresPodstawowy == null)
            {
                Dane.AdresPodstawowy = adres;
            }
            return adres;
        }
    }

    internal class Podmioty : Menedzer<Podmiot, IPodmiot, ObiektPodmiotu>, IPodmioty
    {
        public IPodmiot UtworzFirme()
        {
            IPodmiot podmiot = Utworz();
            podmiot.Dane.Firma = new Firma();
            return podmiot;
        }
    }

    internal class ObiektPanstwa : ObiektBiznesowy<Panstwo>, IPanstwo { }
    internal class Panstwa : Menedzer<Panstwo, IPanstwo, ObiektPanstwa>, IPanstwa { }
}

namespace InsERT.Moria.Dokumenty
{
    public interface ITransakcjeHandlowe
    {
        TransakcjeHandloweDaneDomyslne DaneDomyslne { get; }
    }

    public class TransakcjeHandloweDaneDomyslne : ITransakcjeHandlowe
    {
        public TransakcjaHandlowa WewnatrzwspolnotowaDostawaTowarow { get; } = new TransakcjaHandlowa { Nazwa = "Wewnątrzwspólnotowa dostawa towarów" };
        public TransakcjaHandlowa WewnatrzwspolnotoweNabycieTowarow { get; } = new TransakcjaHandlowa { Nazwa = "Wewnątrzwspólnotowe nabycie towarów" };
        TransakcjeHandloweDaneDomyslne ITransakcjeHandlowe.DaneDomyslne => this;
    }
}

namespace InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe
{
    using InsERT.Moria.Asortymenty;
    using InsERT.Moria.ModelDanych;

    public static class MediaDokumentyRozszerzenia
    {
        public static MediaDokumentyObiektu<MediaDokumentElement_Asortyment> MediaDokumenty(this IAsortyment asortyment)
        {
            return new MediaDokumentyObiektu<MediaDokumentElement_Asortyment>(asortyment.Dane.MediaDokumenty, asortyment.Dane.Baza);
        }

        public static MediaDokumentyObiektu<MediaDokumentElement_Model> MediaDokumenty(this IModel model)
        {
            return new MediaDokumentyObiektu<MediaDokumentElement_Model>(model.Dane.MediaDokumenty, model.Dane.Baza);
        }
    }

    /// <summary>The media documents (pictures) of an item or a model, as a view on its elements.</summary>
    public class MediaDokumentyObiektu<TElement> : IEnumerable<MediaDokument> where TElement : MediaDokumentElement, new()
    {
        private readonly ICollection<TElement> elementy;
        private readonly InsERT.Moria.API.Baza baza;

        internal MediaDokumentyObiektu(ICollection<TElement> elementy, InsERT.Moria.API.Baza baza)
        {
            this.elementy = elementy;
            this.baza = baza;
        }

        public int Count => elementy.Count;

        /// <summary>Links an existing document (e.g. one of an item) to this owner.</summary>
        public void Add(MediaDokument dokument)
        {
            if (!elementy.Any(e => e.MediaDokument == dokument))
            {
                elementy.Add(new TElement { MediaDokument = dokument });
            }
        }

        /// <summary>Stores the bytes as a new document and links it. The third argument is not used by the stand-in.</summary>
        public IObiektBiznesowy<MediaDokument> ImportujMediaDokument(byte[] dane, string nazwa, string rodzaj)
        {
            MediaDokument dokument = baza.Dodaj(new MediaDokument { Nazwa = nazwa });
            dokument.DokumentZawartosc.Dane = dane;
            Add(dokument);
            return new ObiektBiznesowy<MediaDokument>().Otworz(dokument);
        }

        /// <summary>Makes this document the main picture, and no other.</summary>
        public void UstawZdjecieGlowne(MediaDokument dokument)
        {
            foreach (TElement element in elementy)
            {
                element.ZdjecieGlowne = element.MediaDokument == dokument;
            }
        }

        public IEnumerator<MediaDokument> GetEnumerator() => elementy.Select(e => e.MediaDokument).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace InsERT.Moria.Parametry
{
    /// <summary>The part imports this namespace; nothing of it is called.</summary>
    public static class Parametry { }
}

namespace InsERT.Moria.Serwis
{
    /// <summary>The part imports this namespace; nothing of it is called.</summary>
    public static class Serwis { }
}

namespace InsERT.Moria.BibliotekaDokumentow.PolaSterujace
{
    /// <summary>The part imports this namespace; nothing of it is called.</summary>
    public static class PolaSterujace { }
}

namespace InsERT.Moria.Dokumenty.Logistyka
{
    /// <summary>The part imports this namespace; nothing of it is called.</summary>
    public static class Logistyka { }
}
