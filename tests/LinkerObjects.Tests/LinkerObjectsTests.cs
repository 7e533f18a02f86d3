/*
 * Tests the shared linker model objects without any shop. They cover how features from a product
 * and its combinations are merged, how product bases are built from order rows, and the fallback
 * reference of an ordered product. They also cover the byte-array comparer, address equality, and
 * how a customer's VatID follows the addresses added to it. Each test builds its own objects, so
 * no state is shared between tests.
 */
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;
using Xunit;

namespace LinkerObjects.Tests
{
    public class LinkerObjectsTests
    {
        /// <summary>
        /// The combination repeats the product's features in other letter case, adds one new
        /// description feature and gives Rozmiar a second value. This lets the tests tell matching
        /// on name and value, ignoring case, from matching on the name alone.
        /// </summary>
        private static LinkerProduct ProduktZKombinacja()
        {
            LinkerProduct produkt = new LinkerProduct();
            produkt.ProductData.FeaturesForDescription.Add(new ProductFeatureForDescription("Kolor", "Czerwony"));
            produkt.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder("Rozmiar", "M"));
            LinkerProductCombination kombinacja = new LinkerProductCombination();
            kombinacja.ProductData.FeaturesForDescription.Add(new ProductFeatureForDescription("KOLOR", "czerwony"));
            kombinacja.ProductData.FeaturesForDescription.Add(new ProductFeatureForDescription("Material", "Bawelna"));
            kombinacja.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder("rozmiar", "m"));
            kombinacja.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder("Rozmiar", "L"));
            produkt.Combinations.Add(kombinacja);
            return produkt;
        }

        [Fact]
        public void CechyProduktuIKombinacjiBezPowtorzenPierwszaWygrywa()
        {
            LinkerProduct produkt = ProduktZKombinacja();

            List<ProductFeatureForDescription> opis = produkt.GetFeaturesForDescription();
            // The product's Kolor:Czerwony wins over the combination's KOLOR:czerwony, so the
            // repeat check ignores case. Material is new and comes after it, keeping the
            // product-first order.
            Assert.Equal(new[] { "Kolor:Czerwony", "Material:Bawelna" }, opis.Select(f => f.Feature + ":" + f.Value));
            // Assert.Same requires the product's own instance in the result, not an equal object.
            Assert.Same(produkt.ProductData.FeaturesForDescription[0], opis[0]);

            List<ProductFeatureForOrder> zamowienie = produkt.GetFeaturesForOrder();
            // rozmiar:m is dropped as a case-insensitive repeat of Rozmiar:M. Rozmiar:L stays
            // although its name repeats, so order features are compared on name and value
            // together.
            Assert.Equal(new[] { "Rozmiar:M", "Rozmiar:L" }, zamowienie.Select(f => f.Feature + ":" + f.Value));
            Assert.Same(produkt.ProductData.FeaturesForOrder[0], zamowienie[0]);
        }

        [Fact]
        public void BazyProduktowZamowieniaJednaNaProduktBezPustegoEan()
        {
            LinkerOrder zamowienie = new LinkerOrder();
            zamowienie.Products.Add(new LinkerOrderRow(new LinkerProductOnOrder(7, 1, "", "Koszula", "")));
            zamowienie.Products.Add(new LinkerOrderRow(new LinkerProductOnOrder(3, 0, "SP-3", "Spodnie", "5901234123457")));
            zamowienie.Products.Add(new LinkerOrderRow(new LinkerProductOnOrder(7, 2, "K-7-2", "Koszula L", "590")));

            // Rows one and three share ShopID 7, so the expected result has one base per ShopID in
            // first-seen order: 7 then 3.
            List<LinkerProductBase> bazy = zamowienie.GetProductBases();

            Assert.Equal(new[] { 7, 3 }, bazy.Select(b => b.ShopID));
            // The row's reference was empty, so the base gets ShopID and the second argument
            // joined by an underscore: 7 and 1 give "7_1".
            Assert.Equal("7_1", bazy[0].Reference);
            Assert.Equal("Koszula", bazy[0].Name);
            // An empty barcode string adds no entry, while a non-empty one becomes the single
            // barcode.
            Assert.Empty(bazy[0].BarCodes);
            Assert.Equal(new[] { "5901234123457" }, bazy[1].BarCodes);
        }

        [Fact]
        public void ReferencjaProduktuNaZamowieniuZIdGdyBrak()
        {
            // A null reference with 0 as second argument gives just the id "12". An empty
            // reference with 5 gives "12_5", and a given reference is kept unchanged.
            Assert.Equal("12", new LinkerProductOnOrder(12, 0, null, "A", "").Reference);
            Assert.Equal("12_5", new LinkerProductOnOrder(12, 5, "", "A", "").Reference);
            Assert.Equal("R-1", new LinkerProductOnOrder(12, 5, "R-1", "A", "").Reference);
        }

        [Fact]
        public void UnsafeCompareNullDlugoscIOgonBajtow()
        {
            // Null on either side or unequal lengths give false instead of throwing.
            Assert.False(LinkFunctions.UnsafeCompare(null, new byte[0]));
            Assert.False(LinkFunctions.UnsafeCompare(new byte[] { 1 }, null));
            Assert.False(LinkFunctions.UnsafeCompare(new byte[] { 1, 2 }, new byte[] { 1, 2, 3 }));

            // 15 bytes: one long, then the 4-, 2- and 1-byte tail; a difference in each part is seen.
            byte[] wzor = Enumerable.Range(1, 15).Select(i => (byte)i).ToArray();
            // All values 1..15 are non-zero, so writing 0 at any position makes a real difference.
            Assert.True(LinkFunctions.UnsafeCompare(wzor, (byte[])wzor.Clone()));
            // Positions 0 and 7 lie in the 8-byte block, 8 and 11 in the 4-byte tail, 12 and 13 in
            // the 2-byte tail and 14 in the last byte.
            foreach (int pozycja in new[] { 0, 7, 8, 11, 12, 13, 14 })
            {
                byte[] inny = (byte[])wzor.Clone();
                inny[pozycja] = 0;
                Assert.False(LinkFunctions.UnsafeCompare(wzor, inny));
            }
        }

        [Fact]
        public void AdresyRowneTylkoGdyWszystkiePolaRowne()
        {
            LinkerAddress a = new LinkerAddress("Jan Kowalski", "Polna", "00-001", "Warszawa", "500100200", "1", "2");
            LinkerAddress b = new LinkerAddress("Jan Kowalski", "Polna", "00-001", "Warszawa", "500100200", "1", "2");
            Assert.True(a.Equals(b));

            // Changing VAT_ID alone makes Equals false, so that field takes part in the
            // comparison.
            b.VAT_ID = "5260001246";
            Assert.False(a.Equals(b));
        }

        [Fact]
        public void AdresyKlientaKopiujaNip()
        {
            LinkerCustomer klient = new LinkerCustomer();
            // Adding an address copies its VAT_ID onto the customer's VatID.
            klient.AddAddress(new LinkerAddress { VAT_ID = "5260001246" });
            Assert.Equal("5260001246", klient.VatID);

            // A delivery address whose VAT_ID was never set still overwrites VatID, which becomes
            // "". The main Address keeps its own VAT_ID.
            klient.AddAddressDelivery(new LinkerAddress());
            Assert.Equal("", klient.VatID);
            Assert.Equal("5260001246", klient.Address.VAT_ID);
        }
    }
}
