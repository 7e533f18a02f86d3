/*
 * Checks the item helper on the session the base class builds. That session has its price levels
 * set, reservations off, a worker collecting messages in Wiadomosci and a progress counter in
 * Postep. Most tests add items with Dodaj and read them back with Konwertuj or the lookup and list
 * methods, and NiesieWyslane compares a read item with everything PelnyProdukt sent. Models are
 * either made by DodajAktualizujModel from a shop-style LinkerProduct or proposed from items
 * sharing a Rozmiar feature. Other tests cover symbol clashes, services, stock with and without
 * reservations, modification dates, dictionaries, filtering, names drawn from product lists, and
 * errors that return empty values instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ERPnexo.eLinkerSupport;
using InsERT.Moria.Asortymenty;
using LinkerObjects;
using Xunit;

namespace ERPnexo.Tests
{
    public class TowaryTests : Srodowisko
    {
        /// <summary>
        /// Fills every field the read-back compares. The default image bytes are sent again inside
        /// Images, but only the other picture is read back there, so the duplicate is not kept.
        /// </summary>
        private static LinkerProductBase PelnyProdukt()
        {
            LinkerProductBase produkt = Produkt("KUB-1", "Kubek biały");
            produkt.TaxRate = 8;
            produkt.Unity = "szt.";
            produkt.PriceSell = 19.99m;
            produkt.PriceSell2 = 15.5m;
            produkt.PriceBuy = 9.1m;
            produkt.ManufacturerName = "Ceramika SA";
            produkt.ManufacturerReference = "CR-1";
            produkt.SupplierName = "Hurtownia X";
            produkt.SupplierReference = "HX-9";
            produkt.DescriptionShort = "Kubek 300 ml";
            produkt.DescriptionHTML = "<p>Porcelana</p>";
            produkt.Weight = 0.35m;
            produkt.Height = 10;
            produkt.Width = 8;
            produkt.Depth = 9;
            produkt.Notes = "kruche";
            produkt.PW1 = "Porcelana";
            produkt.BarCodes.Add("5901234123457");
            produkt.FeaturesForDescription.Add(new ProductFeatureForDescription("Kolor", "Biały"));
            produkt.DefaultImage = new byte[] { 1, 2, 3 };
            produkt.Images.Add(new byte[] { 4, 5 });
            produkt.Images.Add(new byte[] { 1, 2, 3 });
            return produkt;
        }

        private static void NiesieWyslane(LinkerProductBase odczytany)
        {
            Assert.Equal("KUB-1", odczytany.Reference);
            Assert.Equal("Kubek biały", odczytany.Name);
            Assert.Equal(8m, odczytany.TaxRate);
            Assert.Equal("szt.", odczytany.Unity);
            // PriceSell3 is not sent and reads back as 0.
            Assert.Equal(new[] { 19.99m, 15.5m, 0m, 9.1m }, new[] { odczytany.PriceSell, odczytany.PriceSell2, odczytany.PriceSell3, odczytany.PriceBuy });
            Assert.Equal(new[] { "5901234123457" }, odczytany.BarCodes);
            Assert.Equal(("Ceramika SA", "CR-1"), (odczytany.ManufacturerName, odczytany.ManufacturerReference));
            Assert.Equal(("Hurtownia X", "HX-9"), (odczytany.SupplierName, odczytany.SupplierReference));
            Assert.Equal(("Kubek 300 ml", "<p>Porcelana</p>", "kruche", "Porcelana"), (odczytany.DescriptionShort, odczytany.DescriptionHTML, odczytany.Notes, odczytany.PW1));
            Assert.Equal(new[] { 0.35m, 10m, 8m, 9m }, new[] { odczytany.Weight, odczytany.Height, odczytany.Width, odczytany.Depth });
            Assert.Equal(new[] { "Kolor=Biały" }, odczytany.FeaturesForDescription.Select(f => f.Feature + "=" + f.Value));
            Assert.Equal(new byte[] { 1, 2, 3 }, odczytany.DefaultImage);
            Assert.Equal(new[] { new byte[] { 4, 5 } }, odczytany.Images);
        }

        [Fact]
        public void ProduktyDoSklepu_PojedynczyIModelZKombinacjami()
        {
            int id = Towary.Dodaj(PelnyProdukt());
            // DodajModel returns the model ID, and its items idM and idL carry one picture each.
            int idModelu = DodajModel(out int idM, out int idL);

            List<LinkerProduct> produkty = Towary.PobierzLinkerProducts();

            // The model comes out first and the plain item second. The model is one entry with its
            // two items as combinations, so three items give two products.
            Assert.Equal(new[] { "KOSZ", "KUB-1" }, produkty.Select(p => p.ProductData.Reference));
            LinkerProduct model = produkty[0];
            // Each combination points to the model ID as its base product.
            Assert.Equal(idModelu, model.Combinations[0].ERP_BaseProductID);
            Assert.Equal(new[] { idM, idL }, model.ErpIdsOfCombinations);
            Assert.Equal(new[] { "Rozmiar=M", "Rozmiar=L" }, model.Combinations.Select(c => c.ProductData.FeaturesForOrder.Single()).Select(f => f.Feature + "=" + f.Value));
            // Pictures are loaded only by Pobierz_Zdjecia. The plain item has no default image
            // before that call, and the model then gets both variants' pictures in variant order.
            Towary.Pobierz_Zdjecia(model);
            Assert.Equal(new[] { new byte[] { 9 }, new byte[] { 8 } }, model.ProductData.Images);
            LinkerProduct pojedynczy = produkty[1];
            Assert.Null(pojedynczy.ProductData.DefaultImage);
            Towary.Pobierz_Zdjecia(pojedynczy);
            NiesieWyslane(pojedynczy.ProductData);

            // The shop ID list holds items, not the model: three IDs, compared without regard to
            // order.
            Assert.Equal(new[] { id, idM, idL }.OrderBy(i => i), Towary.PobierzIdWszyskichDoSklepu().OrderBy(i => i));
            Assert.True(Towary.CzyDoSklepu(id));
            // The old listing gives three entries for the same data.
            Assert.Equal(3, Towary.PobierzLinkerProducts_Stare().Count);
        }

        [Fact]
        public void ProduktyStare_PierwszyZCechamiToKombinacja_ZdjeciaBezModelu()
        {
            LinkerProductBase m = Produkt("KOSZ-M", "Koszulka");
            m.Images.Add(new byte[] { 7 });
            int idM = Towary.Dodaj(m);
            LinkerProductBase l = Produkt("KOSZ-L", "Koszulka");
            l.Images.Add(new byte[] { 6 });
            int idL = Towary.Dodaj(l);
            // In the old listing, items with the same feature name form one product with both
            // items as combinations.
            Towary.DodajCecheDoTowaru(idM, "Rozmiar:M");
            Towary.DodajCecheDoTowaru(idL, "Rozmiar:L");

            LinkerProduct produkt = Towary.PobierzLinkerProducts_Stare().Single();
            Assert.Equal(new[] { idM, idL }, produkt.ErpIdsOfCombinations);
            Towary.Pobierz_Zdjecia(produkt);
            // Loading pictures for such a product logs nothing and collects both items' pictures
            // in order.
            Assert.Empty(Wiadomosci);
            Assert.Equal(new[] { new byte[] { 7 }, new byte[] { 6 } }, produkt.ProductData.Images);
        }

        [Fact]
        public void Dodaj_ZapisujeWszystkoCoWyslano()
        {
            int id = Towary.Dodaj(PelnyProdukt());

            // On failure, the helper's error and warning text is shown as the assertion message.
            Assert.True(id > 0, Towary.erroryOperacji + Towary.warningiOperacji);
            Assert.Equal("", Towary.warningiOperacji);
            NiesieWyslane(Towary.Konwertuj(id));
            // Adding the item also creates its supplier as a customer that can be found by name.
            Assert.True(NexoHelper.Klienci.CzyIstnieje("Hurtownia X", ERozpoznaj_KlientowWg.Nazwa) > 0);
            // With the full description removed directly in the session, Konwertuj gives an empty
            // string, not null.
            Uchwyt.PodajObiektTypu<IAsortymenty>().Dane.Wszystkie().Single(a => a.Id == id).PelnaCharakterystyka = null;
            Assert.Equal("", Towary.Konwertuj(id).DescriptionHTML);
        }

        [Fact]
        public void SymbolZajetyDostajeNumer_NowaStawkaIJednostkaPowstaja()
        {
            int pierwszy = Towary.Dodaj(Produkt("KUB-1", "Kubek"));
            LinkerProductBase drugi = Produkt("KUB-1", "Kubek drugi");
            // 0.12 is read back as 12, so a fractional rate is taken as a percentage. The unit
            // "op." is saved with the item.
            drugi.TaxRate = 0.12m;
            drugi.Unity = "op.";

            LinkerProductBase odczytany = Towary.Konwertuj(Towary.Dodaj(drugi));

            // The first item keeps its symbol, and the second gets "(1)" appended.
            Assert.Equal("KUB-1", Towary.Konwertuj(pierwszy).Reference);
            Assert.Equal(("KUB-1(1)", 12m, "op."), (odczytany.Reference, odczytany.TaxRate, odczytany.Unity));
        }

        [Fact]
        public void Aktualizuj_ZmieniaDaneCenyIDate()
        {
            int id = Towary.Dodaj(PelnyProdukt());
            LinkerProductBase zmiana = PelnyProdukt();
            zmiana.Name = "Kubek czarny";
            zmiana.PriceSell = 21m;
            zmiana.FeaturesForDescription[0].Value = "Czarny";
            // An empty bar code in the update does not remove the existing one, which still finds
            // the item at the end.
            zmiana.BarCodes[0] = "";
            zmiana.ShopDateUpdated = new DateTime(2026, 5, 4, 10, 30, 0);

            Assert.True(Towary.Aktualizuj(id, zmiana), Towary.erroryOperacji);

            LinkerProductBase odczytany = Towary.Konwertuj(id);
            Assert.Equal(("Kubek czarny", 21m), (odczytany.Name, odczytany.PriceSell));
            Assert.Contains(odczytany.FeaturesForDescription, f => f.Value == "Czarny");
            // The shop update date that was sent is stored as the item's modification date.
            Assert.Equal(zmiana.ShopDateUpdated, Towary.NajstarszaDataModyfikacji(id));
            // The pictures read back unchanged after the update.
            Assert.Equal(new[] { new byte[] { 4, 5 } }, odczytany.Images);
            Assert.Equal(id, Towary.CzyIstnieje("5901234123457", ERozpozaj_TowaryWg.KodKreskowy));
        }

        [Fact]
        public void DodajUsluge_ZSymbolemPodanymZajetymIPustym()
        {
            // Only the first call passes a price, 15; the second omits it.
            int id = Towary.DodajUsluge("TRANSPORT", "Dostawa kurierem", 15m);
            // The same symbol gets "(1)" appended, as with items.
            int drugi = Towary.DodajUsluge("TRANSPORT", "Dostawa paczkomat");
            // An empty symbol still yields a new, distinct service.
            int auto = Towary.DodajUsluge("", "Dostawa poczta");

            // Symbol lookup ignores case.
            Assert.Equal(id, Towary.CzyIstnieje("transport"));
            Assert.Equal(drugi, Towary.CzyIstnieje("TRANSPORT(1)"));
            Assert.True(auto > 0 && auto != id && auto != drugi);
            Assert.Equal("Dostawa poczta", Towary.PobierzNazwe(auto));
            // A service returns -1 here, whereas an item with no entry in a warehouse gives 0.
            Assert.Equal(-1, Towary.PobierzStan(id, "MAG", out string nazwa));
            // The last logged message is a success.
            Assert.Equal(ERodzajInfo.Sukces, Wiadomosci.Last().RodzajInfo);
        }

        [Fact]
        public void Wyszukiwanie_PoSymbolu_Nazwie_Kodzie_IModelu()
        {
            int id = Towary.Dodaj(PelnyProdukt());
            int idModelu = DodajModel(out int idM, out int idL);
            // The lower-case symbol and upper-case name show that lookups ignore case.
            LinkerProductBase szukany = Produkt("kub-1", "KUBEK BIAŁY");
            szukany.BarCodes.Add("5901234123457");

            // An order row is matched by its symbol, even though its name "Kubek" differs from the
            // saved one.
            Assert.Equal(id, Towary.CzyIstnieje(new LinkerProductOnOrder(1, 0, "kub-1", "Kubek", "")));
            Assert.Equal(new[] { id, id, id }, new[] { Towary.CzyIstnieje("KUB-1"), Towary.CzyIstnieje("Kubek biały", ERozpozaj_TowaryWg.Nazwa), Towary.CzyIstnieje("5901234123457", ERozpozaj_TowaryWg.KodKreskowy) });
            Assert.Equal(new[] { id, id, id }, new[] { Towary.CzyIstniejeAsor(szukany), Towary.CzyIstniejeAsor(szukany, ERozpozaj_TowaryWg.Nazwa), Towary.CzyIstniejeAsor(szukany, ERozpozaj_TowaryWg.KodKreskowy) });
            // The model is found by the symbol of its base item.
            Assert.Equal(idModelu, Towary.CzyIstniejeModel(Produkt("KOSZ", "")));
            Assert.Equal(-1, Towary.CzyIstnieje("BRAK"));
            // A plain item's symbol does not resolve to a model.
            Assert.Equal(-1, Towary.CzyIstniejeModel(Produkt("KUB-1", "")));
            // Looking up by bar code with a product that has none throws instead of returning -1.
            Assert.Throws<Exception>(() => Towary.CzyIstniejeAsor(Produkt("KUB-1", ""), ERozpozaj_TowaryWg.KodKreskowy));
        }

        [Fact]
        public void Stan_WJednymMagazynieISumaryczny()
        {
            int id = Towary.Dodaj(Produkt("KUB-1", "Kubek"));
            // UstawStan sets the quantity per warehouse symbol in the session.
            Uchwyt.UstawStan(id, "MAG", 10);
            Uchwyt.UstawStan(id, "SKLEP", 4);

            Assert.Equal(10, Towary.PobierzStan(id, "MAG", out string nazwa));
            Assert.Equal("Kubek", nazwa);
            // A warehouse with no entry gives 0.
            Assert.Equal(0, Towary.PobierzStan(id, "INNY", out nazwa));
            // 10 + 4 + 0 = 14 over the listed warehouses. The summed call names the item with its
            // symbol in brackets; the single call gives the name only.
            Assert.Equal(14, Towary.PobierzStanSumaryczny(id, new List<string> { "MAG", "SKLEP", "INNY" }, out nazwa));
            Assert.Equal("Kubek (KUB-1)", nazwa);
        }

        [Fact]
        public void Rezerwacje_OdejmowaneINieSchodzaPonizejZera()
        {
            int id = Towary.Dodaj(Produkt("KUB-1", "Kubek"));
            // The further values are the amounts taken off when reservations count.
            Uchwyt.UstawStan(id, "MAG", 10, 3, 2);
            Uchwyt.UstawStan(id, "SKLEP", 4, 7);
            // This is a static setting: the base constructor resets it to false for each test, and
            // parallel runs are disabled for the assembly.
            NexoUstawienia.Stany_UwzgledniajRezerwacje = true;

            // 10 − 3 − 2 = 5.
            Assert.Equal(5, Towary.PobierzStan(id, "MAG", out string nazwa));
            // 4 − 7 = −3 is raised to 0.
            Assert.Equal(0, Towary.PobierzStan(id, "SKLEP", out nazwa));
            // Each warehouse is clamped before summing, so the result is 5 + 0 = 5, not 14 − 12 =
            // 2.
            Assert.Equal(5, Towary.PobierzStanSumaryczny(id, new List<string> { "MAG", "SKLEP" }, out nazwa));
        }

        [Fact]
        public void DatyModyfikacji_ZTowaruModeluISql()
        {
            int id = Towary.Dodaj(Produkt("KUB-1", "Kubek"));
            int drugi = Towary.Dodaj(Produkt("KUB-2", "Kubek 2"));
            DodajModel(out int idM, out int idL);
            DateTime data = new DateTime(2026, 1, 2, 3, 4, 5);
            // Three days later, so data is the older of the two.
            DateTime pozniej = data.AddDays(3);

            Assert.True(Towary.AktualizujDateModyfikacji(id, data));
            Assert.True(Towary.AktualizujDateModyfikacji(drugi, pozniej));
            // Sets only the L variant of the model; the model lookup later returns this date.
            Assert.True(Towary.AktualizujDateModyfikacji(idL, data));

            Assert.Equal(data, Towary.NajstarszaDataModyfikacji(id));
            // For a list, the oldest date wins: data, not pozniej.
            Assert.Equal(data, Towary.NajstarszaDataModyfikacji(new List<int> { id, drugi }));
            // A list holding only a missing ID gives a fixed early date, while the single invalid
            // ID -1 gives DateTime.MinValue.
            Assert.Equal(new DateTime(1900, 1, 1), Towary.NajstarszaDataModyfikacji(new List<int> { 999 }));
            // Lookups by symbol ignore case.
            Assert.Equal(data, Towary.NajstarszaDataModyfikacjiAsor(Produkt("kub-1", "")));
            Assert.Equal(data, Towary.NajstarszaDataModyfikacji(Produkt("KUB-1", "")));
            Assert.Equal(data, Towary.NajstarszaDataModyfikacjiWariantuModelu(Produkt("KOSZ", "")));
            Assert.Equal(DateTime.MinValue, Towary.NajstarszaDataModyfikacji(-1));
        }

        [Fact]
        public void PustaListaIdDlaSql_ZwracaTerazniejszosc()
        {
            DateTime przed = DateTime.Now;

            // An empty list gives the current time, checked as falling between the moment before
            // the call and the moment after it.
            Assert.InRange(Towary.NajstarszaDataModyfikacji(new List<int>()), przed, DateTime.Now);
        }

        [Fact]
        public void Modele_PropozycjaZCechIZapisModelu()
        {
            int baza = Towary.Dodaj(Produkt("KOSZ", "Koszulka"));
            int m = Towary.Dodaj(Produkt("KOSZ-M", "Koszulka"));
            // Trailing spaces in the name do not keep the item out of the proposed model.
            int l = Towary.Dodaj(Produkt("KOSZ-L", "Koszulka  "));
            int kubek = Towary.Dodaj(Produkt("KUB-1", "Kubek"));
            Towary.DodajCecheDoTowaru(m, "Rozmiar:M");
            Towary.DodajCecheDoTowaru(l, "Rozmiar:L");

            // Only items with a Rozmiar feature form the proposal. The base "KOSZ" supplies the
            // model symbol and name, and the item without features stays out.
            List<ArtoModel> modele = Towary.PrzygotujAsorNaModele();

            ArtoModel model = Assert.Single(modele);
            Assert.Equal(("KOSZ", "Koszulka"), (model.Symbol, model.Nazwa));
            // Each variant lists its property as name, colon, space, value.
            Assert.Equal(new[] { "KOSZ-M Rozmiar: M", "KOSZ-L Rozmiar: L" }, model.Warianty.Select(w => w.Symbol + " " + w.Wlasciwosci.Single()));
            // Before the model is saved, the base item is reported as not for the shop and the
            // plain item as for the shop.
            Assert.False(Towary.CzyDoSklepu(baza));
            Assert.True(Towary.CzyDoSklepu(kubek));

            int idModelu = Towary.DodajAktualizujModel(Model(baza, (m, "M"), (l, "L")));
            Assert.True(idModelu > 0);
            Assert.Equal(idModelu, Towary.CzyIstniejeModel(Produkt("KOSZ", "")));
            // Saving logs one "Dodano wariant" per variant and one message for the model.
            Assert.Equal(2, Wiadomosci.Count(w => w.Wiadomosc.StartsWith("Dodano wariant")));
            Assert.Contains(Wiadomosci, w => w.Wiadomosc == "Dodano model KOSZ");
        }

        [Fact]
        public void ModelPonownie_AktualizujeBezDublowaniaWlasciwosci()
        {
            int idM = Towary.Dodaj(Produkt("KOSZ", "Koszulka M"));
            int idL = Towary.Dodaj(Produkt("KOSZ-L", "Koszulka L"));
            int idXL = Towary.Dodaj(Produkt("KOSZ-XL", "Koszulka XL"));
            int idModelu = Towary.DodajAktualizujModel(Model(idM, (idM, "M"), (idL, "L"), (idXL, "XL")));

            // Saving the same model again returns the same ID and logs an update.
            Assert.Equal(idModelu, Towary.DodajAktualizujModel(Model(idM, (idM, "M"), (idL, "L"), (idXL, "XL"))));

            Assert.Contains(Wiadomosci, w => w.Wiadomosc == "Zaktualizowano model KOSZ");
            LinkerProduct model = Towary.PobierzLinkerProducts().Single();
            // Each combination still has a single Rozmiar value, so properties are not added
            // twice. The base item is its own first combination.
            Assert.Equal(new[] { "KOSZ:Rozmiar=M", "KOSZ-L:Rozmiar=L", "KOSZ-XL:Rozmiar=XL" }, model.Combinations.Select(c => c.ProductData.Reference + ":" + c.ProductData.FeaturesForOrder.Single().Feature + "=" + c.ProductData.FeaturesForOrder.Single().Value));
        }

        [Fact]
        public void Slowniki_Cechy_Grupy_PolaWlasne_Ceny()
        {
            int id = Towary.Dodaj(Produkt("KUB-1", "Kubek"));
            int drugi = Towary.Dodaj(Produkt("KUB-2", "Kubek 2"));
            // Returns the new feature's ID, which is checked against the dictionary below.
            int idCechy = Towary.DodajCecheDoTowaru(id, "Nowość");
            int idGrupy = Towary.DodajGrupeDoTowaru(id, "Kuchnia");
            // The same custom field value is set on two items.
            Towary.DodajWartoscPwTowaru(id, 2, "Polska");
            Towary.DodajWartoscPwTowaru(drugi, 2, "Polska");

            Assert.Contains(Towary.PobierzNazwyCech(), c => c.ID == idCechy && c.Nazwa == "Nowość");
            Assert.Equal((idGrupy, "Kuchnia"), Towary.PobierzNazwyGrup().Select(g => (g.ID, g.Nazwa)).Single());
            // Eight custom field names are listed.
            Assert.Equal(8, Towary.PobierzNazwyPW().Count);
            // The value appears once even though two items carry it.
            Assert.Equal(1, Towary.PobierzWszystkieWartosciDlaPW(2).Count(pw => pw.Nazwa == "Polska"));
            // The order is sale, first wholesale, purchase and then second wholesale, with the IDs
            // set by the base constructor.
            Assert.Equal(new[] { "Netto Detaliczna", "Netto Hurtowa", "Ewidencyjna", "---" }, Towary.PobierzNazwyCen().Select(c => c.Nazwa));
            Assert.Equal(new[] { 999, -1 }, Towary.PobierzNazwyCen().Skip(2).Select(c => c.ID));
        }

        [Fact]
        public void WybieranieTowarowPoCesze_Grupie_PoluWlasnym()
        {
            int a = Towary.Dodaj(Produkt("A", "A"));
            int b = Towary.Dodaj(Produkt("B", "B"));
            int c = Towary.Dodaj(Produkt("C", "C"));
            int idCechy = Towary.DodajCecheDoTowaru(a, "Promocja");
            Towary.DodajCecheDoTowaru(b, "Promocja");
            int idGrupy = Towary.DodajGrupeDoTowaru(c, "Ogród");
            Towary.DodajWartoscPwTowaru(b, 5, "X");
            Towary.DodajWartoscPwTowaru(c, 5, "X");

            // Both items with the feature come back, in creation order.
            Assert.Equal(new[] { a, b }, Towary.PobierzZCecha(idCechy));
            // The optional list limits the results to those IDs.
            Assert.Equal(new[] { b }, Towary.PobierzZCecha(idCechy, new List<int> { b, c }));
            Assert.Equal(new[] { c }, Towary.PobierzZGrupa(idGrupy));
            Assert.Equal(new[] { b, c }, Towary.PobierzZPW(5, "X"));
            // Only c carries the value among the given IDs.
            Assert.Equal(new[] { c }, Towary.PobierzZPW(5, "X", new List<int> { c, a }));
            // An unknown feature gives an empty list.
            Assert.Empty(Towary.PobierzZCecha(999));
        }

        [Fact]
        public void UstawienieCechyGrupyIPolaWlasnego()
        {
            int id = Towary.Dodaj(Produkt("KUB-1", "Kubek"));

            // The text before the semicolon is the feature name and the text after it is the
            // value. Adding it again returns the same ID.
            int idCechy = Towary.DodajCecheDoTowaru(id, "Materiał;Szkło");
            Assert.Equal(idCechy, Towary.DodajCecheDoTowaru(id, "Materiał;Szkło"));
            int idGrupy = Towary.DodajGrupeDoTowaru(id, "Kuchnia");
            Assert.Equal(idGrupy, Towary.DodajGrupeDoTowaru(id, "Kuchnia"));
            // Returns the slot number 3, and the value reads back as PW3.
            Assert.Equal(3, Towary.DodajWartoscPwTowaru(id, 3, "Czechy"));

            LinkerProductBase odczytany = Towary.Konwertuj(id);
            Assert.Equal(new[] { "Materiał=Szkło" }, odczytany.FeaturesForDescription.Select(f => f.Feature + "=" + f.Value));
            Assert.Equal("Czechy", odczytany.PW3);
            Assert.Equal("Kubek", Towary.PobierzNazwe(id));
        }

        [Fact]
        public void NazwyZListyProduktow()
        {
            // The first product has a combination whose manufacturer differs only in case, with
            // another supplier and unit.
            LinkerProduct pierwszy = new LinkerProduct(new LinkerProductBase { ManufacturerName = "Acme", SupplierName = "Hurt", Unity = "szt." });
            pierwszy.ProductData.FeaturesForDescription.Add(new ProductFeatureForDescription("Kolor", "Biały"));
            pierwszy.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder("Rozmiar", "M"));
            LinkerProductCombination kombinacja = new LinkerProductCombination(new LinkerProductBase { ManufacturerName = "ACME", SupplierName = "Inny", Unity = "kg" });
            kombinacja.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder("Rozmiar", "L"));
            pierwszy.Combinations.Add(kombinacja);
            // The second product has an empty unit and differently cased feature and attribute
            // values.
            LinkerProduct drugi = new LinkerProduct(new LinkerProductBase { Unity = "" });
            drugi.ProductData.FeaturesForDescription.Add(new ProductFeatureForDescription("KOLOR", "biały"));
            drugi.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder("rozmiar", "m"));
            List<LinkerProduct> lista = new List<LinkerProduct> { pierwszy, drugi };

            // Manufacturers are deduplicated ignoring case, keeping the first spelling.
            Assert.Equal(new[] { "Acme" }, Towary.PobierzWszystkichProducentow(lista));
            Assert.Equal(new[] { "Hurt", "Inny" }, Towary.PobierzWszystkichDostawcow(lista));
            // The empty unit is left out.
            Assert.Equal(new[] { "szt.", "kg" }, Towary.PobierzWszystkieNazwyJM(lista));
            Towary.PobierzWszystkieCechy(lista);
            // PobierzWszystkieCechy fills ListaWszystkichCech instead of returning a list, and
            // "KOLOR" is merged into "Kolor".
            Assert.Equal(new[] { "Kolor" }, Towary.ListaWszystkichCech.Select(c => c.Feature));
            // Attributes come from FeaturesForOrder, and "m" is merged into "M" ignoring case.
            Assert.Equal(new[] { "M", "L" }, Towary.PobierzWszystkieAtrybuty(lista).Select(c => c.Value));
            // The progress callback ran ten times across these calls.
            Assert.Equal(10, Postep);
        }

        [Fact]
        public void NieszkodliweBledy_NieznaneIdIPustaNazwa()
        {
            // An unknown ID gives an empty name.
            Assert.Equal("", Towary.PobierzNazwe(404));
            // Returns -1 for an unknown item.
            Assert.Equal(-1, Towary.DodajWartoscPwTowaru(404, 1, "x"));
            // Returns false and leaves no error text.
            Assert.False(Towary.Aktualizuj(404, Produkt("X", "X")));
            Assert.Equal("", Towary.erroryOperacji);
            // Konwertuj gives null for an unknown ID.
            Assert.Null(Towary.Konwertuj(404));
            // Stock for an unknown ID throws, unlike the other lookups above.
            Exception brak = Assert.Throws<Exception>(() => Towary.PobierzStan(404, "MAG", out string nazwa));
            Assert.Equal("Nie znaleziono towaru o podanym ID w nexo", brak.Message);

            // An empty name is rejected with a prefixed message that includes the required-field
            // text. Nothing is saved, so symbol lookup then gives -1.
            Exception pustaNazwa = Assert.Throws<Exception>(() => Towary.Dodaj(Produkt("PUSTY", "")));
            Assert.StartsWith("Błąd podczas dodawania asortymentu: ", pustaNazwa.Message);
            Assert.Contains("Nazwa jest wymagane", pustaNazwa.Message);
            Assert.Equal(-1, Towary.CzyIstnieje("PUSTY"));
        }
    }
}
