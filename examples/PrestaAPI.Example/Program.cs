/*
 * Drives the shop helpers against the web service URL and key given as arguments. It sends a
 * product with one colour combination, adding each one or updating it depending on whether it
 * already exists. It then sends the stock, reads it back and lists the order statuses. A
 * BackgroundWorker given to the product helper prints only error and warning messages. Exit code 2
 * means missing arguments and 0 a finished run.
 */
using System;
using System.ComponentModel;
using LinkerObjects;
using PrestaAPI;
using PrestaAPI.Entities;

namespace PrestaAPI.Example
{
    /// <summary>
    /// Sends one product with a combination to the shop, sends its stock, lists the order
    /// statuses and prints what the shop gave back.
    /// Usage: PrestaAPI.Example http://127.0.0.1:8081/api KEY
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PrestaAPI.Example <shop /api url> <webservice key>");
                return 2;
            }
            string url = args[0], klucz = args[1];
            // WorkerReportsProgress has to be true, or BackgroundWorker.ReportProgress throws
            // InvalidOperationException.
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += (s, e) =>
            {
                // The cast expects every progress report to carry a WiadomoscLoga as its user
                // state.
                WiadomoscLoga w = (WiadomoscLoga)e.UserState;
                if (w.RodzajInfo == ERodzajInfo.Blad || w.RodzajInfo == ERodzajInfo.Ostrzezenie)
                    Console.WriteLine("  " + w.RodzajInfo + ": " + w.Wiadomosc);
            };

            ProduktyHelper produkty = new ProduktyHelper(url, klucz) { OnPostepPrac = (i, s, o) => { }, Worker = worker };
            LinkerProduct kubek = new LinkerProduct(new LinkerProductBase { Reference = "KUB-300", Name = "Kubek porcelanowy 300 ml", PriceSell = 24.90m, PriceBuy = 11.20m, TaxRate = 23 });
            LinkerProductBase bialy = new LinkerProductBase { Reference = "KUB-300-B", Name = kubek.ProductData.Name, PriceSell = 26.90m, PriceBuy = 11.20m };
            bialy.FeaturesForOrder.Add(new ProductFeatureForOrder("Kolor", "Biały"));
            kubek.Combinations.Add(new LinkerProductCombination(bialy));
            produkty.DodajAtrybuty(kubek.GetFeaturesForOrder());
            // A null result means no match, and the product is added. Otherwise the found product
            // is updated with the new data.
            product p = produkty.CzyIstnieje(kubek.ProductData);
            if (p == null)
                p = produkty.Dodaj(kubek);
            else
                produkty.Aktualizuj(p, kubek);
            combination c = produkty.Kombinacja_Istnieje(bialy);
            // The combination id comes from the add when the combination is new. Otherwise it
            // comes from the found combination, which is then updated.
            long idKombinacji = c == null ? produkty.Kombinacje_Dodaj(p, bialy, kubek.ExistingImages, true) : c.id.Value;
            if (c != null)
                produkty.Kombinacja_Aktualizuj(c, bialy, p);
            Console.WriteLine("Produkt " + kubek.ProductData.Reference + ": id w sklepie " + p.id + ", kombinacja " + bialy.Reference + ": id " + idKombinacji);

            StanyHelper stany = new StanyHelper(url, klucz) { OnPostepPrac = (i, s, o) => { } };
            stany.PobierzStany();
            stany.DodajDoWyslania(5, kubek.ProductData, bialy);
            Console.WriteLine("Wysłano stanów: " + stany.WyslijStany());
            stany.PobierzStany();
            // Two stock rows are looked up, one by the product id alone and one for the
            // combination. The long ids are narrowed to int for the look-ups.
            foreach (stock_available st in new[] { stany.ZnajdzStan((int)p.id.Value), stany.ZnajdzStan((int)p.id.Value, (int)idKombinacji) })
                Console.WriteLine("  stock_available " + st.id + ": produkt " + st.id_product + ", kombinacja " + st.id_product_attribute + ", ilość " + st.quantity);

            // OnPostepPrac has to be set, because PobierzStatusyZamowien calls it without a null
            // check. The statuses are cached in the helper on first use, and their names are taken
            // in the Ustawienia.IdJezyka language.
            ZamowieniaHelper zamowienia = new ZamowieniaHelper(url, klucz) { OnPostepPrac = (i, s, o) => { } };
            Console.WriteLine("Statusy zamówień:");
            foreach (LinkerOrderState status in zamowienia.PobierzLinkerStatusyZamowien())
                Console.WriteLine("  " + status.StateName + " (" + status.ColorCode + ")");
            return 0;
        }
    }
}
