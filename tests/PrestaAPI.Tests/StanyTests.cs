/*
 * Integration tests that run StanyHelper against a live shop. Products are created through
 * ProduktyHelper and Sklep, stock rows are loaded with PobierzStany, quantities are queued with
 * DodajDoWyslania, and WyslijStany pushes them and returns how many rows it sent. The assertions
 * fix several rules. A reference matches regardless of case. A reference can carry the numeric id.
 * A later queued quantity for the same row replaces an earlier one. Demo mode sends at most ten
 * rows, and the main row can be recomputed from its combinations.
 */
using System.Collections.Generic;
using System.Linq;
using LinkerObjects;
using PrestaAPI.Entities;
using PrestaAPI.Factories;
using Xunit;

namespace PrestaAPI.Tests
{
    public class StanyTests
    {
        /// <summary>
        /// Creates a product from base data only and returns its shop id; the first test expects
        /// its stock row to have id_product_attribute 0.
        /// </summary>
        private static long NowyProduktBezKombinacji(ProduktyHelper h, string reference)
        {
            return h.Dodaj(new LinkerProduct(new LinkerProductBase { Reference = reference, Name = "Nazwa " + reference })).id.Value;
        }

        [Fact]
        public void KolejkujeIWysylaStanyProduktuIKombinacji()
        {
            ProduktyHelper h = Sklep.Produkty();
            string prosty = Sklep.Unikalny("Stan");
            long prostyId = NowyProduktBezKombinacji(h, prosty);
            LinkerProduct linkTw = Sklep.NowyProdukt(Sklep.Unikalny("StanKomb"));
            product p = Sklep.WyslijProdukt(h, linkTw);
            // Index 1 of the shop's combinations must be the one queued through
            // linkTw.Combinations[1], whose quantity 7 is checked at the end.
            long kombinacjaId = p.associations.combinations[1].id;
            StanyHelper s = Sklep.Stany();

            Assert.Contains(s.PobierzStany(), r => r.id_product == prostyId && r.id_product_attribute == 0);
            Assert.Contains(s.PobierzProdukty(), r => r.reference == prosty);
            Assert.Contains(s.PobierzKombinacje(), r => r.id == kombinacjaId && r.id_product == p.id);
            // Both entries point at the same row, the second by an upper-cased reference, so only
            // one row is sent and the later quantity 5 is the one stored.
            s.DodajDoWyslania(2, new LinkerProductBase { Reference = prosty });
            s.DodajDoWyslania(5, new LinkerProductBase { Reference = prosty.ToUpper() });
            Assert.Equal(1, s.WyslijStany());
            s.PobierzStany();
            // Combination rows are matched by their own reference under the product data, the
            // second lower-cased, and both are sent.
            s.DodajDoWyslania(4, linkTw.ProductData, new LinkerProductBase { Reference = linkTw.Combinations[0].ProductData.Reference });
            s.DodajDoWyslania(7, linkTw.ProductData, new LinkerProductBase { Reference = linkTw.Combinations[1].ProductData.Reference.ToLower() });
            Assert.Equal(2, s.WyslijStany());
            s.PobierzStany();
            // Without combination data the quantity targets the product's own row, here 10, queued
            // alongside 3 for the first combination.
            s.DodajDoWyslania(10, linkTw.ProductData);
            s.DodajDoWyslania(3, linkTw.ProductData, new LinkerProductBase { Reference = linkTw.Combinations[0].ProductData.Reference });
            Assert.Equal(2, s.WyslijStany());

            // After CzyscPamiec the queue is empty, so WyslijStany returns 0.
            s.CzyscPamiec();
            Assert.Equal(0, s.WyslijStany());
            Assert.Equal(5m, s.ZnajdzStan((int)prostyId).quantity);
            Assert.Equal(7m, s.ZnajdzStan((int)p.id.Value, (int)kombinacjaId).quantity);
            Dictionary<string, string> filtr = new Dictionary<string, string> { { "id_product", p.id.ToString() } };
            // Rows for one product come back as the main row followed by its combinations in
            // order: 10, then 3 for the first combination and 7 for the second.
            Assert.Equal(new[] { 10m, 3m, 7m }, new StockAvailableFactory(Sklep.Url, Sklep.Klucz).GetByFilter(filtr).Select(r => r.quantity));
            Assert.Equal(0, s.WyslijStany());
        }

        [Fact]
        public void DopasowaniePoIdZReferencji()
        {
            ProduktyHelper h = Sklep.Produkty();
            string prosty = Sklep.Unikalny("StanId");
            long prostyId = NowyProduktBezKombinacji(h, prosty);
            product p = Sklep.WyslijProdukt(h, Sklep.NowyProdukt(Sklep.Unikalny("StanIdKomb")));
            long kombinacjaId = p.associations.combinations[0].id;
            StanyHelper s = Sklep.Stany();
            s.PobierzStany();

            // A reference equal to the numeric product id matches that product; the name differs
            // from the stored one only in case. The next entry has the same id but another name
            // and must not overwrite it, since the final quantity is 4.
            s.DodajDoWyslania(4, new LinkerProductBase { Reference = prostyId.ToString(), Name = "NAZWA " + prosty });
            s.DodajDoWyslania(9, new LinkerProductBase { Reference = prostyId.ToString(), Name = "inna nazwa" });
            // The product reference matches nothing, so the combination is found by the id after
            // the prefix in its reference, and its product is taken from there.
            s.DodajDoWyslania(6, new LinkerProductBase { Reference = "nieznany" }, new LinkerProductBase { Reference = "ERP-KOD_" + kombinacjaId });

            Assert.Equal(2, s.WyslijStany());
            s.PobierzStany();
            Assert.Equal(4m, s.ZnajdzStan((int)prostyId).quantity);
            Assert.Equal(6m, s.ZnajdzStan((int)p.id.Value, (int)kombinacjaId).quantity);
        }

        [Fact]
        public void WersjaDemoWysylaNajwyzej10()
        {
            ProductFactory produkty = new ProductFactory(Sklep.Url, Sklep.Klucz);
            // Eleven products, one more than the demo limit.
            List<string> referencje = Enumerable.Range(0, 11).Select(i => Sklep.Unikalny("DEMO")).ToList();
            foreach (string r in referencje)
                produkty.Add(new product { reference = r, name = { new PrestaAPI.Entities.AuxEntities.language { id = 1, Value = r } } });
            StanyHelper s = Sklep.Stany();
            s.PobierzStany();

            for (int i = 0; i < referencje.Count; i++)
                s.DodajDoWyslania(i + 1, new LinkerProductBase { Reference = referencje[i] });

            // In demo mode only 10 of the 11 queued rows are sent.
            Assert.Equal(10, s.WyslijStany(demo: true));
        }

        [Fact]
        public void StanGlownyToSumaKombinacji()
        {
            ProduktyHelper h = Sklep.Produkty();
            product p = Sklep.WyslijProdukt(h, Sklep.NowyProdukt(Sklep.Unikalny("StanGlowny")));
            StockAvailableFactory stany = new StockAvailableFactory(Sklep.Url, Sklep.Klucz);
            Dictionary<string, string> filtr = new Dictionary<string, string> { { "id_product", p.id.ToString() } };
            List<stock_available> wiersze = stany.GetByFilter(filtr);
            // Index 0 is the product's main row; indices 1 and 2 are its two combinations.
            wiersze[1].quantity = 4;
            wiersze[2].quantity = 6;
            stany.UpdateList(new List<stock_available> { wiersze[1], wiersze[2] });

            Sklep.Stany().Stan_AktualizujGlownyWgKombinacji((int)p.id.Value);

            // The main row becomes 4 + 6 = 10, and the combination rows keep their values.
            Assert.Equal(new[] { 10m, 4m, 6m }, stany.GetByFilter(filtr).Select(r => r.quantity));
        }
    }
}
