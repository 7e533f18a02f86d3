/*
 * xUnit tests for product handling through TowaryHelper: adding a full product and reading it back
 * with Konwertuj, product kind taken from settings, reuse of suppliers and manufacturers, a
 * missing VAT rate, symbol rules, services, lookups by several keys, picture limits, models with
 * variants, export lists and name lists. PelnyProdukt builds one product that fills every checked
 * field. Model builds a base product plus one variant per colour, each saved first so its ErpID is
 * set before the model is written. Tests compare what comes back with what went in, often as
 * object arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ERPgt;
using LinkerObjects;
using Xunit;

namespace ERPgt.Tests
{
    public class TowaryTests
    {
        /// <summary>
        /// Three byte arrays with different contents and lengths, used as pictures so that pictures
        /// read back can be told apart by value and order.
        /// </summary>
        private static readonly byte[] Foto1 = { 1, 2, 3 }, Foto2 = { 4, 5, 6, 7 }, Foto3 = { 8, 9 };

        private static LinkerProductBase PelnyProdukt()
        {
            LinkerProductBase p = Baza.Produkt("KUB-01", "Kubek biały");
            p.DescriptionShort = "Kubek 300 ml";
            p.DescriptionHTML = "<p>Kubek</p>";
            p.Notes = "uwagi";
            p.ShopWWW = "https://sklep/kubek";
            p.SupplierReference = "DOST-KUB";
            p.SupplierName = "Hurtownia Ceramiki";
            p.ManufacturerName = "Ćmielów";
            p.Unity = "szt.";
            p.BarCodes.Add("5901234123457");
            p.Height = 12; p.Width = 8; p.Depth = 8; p.Weight = 0.3m;
            p.FeaturesForDescription.Add(new ProductFeatureForDescription("Materiał", "Porcelana"));
            p.FeaturesForDescription.Add(new ProductFeatureForDescription("Kolor", "Biały"));
            // Kolor=Biały is added twice; Dodaj_TowarWracaZeWszystkimDanymi expects it back only
            // once.
            p.FeaturesForDescription.Add(new ProductFeatureForDescription("Kolor", "Biały"));
            p.DefaultImage = Foto1;
            p.Images.Add(Foto2);
            p.Images.Add(Foto3);
            return p;
        }

        [Fact]
        public void Dodaj_TowarWracaZeWszystkimDanymi()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            TowaryHelper towary = Baza.Towary(core);

            int id = towary.Dodaj(PelnyProdukt());
            // Passes true; the picture assertions below are made on this read-back.
            LinkerProductBase p = towary.Konwertuj(id, true);

            Assert.True(id > 0);
            Assert.Equal(new object[] { "KUB-01", "Kubek biały", "Kubek 300 ml", "<p>Kubek</p>", "uwagi", "https://sklep/kubek", "DOST-KUB", "szt." },
                new object[] { p.Reference, p.Name, p.DescriptionShort, p.DescriptionHTML, p.Notes, p.ShopWWW, p.SupplierReference, p.Unity });
            Assert.Equal(new object[] { 23m, 100m, 60m, "Hurtownia Ceramiki", "Ćmielów", "5901234123457" },
                new object[] { p.TaxRate, p.PriceSell, p.PriceBuy, p.SupplierName, p.ManufacturerName, p.BarCodes.Single() });
            Assert.Equal(new[] { 12m, 8m, 8m, 0.3m }, new[] { p.Height, p.Width, p.Depth, p.Weight });
            // The duplicated Kolor feature is expected to come back once, after Materiał.
            Assert.Equal(new[] { "Materiał=Porcelana", "Kolor=Biały" }, p.FeaturesForDescription.Select(f => f.Feature + "=" + f.Value));
            Assert.Equal(Foto1, p.DefaultImage);
            Assert.Equal(new[] { Foto2, Foto3 }, p.Images);
        }

        /// <summary>
        /// Each settings kind is expected to be stored as a fixed tw_Rodzaj value: Towar 1, Komplet
        /// 8, Usluga 2.
        /// </summary>
        [Theory]
        [InlineData(ERodzajTowaru.Towar, 1)]
        [InlineData(ERodzajTowaru.Komplet, 8)]
        [InlineData(ERodzajTowaru.Usluga, 2)]
        public void Dodaj_RodzajWgUstawien(ERodzajTowaru rodzaj, int rodzajGT)
        {
            SGTHelperCore core = Baza.NowyRdzen();
            core.Ustawienia.RodzajTowaru = rodzaj;

            int id = Baza.Towary(core).Dodaj(Baza.Produkt("R1", "Rzecz"));

            // Reads tw_Rodzaj straight from tw__Towar over core.Sub.Baza.Polaczenie, using a
            // forward-only, read-only recordset.
            ADODB.Recordset rs = new ADODB.Recordset();
            rs.Open("SELECT tw_Rodzaj FROM tw__Towar WHERE tw_Id = " + id, core.Sub.Baza.Polaczenie, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly);
            Assert.Equal(rodzajGT, rs.Fields["tw_Rodzaj"].Value);
        }

        [Fact]
        public void Dodaj_IstniejacyDostawcaIProducentNieSaDublowani()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            TowaryHelper towary = Baza.Towary(core);
            LinkerProductBase a = Baza.Produkt("A1", "A"), b = Baza.Produkt("B1", "B");
            // Both products name the same supplier and manufacturer. After two adds, the names
            // read back match, and only one supplier is expected in the list.
            a.SupplierName = b.SupplierName = "Hurtownia";
            a.ManufacturerName = b.ManufacturerName = "Fabryka";

            towary.Dodaj(a);
            LinkerProductBase wynik = towary.Konwertuj(towary.Dodaj(b), false);

            Assert.Equal(new[] { "Hurtownia", "Fabryka" }, new[] { wynik.SupplierName, wynik.ManufacturerName });
            Assert.Single(towary.PobierzWszystkichDostawcow());
        }

        [Fact]
        public void Dodaj_BezStawkiVATPomijaResztePoOstrzezeniu()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            List<WiadomoscLoga> log = new List<WiadomoscLoga>();
            TowaryHelper towary = Baza.Towary(core, log);
            LinkerProductBase p = PelnyProdukt();
            // Rate 7 is expected to have no matching VAT rate. The name is still stored, a warning
            // mentions "stawki VAT: 7", and the sale price reads back as 0 instead of 100.
            p.TaxRate = 7;

            LinkerProductBase wynik = towary.Konwertuj(towary.Dodaj(p), false);

            Assert.Equal("Kubek biały", wynik.Name);
            Assert.Equal(0m, wynik.PriceSell);
            Assert.Contains(log, w => w.RodzajInfo == ERodzajInfo.Ostrzezenie && w.Wiadomosc.Contains("stawki VAT: 7"));
        }

        [Fact]
        public void Dodaj_BezSymboluTylkoZAutoSymbolem()
        {
            TowaryHelper towary = Baza.Towary(Baza.NowyRdzen(out string plik));

            // With auto symbol off, an empty symbol throws an Exception with "pustego symbolu".
            // After twp_SymbolAuto is set to 1, the same product is saved with symbol "TW" plus
            // its id; for example, id 3 gives "TW3".
            Exception ex = Assert.Throws<Exception>(() => towary.Dodaj(Baza.Produkt("", "Bez symbolu")));
            Baza.Sql(plik, "UPDATE tw_Parametr SET twp_SymbolAuto = 1");
            int id = towary.Dodaj(Baza.Produkt("", "Bez symbolu"));

            Assert.Contains("pustego symbolu", ex.Message);
            Assert.Equal("TW" + id, towary.Konwertuj(id).Reference);
        }

        [Fact]
        public void DodajUsluge_DoZnalezieniaPoSymbolu()
        {
            SGTHelperCore core = Baza.NowyRdzen();

            // The symbol "el:Kurier DPD bardzo długi" is looked up as "el:Kurier DPD bardzo", its
            // first 20 characters, so the stored symbol is expected to be cut there. Name and
            // description are both expected as "Kurier DPD", and the price as 15.
            int id = core.Towary.DodajUsluge("el:Kurier DPD bardzo długi", "Kurier DPD", 15m);
            InsERT.Towar tw = core.Towary.Znajdz("el:Kurier DPD bardzo", ERozpoznajTowarWg.Symbol);

            Assert.Equal(id, tw.Identyfikator);
            Assert.Equal(new object[] { "Kurier DPD", "Kurier DPD", 15m }, new object[] { tw.Nazwa, tw.Opis, tw.CenaKartotekowa });
        }

        [Fact]
        public void CzyIstniejeAsor_PoKazdymKluczu()
        {
            TowaryHelper towary = Baza.Towary(Baza.NowyRdzen());
            int id = towary.Dodaj(PelnyProdukt());
            LinkerProductBase szukany = PelnyProdukt();

            // Each key finds the saved product from a fresh copy of it: symbol KUB-01, name,
            // barcode 5901234123457 and supplier reference DOST-KUB.
            Assert.Equal(new[] { id, id, id, id }, new[] { ERozpoznajTowarWg.Symbol, ERozpoznajTowarWg.NazwaTowaru, ERozpoznajTowarWg.KodKreskowy, ERozpoznajTowarWg.SymbolDostawcy }
                .Select(k => towary.CzyIstniejeAsor(szukany, k)));
            // An unknown symbol and an empty symbol both give -1.
            Assert.Equal(-1, towary.CzyIstniejeAsor(Baza.Produkt("BRAK", "Brak")));
            Assert.Equal(-1, towary.CzyIstniejeAsor(Baza.Produkt("", "Brak")));
        }

        [Fact]
        public void Konwertuj_NieznanyTowarDajeNullIWpisWLogu()
        {
            List<WiadomoscLoga> log = new List<WiadomoscLoga>();
            TowaryHelper towary = Baza.Towary(Baza.NowyRdzen(), log);
            int id = towary.Dodaj(Baza.Produkt("TRZY", "Towar trzy"));

            Assert.Equal("Towar trzy", towary.Konwertuj(id).Name);
            // An id with no row gives null and logs a message containing "ID=" and that id.
            Assert.Null(towary.Konwertuj(id + 100));
            Assert.Contains(log, w => w.Wiadomosc.Contains("ID=" + (id + 100)));
        }

        [Fact]
        public void PobierzZdjecia_WedlugLimitu()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            TowaryHelper towary = Baza.Towary(core);
            towary.Dodaj(PelnyProdukt());
            // The limit is set after the add, so it only affects reading. With limit 1, the
            // default picture plus one more comes back (Foto1, Foto2), and Foto3 is left out.
            core.Ustawienia.Towary_ZDJECIA_MAX = 1;
            // Only symbol KUB-01 is given and the name is empty, yet Pobierz_Zdjecia is expected
            // to find the stored pictures.
            LinkerProduct produkt = new LinkerProduct(Baza.Produkt("KUB-01", ""));

            towary.Pobierz_Zdjecia(produkt);

            Assert.Equal(Foto1, produkt.ProductData.DefaultImage);
            Assert.Equal(new[] { Foto2 }, produkt.ProductData.Images);
        }

        private static LinkerProduct Model(TowaryHelper towary, params string[] kolory)
        {
            LinkerProduct model = new LinkerProduct(Baza.Produkt("KOSZ", "Koszulka"));
            // The model's ProductData is a different object from the one saved; only ErpID ties it
            // to the stored base product.
            model.ProductData.ErpID = towary.Dodaj(Baza.Produkt("KOSZ", "Koszulka"));
            foreach (string kolor in kolory)
            {
                LinkerProductBase wariant = Baza.Produkt("KOSZ-" + kolor, "Koszulka " + kolor);
                // Each variant's picture is a single byte holding the colour name's length, so
                // "czerwona" gives 8.
                wariant.DefaultImage = new byte[] { (byte)kolor.Length };
                wariant.ErpID = towary.Dodaj(wariant);
                // The colour feature is added after Dodaj has already saved the variant.
                wariant.FeaturesForOrder.Add(new ProductFeatureForOrder("Kolor", kolor));
                model.Combinations.Add(new LinkerProductCombination(wariant));
            }
            return model;
        }

        [Fact]
        public void DodajAktualizujModel_WariantyZCechamiIOdpieciePoprzednich()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            TowaryHelper towary = Baza.Towary(core);
            LinkerProduct model = Model(towary, "czerwona", "zielona");

            // Returns the model's id. The second call with the same model is expected to return
            // that same id.
            int idModelu = towary.DodajAktualizujModel(model);
            List<LinkerProduct> poPierwszym = towary.PobierzLinkerProducts();
            // Drops the "zielona" variant. After the second call, that variant is expected as a
            // standalone product with no combinations.
            model.Combinations.RemoveAt(1);
            Assert.Equal(idModelu, towary.DodajAktualizujModel(model));
            List<LinkerProduct> poDrugim = towary.PobierzLinkerProducts();

            Assert.True(idModelu > 0);
            // Opis format: the model name with a colon, then "KOSZ-czerwona:Kolor=czerwona" for
            // each variant.
            Assert.Equal(new[] { "Koszulka:", "KOSZ-czerwona:Kolor=czerwona", "KOSZ-zielona:Kolor=zielona" }, Opis(poPierwszym[0]));
            Assert.Equal(new[] { "Koszulka:", "KOSZ-czerwona:Kolor=czerwona" }, Opis(poDrugim[0]));
            Assert.Contains(poDrugim, p => p.ProductData.Reference == "KOSZ-zielona" && p.Combinations.Count == 0);
        }

        /// <summary>
        /// Flattens a model into its name, followed by one "symbol:feature=value,..." entry per
        /// combination, so a whole model compares in one assertion.
        /// </summary>
        private static IEnumerable<string> Opis(LinkerProduct p)
        {
            return new[] { p.ProductData.Name + ":" }.Concat(p.Combinations.Select(c =>
                c.ProductData.Reference + ":" + string.Join(",", c.ProductData.FeaturesForOrder.Select(f => f.Feature + "=" + f.Value))));
        }

        [Fact]
        public void PobierzLinkerProducts_ModeleIZablokowaneRaz()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            TowaryHelper towary = Baza.Towary(core);
            int idModelu = towary.DodajAktualizujModel(Model(towary, "czerwona", "zielona"));
            towary.Dodaj(PelnyProdukt());
            // Blocks a product through TowaryManager; it is expected to stay listed but inactive.
            InsERT.Towar zablokowany = core.Sub.TowaryManager.Wczytaj(towary.Dodaj(Baza.Produkt("STARY", "Stary")));
            zablokowany.Zablokowany = true;
            zablokowany.Zapisz();

            List<LinkerProduct> lista = towary.PobierzLinkerProducts();
            towary.Pobierz_Zdjecia(lista[0]);

            // Four entries are expected in this order. The variants ("Koszulka czerwona",
            // "Koszulka zielona") appear only under lista[0], not as entries of their own.
            Assert.Equal(new[] { "Koszulka", "Koszulka", "Kubek biały", "Stary" }, lista.Select(p => p.ProductData.Name));
            // Each combination carries the model's id as ERP_BaseProductID.
            Assert.Equal(new[] { idModelu, idModelu }, lista[0].Combinations.Select(c => c.ERP_BaseProductID));
            // Two images are expected, matching the two variants that each carry a picture; the
            // base product was saved without one.
            Assert.Equal(2, lista[0].ProductData.Images.Count);
            Assert.Equal(new object[] { "Kubek biały", 100m, "Hurtownia Ceramiki", true }, new object[] { lista[2].ProductData.Name, lista[2].ProductData.PriceSell, lista[2].ProductData.SupplierName, lista[2].ProductData.Active });
            // The edit date must fall within the last minute.
            Assert.All(new[] { lista[0], lista[2] }, p => Assert.True(p.ProductData.ErpDateEdited > DateTime.Now.AddMinutes(-1)));
            Assert.False(lista[3].ProductData.Active);
        }

        [Fact]
        public void IdDoSklepu_ZablokowaneOsobnoICzyDoSklepu()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            TowaryHelper towary = Baza.Towary(core);
            int id = towary.Dodaj(Baza.Produkt("A", "A"));
            InsERT.Towar tw = core.Sub.TowaryManager.Wczytaj(towary.Dodaj(Baza.Produkt("B", "B")));
            tw.Zablokowany = true;
            tw.Zapisz();
            // A product created directly through TowaryManager with only a symbol is expected to
            // stay out of both shop lists, and CzyDoSklepu returns false for it.
            InsERT.Towar pozaSklepem = core.Sub.TowaryManager.DodajTowar();
            pozaSklepem.Symbol = "C";
            pozaSklepem.Zapisz();

            // A blocked product stays in the full shop id list and is the only entry in the
            // inactive list.
            Assert.Equal(new[] { id, tw.Identyfikator }, towary.PobierzIdWszyskichDoSklepu());
            Assert.Equal(new[] { tw.Identyfikator }, towary.PobierzIdWszyskichDoSklepuNieaktywnych());
            // Id 999 has no row and gives false.
            Assert.Equal(new[] { true, false, false }, new[] { towary.CzyDoSklepu(id), towary.CzyDoSklepu(pozaSklepem.Identyfikator), towary.CzyDoSklepu(999) });
        }

        [Fact]
        public void ListyProducentowDostawcowICech()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            TowaryHelper towary = Baza.Towary(core);
            LinkerProduct a = new LinkerProduct(towary.Konwertuj(towary.Dodaj(PelnyProdukt()))), b = new LinkerProduct(Baza.Produkt("X", "X"));
            // Lower-case "ćmielów" is expected to merge with the stored "Ćmielów", keeping the
            // first spelling.
            b.ProductData.ManufacturerName = "ćmielów";
            // "KOLOR" is expected to merge with "Kolor" in the feature list.
            b.ProductData.FeaturesForDescription.Add(new ProductFeatureForDescription("KOLOR", "biały"));
            // The nested object initializer sets SupplierName on the combination's own
            // ProductData. The list with products is expected to include this supplier, "Inny".
            b.Combinations.Add(new LinkerProductCombination(Baza.Produkt("X1", "X1")) { ProductData = { SupplierName = "Inny" } });
            b.Combinations[0].ProductData.FeaturesForDescription.Add(new ProductFeatureForDescription("Rozmiar", "M"));

            // Without arguments, the lists come from the database: one manufacturer and one
            // supplier.
            Assert.Equal(new[] { "Ćmielów" }, towary.PobierzWszystkichProducentow());
            Assert.Equal(new[] { "Hurtownia Ceramiki" }, towary.PobierzWszystkichDostawcow());
            Assert.Equal(new[] { "Ćmielów" }, towary.PobierzWszystkichProducentow(new List<LinkerProduct> { a, b }));
            Assert.Equal(new[] { "Hurtownia Ceramiki", "Inny" }, towary.PobierzWszystkichDostawcow(new List<LinkerProduct> { a, b }));
            // Fills ListaWszystkichCech, which the next line reads. Features of combinations are
            // included, which adds Rozmiar.
            towary.PobierzWszystkieCechy(new List<LinkerProduct> { a, b });
            Assert.Equal(new[] { "Materiał", "Kolor", "Rozmiar" }, towary.ListaWszystkichCech.Select(c => c.Feature));
        }
    }
}
