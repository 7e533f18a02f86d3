/*
 * Adds one product and one customer through the nexo helpers, then reads every product back and
 * prints one line for each. Both helpers share one Uchwyt. The price levels are picked from the
 * list returned by PobierzNazwyCen and stored in NexoUstawienia before the product is added. The
 * customer is then looked up again to show whether it can be found.
 */
using System;
using System.Linq;
using ERPnexo;
using InsERT.Moria.Sfera;
using LinkerObjects;

namespace ERPnexo.Example
{
    /// <summary>
    /// Adds one product and one customer to a new stand-in nexo database through the part's
    /// helpers, then reads the shop products back and prints them.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Uchwyt sfera = new Uchwyt();
            TowaryHelper towary = new TowaryHelper(sfera);
            towary.OnPostepPracZOpisem = (idx, suma, opis) => { };
            KlienciHelper klienci = new KlienciHelper(sfera);

            // The caller maps the price levels to the ERP's price lists once (the defaults map all
            // three sale levels to one list).
            var poziomy = towary.PobierzNazwyCen();
            // Single throws when no level or more than one level matches, so the program stops
            // here if the expected names or ids are not in the list.
            NexoUstawienia.PoziomCenSprzedazy = poziomy.Single(p => p.Nazwa == "Netto Detaliczna");
            NexoUstawienia.PoziomCenHurt1 = poziomy.Single(p => p.Nazwa == "Netto Hurtowa");
            NexoUstawienia.PoziomCenHurt2 = poziomy.Single(p => p.ID == -1);
            NexoUstawienia.PoziomCenZakupu = poziomy.Single(p => p.ID == 999);

            LinkerProductBase produkt = new LinkerProductBase { Reference = "KUB-300", Name = "Kubek porcelanowy 300 ml", PriceSell = 24.90m, PriceSell2 = 19.50m, PriceBuy = 11.20m, TaxRate = 23, ManufacturerName = "Ceramika SA" };
            produkt.BarCodes.Add("5901234123457");
            produkt.FeaturesForDescription.Add(new ProductFeatureForDescription("Kolor", "Biały"));
            int idTowaru = towary.Dodaj(produkt);
            // Warnings from the add are shown trimmed and in parentheses. Nothing is appended when
            // the warning text is empty.
            Console.WriteLine("Dodano towar id=" + idTowaru + (towary.warningiOperacji != "" ? " (" + towary.warningiOperacji.Trim() + ")" : ""));

            LinkerCustomer klient = new LinkerCustomer { ShopID = 15, Email = "jan@example.com" };
            klient.AddAddress(new LinkerAddress("ul. Długa", "Długa", "00-950", "Warszawa", "221112233", "5") { Name = "Jan Kowalski", Country = "Polska" });
            int idKlienta = klienci.Dodaj(klient);
            // CzyIstnieje runs after Dodaj, so the second id printed shows whether the newly added
            // customer is found again.
            Console.WriteLine("Dodano klienta id=" + idKlienta + ": " + klient.Address.Name + " (znaleziony ponownie jako id=" + klienci.CzyIstnieje(klient) + ")");

            foreach (LinkerProduct p in towary.PobierzLinkerProducts())
            {
                LinkerProductBase d = p.ProductData;
                // Barcodes are joined with commas. Features are printed as "Feature: Value" pairs
                // separated by commas.
                Console.WriteLine($"Towar {d.ErpID}: {d.Reference} | {d.Name} | ceny {d.PriceSell}/{d.PriceSell2} zł netto, zakup {d.PriceBuy} | VAT {d.TaxRate}% | {d.Unity} | EAN {string.Join(",", d.BarCodes)} | producent {d.ManufacturerName} | cechy {string.Join(", ", d.FeaturesForDescription.Select(f => f.Feature + ": " + f.Value))}");
            }
        }
    }
}
