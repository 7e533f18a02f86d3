using System.Collections.Generic;
using System.ComponentModel;
using ERPnexo;
using ERPnexo.eLinkerSupport;
using InsERT.Moria.Sfera;
using LinkerObjects;
using Xunit;

// NexoUstawienia and NexoHelper are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ERPnexo.Tests
{
    /// <summary>
    /// A new stand-in nexo session per test, with the helpers joined as a caller joins them.
    /// </summary>
    public abstract class Srodowisko
    {
        protected readonly Uchwyt Uchwyt = new Uchwyt();
        protected readonly TowaryHelper Towary;
        protected readonly List<WiadomoscLoga> Wiadomosci = new List<WiadomoscLoga>();
        protected int Postep;

        protected Srodowisko()
        {
            NexoUstawienia.PoziomCenSprzedazy = new PoziomCenowy(1, "Netto Detaliczna");
            NexoUstawienia.PoziomCenHurt1 = new PoziomCenowy(2, "Netto Hurtowa");
            NexoUstawienia.PoziomCenHurt2 = new PoziomCenowy(-1, "---");
            NexoUstawienia.PoziomCenZakupu = new PoziomCenowy(999, "Ewidencyjna");
            NexoUstawienia.Stany_UwzgledniajRezerwacje = false;
            Towary = new TowaryHelper(Uchwyt);
            Towary.OnPostepPracZOpisem = (idx, suma, opis) => Postep++;
            Towary.Worker = new BackgroundWorker { WorkerReportsProgress = true };
            Towary.Worker.ProgressChanged += (s, e) => Wiadomosci.Add((WiadomoscLoga)e.UserState);
        }

        protected static LinkerProductBase Produkt(string symbol, string nazwa)
        {
            LinkerProductBase produkt = new LinkerProductBase { Reference = symbol, Name = nazwa };
            produkt.ShopDateUpdated = new System.DateTime(2026, 3, 1, 12, 0, 0);
            return produkt;
        }

        /// <summary>A model product as the shop sends it: its base item and one combination per (item, Rozmiar).</summary>
        protected static LinkerProduct Model(int idBazy, params (int id, string rozmiar)[] warianty)
        {
            LinkerProduct model = new LinkerProduct(new LinkerProductBase { ErpID = idBazy });
            foreach (var wariant in warianty)
            {
                LinkerProductCombination kombinacja = new LinkerProductCombination(new LinkerProductBase { ErpID = wariant.id });
                kombinacja.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder("Rozmiar", wariant.rozmiar));
                model.Combinations.Add(kombinacja);
            }
            return model;
        }

        /// <summary>Two items with a picture each, made one model "KOSZ" (Rozmiar M and L) by DodajAktualizujModel.</summary>
        protected int DodajModel(out int idM, out int idL)
        {
            LinkerProductBase m = Produkt("KOSZ", "Koszulka M");
            m.DefaultImage = new byte[] { 9 };
            LinkerProductBase l = Produkt("KOSZ-L", "Koszulka L");
            l.Images.Add(new byte[] { 8 });
            idM = Towary.Dodaj(m);
            idL = Towary.Dodaj(l);
            return Towary.DodajAktualizujModel(Model(idM, (idM, "M"), (idL, "L")));
        }
    }
}
