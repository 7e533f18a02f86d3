/*
 * Drives the ERP helpers end to end: it opens the database file named by the only argument, adds a
 * product and a customer, builds a shop order for them, saves it and prints the saved order's
 * number. The product id returned by Towary.Dodaj ties the order row to the saved product. Exit
 * code 2 means wrong arguments, 1 a failed save and 0 success.
 */
using System;
using ERPgt;
using LinkerObjects;

namespace ERPgt.Example
{
    /// <summary>
    /// Opens Subiekt GT (here the stand-in on a new database file), adds one product and one
    /// customer, makes an order (ZK) for them from a shop order and prints its number.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Użycie: ERPgt.Example <nowy plik bazy>");
                return 2;
            }

            SGTHelperCore core = new SGTHelperCore("(local)", args[0], "Szef", "");
            core.Towary.OnPostepPracZOpisem = (i, max, opis) => { };
            core.Ustawienia.PoziomCenSprzedazy = new PoziomCenowy(1, "Detaliczna");

            LinkerProductBase produkt = new LinkerProductBase { Reference = "KUB-01", Name = "Kubek biały", TaxRate = 23, PriceSell = 20m };
            int idTw = core.Towary.Dodaj(produkt);
            Console.WriteLine("Towar " + produkt.Reference + ": id " + idTw);

            LinkerCustomer klient = new LinkerCustomer { ShopID = 5, FirstName = "Jan", LastName = "Kowalski", Email = "jan@kowalski.pl" };
            klient.AddAddress(new LinkerAddress("Polna", "Polna", "00-950", "Warszawa", "221234567", "5") { Country = "Polska" });
            Console.WriteLine("Klient: id " + core.Klienci.Dodaj(klient));

            LinkerOrder zamowienie = new LinkerOrder { ShopID = 1001, ShopOrderNumber = "XKBKNABJK", Date = DateTime.Now, Customer = klient, PaymentType = "Przelew" };
            // The row has quantity 2 with 20 and 24.6. At the product's 23% rate, 20 × 1.23 gives
            // 24.6, and 2 × 24.6 gives the 49.2 passed as the payment below.
            zamowienie.Products.Add(new LinkerOrderRow(new LinkerProductOnOrder(1, 0, produkt.Reference, produkt.Name, ""), 2, 20m, 24.6m));

            ZamowieniaHelper zam = new ZamowieniaHelper(core);
            zam.Przygotuj(zamowienie);
            zam.DodajPozycje(idTw, zamowienie.Products[0]);
            zam.DodajFormePlatnosci(zamowienie, 49.2m);
            // Any id of zero or below counts as a failed save.
            int idZam = zam.Zapisz(zamowienie);
            if (idZam <= 0)
            {
                Console.Error.WriteLine("Nie udało się zapisać zamówienia");
                return 1;
            }

            // The lookup key is the shop order number followed by the shop id in parentheses, here
            // "XKBKNABJK (1001)".
            Console.WriteLine("Zamówienie: " + zam.ZnajdzWgNrOryg(zamowienie.ShopOrderNumber + " (" + zamowienie.ShopID + ")").Numer);
            return 0;
        }
    }
}
