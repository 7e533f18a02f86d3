/*
 * Integration tests drive ProduktyHelper against the one local shop server from Sklep. They read
 * the shop's dictionaries, add missing manufacturers, suppliers, features and attributes by name,
 * and list and find products by several keys. They also send a full product with images, a special
 * price and combinations, then update, re-price and clear it. Every test takes a fresh helper but
 * all share the server, so each test names its records with Sklep.Unikalny. Assertions touch only
 * those records, or use counts that tolerate data left by other tests. Some tests call a Pobierz
 * method and drop the result before the step under test, so keep those calls in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;
using PrestaAPI.Entities;
using PrestaAPI.Factories;
using PrestaAPI.Lib;
using Xunit;
using language = PrestaAPI.Entities.AuxEntities.language;

namespace PrestaAPI.Tests
{
    public class ProduktyTests
    {
        /// <summary>
        /// Returns the value in the configured language Ustawienia.IdJezyka. Single throws if that
        /// language is missing or repeated, so every use also checks that exactly one entry exists.
        /// </summary>
        private static string Nazwa(List<language> nazwy)
        {
            return nazwy.Single(n => n.id == Ustawienia.IdJezyka).Value;
        }

        [Fact]
        public void PobieraSlownikiSklepu()
        {
            string nazwa = Sklep.Unikalny("Slownik");
            new ManufacturerFactory(Sklep.Url, Sklep.Klucz).Add(new manufacturer { name = nazwa, active = 1 });
            new SupplierFactory(Sklep.Url, Sklep.Klucz).Add(new supplier { name = nazwa, active = 1 });
            ProduktyHelper h = Sklep.Produkty();
            h.DodajCechy(new List<ProductFeatureForDescription> { new ProductFeatureForDescription(nazwa, "wartość cechy") });
            h.DodajAtrybuty(new List<ProductFeatureForOrder> { new ProductFeatureForOrder(nazwa, "wartość atrybutu") });

            Assert.Contains(h.PobierzProducentow(), m => m.name == nazwa && m.id.HasValue);
            Assert.Contains(h.PobierzDostawcow(), m => m.name == nazwa);
            List<tax_rule_group> vat = h.PobierzStawkiVAT();
            // Tax group names carry the rate in parentheses, and Split('(', ')')[1] takes the text
            // between them: "Standard (23%)" gives "23%". The groups must come in the order 23, 8,
            // 5, 0 percent.
            Assert.Equal(new[] { "23%", "8%", "5%", "0%" }, vat.Select(v => v.name.Split('(', ')')[1]));
            Assert.All(vat, v => Assert.True(v.active == 1 && v.deleted == 0));
            List<category> kategorie = h.PobierzKategorie();
            // Category 1 is the root with parent 0, and category 2 is its child "Strona główna",
            // the default category used by NowyProdukt and later tests.
            Assert.Contains(kategorie, k => k.id == 1 && k.id_parent == 0);
            Assert.Contains(kategorie, k => k.id == 2 && k.id_parent == 1 && Nazwa(k.name) == "Strona główna");
            product_feature cecha = h.PobierzCechyProduktow().Single(c => Nazwa(c.name) == nazwa);
            Assert.Contains(h.PobierzWartosciCechProduktow(), w => w.id_feature == cecha.id && Nazwa(w.value) == "wartość cechy");
            product_option atrybut = h.PobierzAtrybutyProduktow().Single(c => Nazwa(c.name) == nazwa);
            // Attribute groups created by DodajAtrybuty get group type "select" and a public name
            // equal to their name.
            Assert.Equal("select", atrybut.group_type);
            Assert.Equal(nazwa, Nazwa(atrybut.public_name));
            Assert.Contains(h.PobierzWartosciAtrybutowProduktow(), w => w.id_attribute_group == atrybut.id && Nazwa(w.name) == "wartość atrybutu");
        }

        [Fact]
        public void DodajeBrakujacychProducentowIDostawcowPoNazwie()
        {
            string producent = Sklep.Unikalny("Producent");
            string dostawca = Sklep.Unikalny("Dostawca");
            ProduktyHelper h = Sklep.Produkty();

            // The upper-case copy and the repeated call add nothing, so manufacturers are matched
            // by name ignoring case and only missing ones are created.
            h.DodajProducentow(new List<string> { producent, producent.ToUpper() });
            // The empty supplier name is skipped rather than stored.
            h.DodajDostawcow(new List<string> { dostawca, "" });
            h.DodajProducentow(new List<string> { producent });

            Assert.Single(h.PobierzProducentow(), m => m.name.ToLower() == producent.ToLower());
            Assert.Single(h.PobierzDostawcow(), m => m.name == dostawca);
            Assert.DoesNotContain(h.PobierzDostawcow(), m => m.name == "");
            // Each addition is reported through the helper's worker as a success entry, which
            // Sklep.Worker collects into the shared Log.
            Assert.Contains(Sklep.Log, w => w.Wiadomosc == "Dodano producenta " + producent && w.RodzajInfo == ERodzajInfo.Sukces);
        }

        [Fact]
        public void DodajeBrakujaceCechyIAtrybuty()
        {
            string cecha = Sklep.Unikalny("Cecha");
            string atrybut = Sklep.Unikalny("Atrybut");
            ProduktyHelper h = Sklep.Produkty();
            // Both entries name the same feature in different case, so one feature with the two
            // values A and B is expected.
            List<ProductFeatureForDescription> cechy = new List<ProductFeatureForDescription> { new ProductFeatureForDescription(cecha, "A"), new ProductFeatureForDescription(cecha.ToUpper(), "B") };

            h.DodajCechy(cechy);
            h.DodajAtrybuty(new List<ProductFeatureForOrder> { new ProductFeatureForOrder(atrybut, "S"), new ProductFeatureForOrder(atrybut, "M") });

            // DodajCechy leaves the list it was given empty after processing it.
            Assert.Empty(cechy);
            product_feature nowaCecha = h.PobierzCechyProduktow().Single(c => Nazwa(c.name) == cecha);
            Assert.Equal(new[] { "A", "B" }, h.PobierzWartosciCechProduktow().Where(w => w.id_feature == nowaCecha.id).Select(w => Nazwa(w.value)));
            product_option grupa = h.PobierzAtrybutyProduktow().Single(c => Nazwa(c.name) == atrybut);
            Assert.Equal(new[] { "S", "M" }, h.PobierzWartosciAtrybutowProduktow().Where(w => w.id_attribute_group == grupa.id).Select(w => Nazwa(w.name)));
        }

        [Fact]
        public void ListujeProduktyWszystkieIKategorii()
        {
            CategoryFactory kategorie = new CategoryFactory(Sklep.Url, Sklep.Klucz);
            // Two new categories are created under category 2: one to hold two products and one
            // left empty.
            long kat = kategorie.Add(new category { id_parent = 2, name = { new language { id = 1, Value = "Kubki" } } }).id.Value;
            long pusta = kategorie.Add(new category { id_parent = 2, name = { new language { id = 1, Value = "Pusta" } } }).id.Value;
            ProduktyHelper h = Sklep.Produkty();
            h.PobierzKategorie();
            List<string> wKategorii = new List<string> { Sklep.Unikalny("Lista"), Sklep.Unikalny("Lista") };
            string poza = Sklep.Unikalny("Lista");
            foreach (string r in wKategorii)
                h.Dodaj(new LinkerProduct(new LinkerProductBase { Reference = r, Name = "Nazwa " + r, ShopCategoriesID = { (int)kat }, ShopCategoryDefaultID = (int)kat }));
            h.Dodaj(new LinkerProduct(new LinkerProductBase { Reference = poza, Name = "Nazwa " + poza }));

            // (kat, 0) lists one category's products, in the order they were added, with Name and
            // ShopID filled. (-1, -1) also returns products outside it. That count is only bounded
            // from below because other tests share the shop.
            List<LinkerProductBase> zKategorii = h.PobierzProdukty_DanePodstawowe((int)kat, 0);
            List<LinkerProductBase> wszystkie = h.PobierzProdukty_DanePodstawowe(-1, -1);

            Assert.Equal(wKategorii, zKategorii.Select(p => p.Reference));
            Assert.Equal("Nazwa " + wKategorii[0], zKategorii[0].Name);
            Assert.True(zKategorii[0].ShopID > 0);
            Assert.Contains(wszystkie, p => p.Reference == poza);
            Assert.True(wszystkie.Count >= 3);
            // An empty category yields an empty list, not null or an error.
            Assert.Empty(h.PobierzProdukty_DanePodstawowe((int)pusta, 0));
        }

        [Fact]
        public void ZnajdujeProduktPoIdReferencjiNazwieIEan()
        {
            ProduktyHelper h = Sklep.Produkty();
            LinkerProduct linkTw = Sklep.NowyProdukt(Sklep.Unikalny("Szukany"));
            long id = Sklep.WyslijProdukt(h, linkTw).id.Value;
            LinkerProductBase d = linkTw.ProductData;

            // The int overload looks a product up by shop id, and PodajNazwePL reads back the name
            // that was sent.
            Assert.Equal(d.Name, h.PodajNazwePL(h.CzyIstnieje((int)id)));
            // With no mode the reference is used. Mode 1 matches the name ignoring case, mode 2
            // the first barcode, and mode 0 also finds the product when Reference holds its shop
            // id as text.
            Assert.Equal(id, h.CzyIstnieje(d).id);
            Assert.Equal(id, h.CzyIstnieje(new LinkerProductBase { Name = d.Name.ToUpper() }, 1).id);
            Assert.Equal(id, h.CzyIstnieje(new LinkerProductBase { BarCodes = { d.BarCodes[0] } }, 2).id);
            Assert.Equal(id, h.CzyIstnieje(new LinkerProductBase { Reference = id.ToString() }, 0).id);
            // The string overloads take an ERozpoznawajWg, and the reference match ignores case.
            Assert.Equal(id, h.CzyIstnieje(d.Reference.ToLower(), ERozpoznawajWg.KodProduktu).id);
            Assert.Equal(id, h.CzyIstnieje(d.BarCodes[0], ERozpoznawajWg.KodEAN).id);
            Assert.Equal(id, h.CzyIstnieje(d.Name, ERozpoznawajWg.Nazwa).id);
            // A miss returns null instead of throwing, for an unknown reference as well as an
            // unknown id.
            Assert.Null(h.CzyIstnieje("brak-" + d.Reference, ERozpoznawajWg.KodProduktu));
            Assert.Null(h.CzyIstnieje(999999));
        }

        [Fact]
        public void SzukaniePoEanBezKoduZwracaBlad()
        {
            ProduktyHelper h = Sklep.Produkty();

            // Mode 2 with no barcode throws a plain Exception naming the search kind and the
            // product's reference.
            Exception ex = Assert.Throws<Exception>(() => h.CzyIstnieje(new LinkerProductBase { Reference = "BEZ-EAN" }, 2));

            Assert.Contains("po kodzie EAN", ex.Message);
            Assert.Contains("BEZ-EAN", ex.Message);
        }

        [Fact]
        public void KilkaProduktowOTejSamejReferencjiToBlad()
        {
            ProduktyHelper h = Sklep.Produkty();
            string reference = Sklep.Unikalny("DUP");
            // Both products get the same reference. Both lookup overloads then throw instead of
            // picking one, and the string overload reports the count.
            h.Dodaj(new LinkerProduct(new LinkerProductBase { Reference = reference, Name = "A" }));
            h.Dodaj(new LinkerProduct(new LinkerProductBase { Reference = reference, Name = "B" }));

            Assert.Contains("kilka produktów", Assert.Throws<Exception>(() => h.CzyIstnieje(new LinkerProductBase { Reference = reference })).Message);
            Assert.Contains("Istnieje 2 produktów", Assert.Throws<Exception>(() => h.CzyIstnieje(reference)).Message);
        }

        [Fact]
        public void PobieraProduktZKombinacjamiIZdjeciami()
        {
            ProduktyHelper h = Sklep.Produkty();
            LinkerProduct wyslany = Sklep.NowyProdukt(Sklep.Unikalny("Pobrany"));
            product p = Sklep.WyslijProdukt(h, wyslany);
            h.PobierzProducentow();
            h.PobierzDostawcow();
            h.PobierzStawkiVAT();

            // PobierzProdukt maps the stored product back into a LinkerProduct, found here by
            // reference.
            LinkerProduct linkTw = h.PobierzProdukt(h.CzyIstnieje(wyslany.ProductData.Reference));

            LinkerProductBase d = linkTw.ProductData;
            Assert.Equal((int)p.id.Value, d.ShopID);
            Assert.Equal(wyslany.ProductData.Name, d.Name);
            Assert.Equal(wyslany.ProductData.Reference, d.Reference);
            Assert.Equal(wyslany.ProductData.BarCodes, d.BarCodes);
            // The base price comes back as 49.99, not the 39.99 special price sent with it.
            Assert.Equal(49.99m, d.PriceSell);
            Assert.Equal(20m, d.PriceBuy);
            // NowyProdukt sends TaxRate 8, and it comes back as the fraction 0.08.
            Assert.Equal(0.08m, d.TaxRate);
            Assert.Equal(("Acme", "Hurtownia"), (d.ManufacturerName, d.SupplierName));
            Assert.Equal(("<p>Opis kubka</p>", "Kubek ceramiczny"), (d.DescriptionHTML, d.DescriptionShort));
            Assert.Equal(0.35m, d.Weight);
            Assert.Equal(2, d.ShopCategoryDefaultID);
            Assert.True(d.ShopDateAdded > DateTime.Today.AddDays(-1));
            Assert.Equal("Materiał=Ceramika", string.Join(",", d.FeaturesForDescription.Select(f => f.Feature + "=" + f.Value)));
            Assert.Equal(Sklep.Obraz(1), d.DefaultImage);
            Assert.Equal(new[] { Sklep.Obraz(2) }, d.Images);
            // The product page link ends in /id-linkrewrite.html and is built on the shop address,
            // not the API path.
            Assert.EndsWith("/" + p.id + "-" + Functions.GetLinkRewrite(d.Name) + ".html", d.ShopWWW);
            Assert.DoesNotContain("/api", d.ShopWWW);
            Assert.Equal(2, linkTw.Combinations.Count);
            for (int i = 0; i < 2; i++)
            {
                LinkerProductBase sent = wyslany.Combinations[i].ProductData;
                LinkerProductBase c = linkTw.Combinations[i].ProductData;
                Assert.Equal(sent.Reference, c.Reference);
                Assert.Equal(sent.PriceSell, c.PriceSell);
                Assert.Equal((int)p.id.Value, linkTw.Combinations[i].Shop_BaseProductID);
                Assert.Equal(sent.FeaturesForOrder.Select(f => f.Feature + "=" + f.Value), c.FeaturesForOrder.Select(f => f.Feature + "=" + f.Value));
                // Combination i was sent Obraz(i + 1) as its only image. Combinations share the
                // product's FeaturesForDescription list instance.
                Assert.Equal(new[] { Sklep.Obraz(i + 1) }, c.Images);
                Assert.Same(d.FeaturesForDescription, c.FeaturesForDescription);
            }
        }

        [Fact]
        public void WysylaProduktDodajPotemAktualizuj()
        {
            ProduktyHelper h = Sklep.Produkty();
            LinkerProduct linkTw = Sklep.NowyProdukt(Sklep.Unikalny("Wysylany"));
            h.DodajProducentow(new List<string> { "Acme" });
            h.DodajDostawcow(new List<string> { "Hurtownia" });
            h.DodajCechy(linkTw.GetFeaturesForDescription());
            SpecificPriceFactory ceny = new SpecificPriceFactory(Sklep.Url, Sklep.Klucz);

            product p = h.Dodaj(linkTw);

            // The static CzyWszystkieOperacjeOk flag must still be true after the whole add.
            Assert.True(ProduktyHelper.CzyWszystkieOperacjeOk);
            // Dodaj writes the new shop id back into the LinkerProduct.
            Assert.Equal((int)p.id.Value, linkTw.ProductData.ShopID);
            product zapisany = h.CzyIstnieje((int)p.id.Value);
            Assert.Equal(49.99m, zapisany.price);
            // Tax rate 8 is stored as rules group 2, and after the update 0.23 is stored as group
            // 1.
            Assert.Equal(2, zapisany.id_tax_rules_group);
            Assert.Equal(h.PobierzProducentow().Single(m => m.name == "Acme").id, zapisany.id_manufacturer);
            Assert.Equal(h.PobierzDostawcow().Single(m => m.name == "Hurtownia").id, zapisany.id_supplier);
            // Only category 2 was sent, yet the stored list is 2 followed by the root 1.
            Assert.Equal(new long[] { 2, 1 }, zapisany.associations.categories.Select(c => c.id));
            Assert.Single(zapisany.associations.product_features);
            Assert.Equal(Functions.GetLinkRewrite(linkTw.ProductData.Name), Nazwa(zapisany.link_rewrite));
            Assert.Equal(2, zapisany.associations.images.Count);
            Assert.Equal(new ImageFactory(Sklep.Url, Sklep.Klucz).GetProductImage(p.id.Value, zapisany.id_default_image.Value), Sklep.Obraz(1));
            Assert.Single(ceny.GetIdsByFilter(new Dictionary<string, string> { { "id_product", p.id.ToString() } }));
            // The special price is stored once, with its start at today's midnight in yyyy-MM-dd
            // HH:mm:ss form.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd") + " 00:00:00", ceny.GetByFilter(new Dictionary<string, string> { { "id_product", p.id.ToString() } }).Single().from);

            linkTw.ProductData.Name = "Kubek zmieniony";
            linkTw.ProductData.PriceSell = 55.5m;
            linkTw.ProductData.TaxRate = 0.23m;
            Assert.True(h.Aktualizuj(zapisany, linkTw));

            product poAktualizacji = h.CzyIstnieje((int)p.id.Value);
            // link_rewrite is regenerated from the new name: "Kubek zmieniony" becomes
            // "kubek-zmieniony".
            Assert.Equal(("Kubek zmieniony", "kubek-zmieniony", 55.5m), (Nazwa(poAktualizacji.name), Nazwa(poAktualizacji.link_rewrite), poAktualizacji.price));
            Assert.Equal(1, poAktualizacji.id_tax_rules_group);
            // The update keeps two images and one special price, so it neither re-uploads images
            // nor duplicates prices.
            Assert.Equal(2, poAktualizacji.associations.images.Count);
            Assert.Single(ceny.GetIdsByFilter(new Dictionary<string, string> { { "id_product", p.id.ToString() } }));

            // WczytajCenyPodstawowe only fills prices on the product object, and Zapisz sends it
            // and returns its id. The 12.345 sell price comes back as 12.34.
            h.WczytajCenyPodstawowe(poAktualizacji, new LinkerProductBase { PriceSell = 12.345m, PriceBuy = 5m });
            Assert.Equal((int)p.id.Value, h.Zapisz(poAktualizacji));
            // WyczyscZdjecia removes every image of the product.
            h.WyczyscZdjecia(poAktualizacji);

            product koncowy = h.CzyIstnieje((int)p.id.Value);
            Assert.Equal((12.34m, 5m), (koncowy.price, koncowy.wholesale_price));
            Assert.Empty(koncowy.associations.images);
        }

        [Fact]
        public void NowaWartoscCechyDodanaRaz()
        {
            ProduktyHelper h = Sklep.Produkty();
            string cecha = Sklep.Unikalny("Cecha");

            // Two products carry the same new feature value. Only one value record may exist
            // afterwards, so the second product reuses it.
            for (int i = 0; i < 2; i++)
                h.Dodaj(new LinkerProduct(new LinkerProductBase { Reference = Sklep.Unikalny("KubekCechy"), Name = "Kubek", FeaturesForDescription = { new ProductFeatureForDescription(cecha, "Biały") } }));

            product_feature nowa = h.PobierzCechyProduktow().Single(c => Nazwa(c.name) == cecha);
            Assert.Single(h.PobierzWartosciCechProduktow(), w => w.id_feature == nowa.id);
        }

        [Fact]
        public void KombinacjeDodajZnajdzAktualizujWyczysc()
        {
            ProduktyHelper h = Sklep.Produkty();
            LinkerProduct linkTw = Sklep.NowyProdukt(Sklep.Unikalny("Kombinacje"));
            product p = Sklep.WyslijProdukt(h, linkTw);
            CombinationFactory kombinacje = new CombinationFactory(Sklep.Url, Sklep.Klucz);
            LinkerProductBase czerwony = linkTw.Combinations[0].ProductData;

            Assert.Equal(2, p.associations.combinations.Count);
            // The first combination is found by its reference and is the default one. Its price is
            // stored as the difference from the base price: 59.99 − 49.99 = 10, and for the second
            // 44.99 − 49.99 = −5.
            combination c = h.Kombinacja_Istnieje(czerwony);
            Assert.Equal(p.associations.combinations[0].id, c.id);
            Assert.Equal(((int?)1, 10m), (c.default_on, c.price));
            Assert.Equal(p.id, kombinacje.Get(p.associations.combinations[1].id).id_product);
            Assert.Equal(-5m, kombinacje.Get(p.associations.combinations[1].id).price);
            Assert.NotNull(p.id_default_combination);
            // This combination's image equals the product's default image, and it links to that
            // image's id.
            Assert.Equal(p.id_default_image, c.associations.images.Single().id);
            List<product_option_value> wartosci = new ProductOptionValueFactory(Sklep.Url, Sklep.Klucz).GetAll();
            // Option values follow the sent order: Kolor first, then Rozmiar.
            Assert.Equal(new[] { "Czerwony", "42" }, c.associations.product_option_values.Select(v => Nazwa(wartosci.Single(w => w.id == v.id).name)));
            // The product reference, "_" and the combination id together also find the
            // combination.
            Assert.Equal(c.id, h.Kombinacja_Istnieje(new LinkerProductBase { Reference = linkTw.ProductData.Reference + "_" + c.id }).id);

            czerwony.PriceSell = 70m;
            czerwony.BarCodes.Add("5901234123457");
            h.Kombinacja_Aktualizuj(c, czerwony, p);
            combination zmieniona = kombinacje.Get(c.id.Value);
            // After the update the price is again a difference, 70 − 49.99 = 20.01, and the added
            // barcode is stored as ean13.
            Assert.Equal((20.01m, "5901234123457"), (zmieniona.price, zmieniona.ean13));

            h.Kombinacje_Wyczysc(p);
            product bez = h.CzyIstnieje((int)p.id.Value);
            // After clearing, no combinations remain, one stock_available record stays for the
            // product itself, and the old reference no longer resolves.
            Assert.Empty(bez.associations.combinations);
            Assert.Single(bez.associations.stock_availables);
            Assert.Null(h.Kombinacja_Istnieje(czerwony));
        }

        [Fact]
        public void NowyAtrybutKombinacjiDodanyRaz()
        {
            ProduktyHelper h = Sklep.Produkty();
            string atrybut = Sklep.Unikalny("Atrybut");
            LinkerProduct linkTw = new LinkerProduct(new LinkerProductBase { Reference = Sklep.Unikalny("KubekAtrybutu"), Name = "Kubek" });
            product p = h.Dodaj(linkTw);

            // Both combinations use the same new attribute value S, so only one value may be
            // created in the new group.
            for (int i = 0; i < 2; i++)
                h.Kombinacje_Dodaj(p, new LinkerProductBase { Reference = Sklep.Unikalny("KubekAtrybutu"), Name = "Kubek", FeaturesForOrder = { new ProductFeatureForOrder(atrybut, "S") } }, linkTw.ExistingImages, i == 0);

            product_option grupa = h.PobierzAtrybutyProduktow().Single(a => Nazwa(a.name) == atrybut);
            Assert.Single(h.PobierzWartosciAtrybutowProduktow(), w => w.id_attribute_group == grupa.id);
        }
    }
}
