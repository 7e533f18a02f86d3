/*
 * Starts one shop server from ShopStandIn on a free loopback port when Sklep is first used, and
 * builds helpers wired to it the same way for every test. Helpers report progress through a
 * BackgroundWorker whose messages land in the shared Log, which tests search for expected entries.
 * NowyProdukt builds a full sample product and WyslijProdukt sends it in dictionary-first order.
 * Unikalny gives names that do not clash between tests sharing the server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using LinkerObjects;
using PrestaAPI;
using PrestaAPI.Entities;
using PrestaShopStandIn;
using Xunit;

// The helpers keep static caches and settings, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrestaAPI.Tests
{
    /// <summary>
    /// One stand-in shop on a free loopback port for all tests, and the helpers set up as a
    /// caller sets them up.
    /// </summary>
    public static class Sklep
    {
        public const string Klucz = "TESTKEY123";
        /// <summary>
        /// Set by Uruchom during type initialisation, so the server starts before any test reads
        /// the address.
        /// </summary>
        public static readonly string Url = Uruchom();
        /// <summary>
        /// Never cleared, so it holds entries from every test run so far.
        /// </summary>
        public static readonly List<WiadomoscLoga> Log = new List<WiadomoscLoga>();
        private static int licznik;

        private static string Uruchom()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once so the
            // shop can bind that port.
            TcpListener wolny = new TcpListener(IPAddress.Loopback, 0);
            wolny.Start();
            int port = ((IPEndPoint)wolny.LocalEndpoint).Port;
            wolny.Stop();
            ShopStandIn shop = new ShopStandIn(port, Klucz);
            shop.Start();
            return shop.ApiUrl;
        }

        public static string Unikalny(string prefix)
        {
            // The counter keeps names from one run apart, and six hex digits of a new Guid are
            // added. For example, "Lista" gives "Lista-3-" followed by those digits.
            return prefix + "-" + (++licznik) + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        public static BackgroundWorker Worker()
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // Each UserState must be a WiadomoscLoga, or the cast throws inside the event.
            worker.ProgressChanged += (s, e) => Log.Add((WiadomoscLoga)e.UserState);
            return worker;
        }

        public static ProduktyHelper Produkty()
        {
            // OnPostepPrac is set to an empty delegate, and Worker routes log messages into Log.
            return new ProduktyHelper(Url, Klucz) { OnPostepPrac = (i, s, o) => { }, Worker = Worker() };
        }

        public static StanyHelper Stany()
        {
            // No worker is set here, so its messages never reach Log.
            return new StanyHelper(Url, Klucz) { OnPostepPrac = (i, s, o) => { } };
        }

        public static ZamowieniaHelper Zamowienia()
        {
            return new ZamowieniaHelper(Url, Klucz) { OnPostepPrac = (i, s, o) => { }, Worker = Worker() };
        }

        public static byte[] Obraz(int nr)
        {
            // Content and length both grow with nr, so Obraz(1) and Obraz(2) never compare equal.
            return Encoding.ASCII.GetBytes("JPEG-obraz-" + nr + new string('x', 40 + nr));
        }

        /// <summary>
        /// A product as an ERP gives it: two images, a feature, a special price and two
        /// combinations with attributes and one image each.
        /// </summary>
        public static LinkerProduct NowyProdukt(string reference, int kategoria = 2)
        {
            LinkerProduct linkTw = new LinkerProduct();
            LinkerProductBase d = linkTw.ProductData;
            d.Reference = reference;
            d.Name = "Kubek " + reference;
            // "590" is followed by the reference's hash, left-padded with zeros to ten digits,
            // giving 13 characters. String hashes are only stable within one process.
            d.BarCodes.Add("590" + Math.Abs(reference.GetHashCode()).ToString().PadLeft(10, '0'));
            d.PriceSell = 49.99m;
            d.PriceBuy = 20m;
            // Sent as a percentage, 8, and read back by the tests as 0.08.
            d.TaxRate = 8;
            d.ShopCategoriesID.Add(kategoria);
            d.ShopCategoryDefaultID = kategoria;
            d.ManufacturerName = "Acme";
            d.SupplierName = "Hurtownia";
            d.DescriptionHTML = "<p>Opis kubka</p>";
            d.DescriptionShort = "Kubek ceramiczny";
            d.Weight = 0.35m;
            d.FeaturesForDescription.Add(new ProductFeatureForDescription("Materiał", "Ceramika"));
            d.DefaultImage = Obraz(1);
            d.Images.Add(Obraz(2));
            d.SpecificPrices.Add(new LinkerProductSpecificPrice { DateFrom = DateTime.Today, DateTo = DateTime.Today.AddDays(7), PriceSell = 39.99m, PriceFromQuantity = 1 });
            // Each variant is colour, sell price and image number.
            string[][] warianty = { new[] { "Czerwony", "59.99", "1" }, new[] { "Niebieski", "44.99", "2" } };
            foreach (string[] w in warianty)
            {
                // Invariant culture reads "59.99" with a dot whatever the machine's culture.
                LinkerProductBase c = new LinkerProductBase { Reference = reference + "-" + w[0], Name = d.Name, PriceSell = decimal.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture), PriceBuy = 20m };
                c.FeaturesForOrder.Add(new ProductFeatureForOrder("Kolor", w[0]));
                c.FeaturesForOrder.Add(new ProductFeatureForOrder("Rozmiar", "42"));
                // Red gets Obraz(1), equal to the product's default image, and blue gets Obraz(2),
                // its extra image.
                c.Images.Add(Obraz(int.Parse(w[2])));
                linkTw.Combinations.Add(new LinkerProductCombination(c));
            }
            return linkTw;
        }

        /// <summary>
        /// Sends a product with its combinations the way a caller does: dictionaries first, then
        /// Dodaj and Kombinacje_Dodaj. Returns the stored product.
        /// </summary>
        public static product WyslijProdukt(ProduktyHelper h, LinkerProduct linkTw)
        {
            // Dictionaries are added before Dodaj so the product's manufacturer, supplier,
            // features and attributes already exist by name.
            h.DodajProducentow(new List<string> { linkTw.ProductData.ManufacturerName });
            h.DodajDostawcow(new List<string> { linkTw.ProductData.SupplierName });
            h.DodajCechy(linkTw.GetFeaturesForDescription());
            h.DodajAtrybuty(linkTw.GetFeaturesForOrder());
            product p = h.Dodaj(linkTw);
            for (int i = 0; i < linkTw.Combinations.Count; i++)
                h.Kombinacje_Dodaj(p, linkTw.Combinations[i].ProductData, linkTw.ExistingImages, i == 0);
            // The product is read again so its associations include the combinations added after
            // Dodaj.
            return h.CzyIstnieje((int)p.id.Value);
        }

        /// <summary>
        /// Stores one resource over plain HTTP (for what the client itself never writes) and
        /// returns its id.
        /// </summary>
        public static long Wstaw(string resource, string xml)
        {
            using HttpClient http = new HttpClient();
            // Basic authentication uses the key as user name with an empty password.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Klucz + ":")));
            // The payload is wrapped in a prestashop root element, and .Result blocks until the
            // reply arrives.
            HttpResponseMessage response = http.PostAsync(Url + "/" + resource, new StringContent("<prestashop>" + xml + "</prestashop>", Encoding.UTF8, "text/xml")).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            // The id is read from the first child of the root: a reply with a category element
            // holding id 5 gives 5.
            return long.Parse(XDocument.Parse(body).Root.Elements().First().Element("id").Value);
        }
    }
}
