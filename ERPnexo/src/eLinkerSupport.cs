using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.ModelDanych;

namespace ERPnexo.eLinkerSupport
{
    /// <summary>
    /// One price level, i.e. one nexo price list (ID 999 = registered price, -1 = none).
    /// </summary>
    public class PoziomCenowy
    {
        public int ID { get; set; }
        public string Nazwa { get; set; }

        public PoziomCenowy() { }

        public PoziomCenowy(int id, string nazwa)
        {
            ID = id;
            Nazwa = nazwa;
        }
    }

    public class CechaSubiekta
    {
        public int ID { get; set; }
        public string Nazwa { get; set; }

        public CechaSubiekta(int id, string nazwa)
        {
            ID = id;
            Nazwa = nazwa;
        }
    }

    public class GrupaSubiekta
    {
        public int ID { get; set; }
        public string Nazwa { get; set; }

        public GrupaSubiekta(int id, string nazwa)
        {
            ID = id;
            Nazwa = nazwa;
        }
    }

    /// <summary>
    /// One value of custom field ID (1-8); equal pairs are one value, so Distinct removes repeats.
    /// </summary>
    public class PwSubiekta
    {
        public int ID { get; set; }
        public string Nazwa { get; set; }

        public override bool Equals(object obj)
        {
            PwSubiekta inny = obj as PwSubiekta;
            return inny != null && inny.ID == ID && inny.Nazwa == Nazwa;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode() ^ (Nazwa ?? "").GetHashCode();
        }
    }

    /// <summary>
    /// A proposed nexo model: a product family whose items are its variants.
    /// </summary>
    public class ArtoModel
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public List<ArtoWariantModelu> Warianty { get; set; } = new List<ArtoWariantModelu>();

        /// <summary>
        /// Adds the item as a variant; its features named "property:value" (Towary_SeparatorAtrybutow)
        /// become the variant's properties.
        /// </summary>
        public void DodajWariant(Asortyment asortyment)
        {
            ArtoWariantModelu wariant = new ArtoWariantModelu(asortyment.Id) { Symbol = asortyment.Symbol };
            foreach (CechaAsortymentu cecha in asortyment.Cechy)
            {
                if (cecha.Nazwa.Contains(NexoUstawienia.Towary_SeparatorAtrybutow))
                {
                    wariant.Wlasciwosci.Add(new ArtoWlasciwosc(Funkcje.PobierzNazwePrzedSeparatorem(cecha.Nazwa, NexoUstawienia.Towary_SeparatorAtrybutow), Funkcje.PobierzNazwePoSeparatorze(cecha.Nazwa, NexoUstawienia.Towary_SeparatorAtrybutow)));
                }
            }
            Warianty.Add(wariant);
        }

        /// <summary>
        /// Drops the variants that no property tells apart. When other variants are left and one
        /// of the dropped is the item carrying the model's symbol, returns that symbol: the item
        /// holds the model's base data and is not to be offered on its own; otherwise null.
        /// </summary>
        public string Uporzadkuj()
        {
            List<ArtoWariantModelu> bezWlasciwosci = Warianty.Where(w => w.Wlasciwosci.Count == 0).ToList();
            Warianty.RemoveAll(w => w.Wlasciwosci.Count == 0);
            if (Warianty.Count == 0)
            {
                return null;
            }
            return bezWlasciwosci.Where(w => w.Symbol == Symbol).Select(w => w.Symbol).FirstOrDefault();
        }
    }

    public class ArtoWariantModelu
    {
        public int IdAsortymentu { get; private set; }
        public string Symbol { get; set; }
        public List<ArtoWlasciwosc> Wlasciwosci { get; set; } = new List<ArtoWlasciwosc>();

        public ArtoWariantModelu(int idAsortymentu)
        {
            IdAsortymentu = idAsortymentu;
        }
    }

    /// <summary>
    /// A property of a variant and its value, e.g. Kolor: Czerwony.
    /// </summary>
    public class ArtoWlasciwosc
    {
        public string NazwaWlasciwosci { get; private set; }
        public string WartoscWlasciwosci { get; private set; }

        public ArtoWlasciwosc(string nazwa, string wartosc)
        {
            NazwaWlasciwosci = nazwa;
            WartoscWlasciwosci = wartosc;
        }

        public override string ToString()
        {
            return NazwaWlasciwosci + ": " + WartoscWlasciwosci;
        }
    }
}
