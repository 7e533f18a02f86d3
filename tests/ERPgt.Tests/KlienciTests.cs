/*
 * xUnit tests for customer handling through core.Klienci or a separate KlienciHelper: adding
 * companies and persons, finding them by NIP, e-mail, symbol or name, updating, adding a delivery
 * address, reading credit days and the auto-symbol flag. Each test builds its own core with
 * Baza.NowyRdzen and calls the helper. It then reloads the row through
 * core.Sub.KontrahenciManager.Wczytaj and compares fields as object arrays, so one assertion
 * checks many fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ERPgt;
using InsERT;
using LinkerObjects;
using Xunit;

namespace ERPgt.Tests
{
    public class KlienciTests
    {
        /// <summary>
        /// Empty company name and NIP; the tests expect such a customer to be stored as a person
        /// named Anna Nowak.
        /// </summary>
        private static LinkerCustomer Osoba(int shopId, string email)
        {
            LinkerCustomer k = Baza.Klient(shopId, "", "", email);
            k.FirstName = "Anna";
            k.LastName = "Nowak";
            return k;
        }

        [Fact]
        public void Dodaj_FirmaIOsobaZAdresemTelefonamiIEmailem()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            LinkerCustomer firma = Baza.Klient(5, "Firma Sp. z o.o.", "5261040828", "biuro@firma.pl");
            // Copies the mobile number into the landline field. The company is then expected to
            // have one phone entry, while the person, whose two numbers differ, has two.
            firma.Address.Phone = firma.Address.PhoneMobile;

            Kontrahent kf = core.Sub.KontrahenciManager.Wczytaj(core.Klienci.Dodaj(firma));
            Kontrahent ko = core.Sub.KontrahenciManager.Wczytaj(core.Klienci.Dodaj(Osoba(6, "anna@nowak.pl")));

            // Symbol is expected as "eL:" followed by ShopID, so ShopID 5 gives "eL:5". The street
            // joins the street name with the two numbers from Baza.Klient.
            Assert.Equal(new object[] { false, "eL:5", "Firma Sp. z o.o.", "5261040828", "Polna 5 7", "00-950", "Warszawa", "biuro@firma.pl", 1 },
                new object[] { kf.Osoba, kf.Symbol, kf.Nazwa, kf.NIP, kf.Ulica, kf.KodPocztowy, kf.Miejscowosc, kf.Email, kf.Telefony.Liczba });
            // Person name is first and last name joined: "Anna" + "Nowak" gives "Anna Nowak".
            // Telefony[2] is expected to hold the landline 221234567.
            Assert.Equal(new object[] { true, "eL:6", "Anna Nowak", "Anna", "Nowak", "anna@nowak.pl", 2, "221234567" },
                new object[] { ko.Osoba, ko.Symbol, ko.Nazwa, ko.OsobaImie, ko.OsobaNazwisko, ko.Email, ko.Telefony.Liczba, ko.Telefony[2].Numer });
        }

        [Fact]
        public void Dodaj_FirmaBezNazwyDajeMinusJedenIBlad()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            List<WiadomoscLoga> log = new List<WiadomoscLoga>();
            // The helper's worker is what carries the error into the log list.
            core.Klienci.Worker = Baza.Pracownik(log);

            // An empty company name with a NIP given is expected to be rejected with -1 rather
            // than an exception.
            Assert.Equal(-1, core.Klienci.Dodaj(Baza.Klient(7, "", "5261040828", "x@y.pl")));
            Assert.Contains(log, w => w.RodzajInfo == ERodzajInfo.Blad && w.Wiadomosc.Contains("pustej nazwy"));
        }

        [Fact]
        public void Znajdz_PoKazdymKluczuIZLinkerCustomer()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            KlienciHelper klienci = new KlienciHelper(core);
            int id = klienci.Dodaj(Baza.Klient(5, "Firma", "5261040828", "biuro@firma.pl"));
            klienci.Dodaj(Osoba(6, "anna@nowak.pl"));

            // Each string key finds the company: NIP, e-mail, symbol "eL:5" and company name.
            Assert.Equal(new[] { id, id, id, id }, new[] { klienci.Znajdz("5261040828", ERozpoznajKontrahentaWg.NIP), klienci.Znajdz("biuro@firma.pl", ERozpoznajKontrahentaWg.EMail),
                klienci.Znajdz("eL:5", ERozpoznajKontrahentaWg.Symbol), klienci.Znajdz("Firma", ERozpoznajKontrahentaWg.Nazwa) }.Select(k => k.Identyfikator));
            // LinkerCustomer overload with ShopID 0: it still matches by NIP, e-mail or name when
            // that key is chosen.
            Assert.Equal(new[] { id, id, id }, new[] { ERozpoznajKontrahentaWg.NIP, ERozpoznajKontrahentaWg.EMail, ERozpoznajKontrahentaWg.Nazwa }
                .Select(k => klienci.Znajdz(Baza.Klient(0, "Firma", "5261040828", "biuro@firma.pl"), k).Identyfikator));
            // Without a key, a customer carrying only ShopID 5 is found, and so is one carrying
            // only the e-mail.
            Assert.Equal(id, klienci.Znajdz(Baza.Klient(5, "", "", "")).Identyfikator);
            Assert.Equal(id, klienci.Znajdz(Baza.Klient(0, "", "", "biuro@firma.pl")).Identyfikator);
            Assert.Equal(id, klienci.Znajdz(Baza.Klient(5, "", "", ""), ERozpoznajKontrahentaWg.Symbol).Identyfikator);
            // A person is found by the joined name, both from a string and from a LinkerCustomer.
            Assert.Equal(new[] { "Anna Nowak", "Anna Nowak" }, new[] { klienci.Znajdz("Anna Nowak", ERozpoznajKontrahentaWg.Nazwa), klienci.Znajdz(Osoba(0, ""), ERozpoznajKontrahentaWg.Nazwa) }.Select(k => k.Nazwa));
            // No match gives null, not an exception.
            Assert.Null(klienci.Znajdz(Baza.Klient(99, "", "", "nikt@nigdzie.pl")));
            // An empty search value throws SystemException.
            Assert.Throws<SystemException>(() => klienci.Znajdz("", ERozpoznajKontrahentaWg.NIP));
        }

        [Fact]
        public void Znajdz_KilkaTakichSamychNazwLubEmailiToBlad()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            core.Klienci.Dodaj(Baza.Klient(1, "Firma", "1111111111", "wspolny@firma.pl"));
            core.Klienci.Dodaj(Baza.Klient(2, "Firma", "2222222222", "wspolny@firma.pl"));

            // Two rows sharing a name or an e-mail make Znajdz throw, and the message carries the
            // count "(2)".
            Assert.Contains("(2) o takiej nazwie", Assert.Throws<SystemException>(() => core.Klienci.Znajdz("Firma", ERozpoznajKontrahentaWg.Nazwa)).Message);
            Assert.Contains("(2) z takim adresem email", Assert.Throws<SystemException>(() => core.Klienci.Znajdz("wspolny@firma.pl", ERozpoznajKontrahentaWg.EMail)).Message);
        }

        [Fact]
        public void Znajdz_ZablokowanyNieJestZnajdowany()
        {
            SGTHelperCore core = Baza.NowyRdzen(out string plik);
            int id = core.Klienci.Dodaj(Baza.Klient(5, "Firma", "5261040828", "biuro@firma.pl"));
            // Blocks every customer row directly in the table.
            Baza.Sql(plik, "UPDATE kh__Kontrahent SET kh_Zablokowany = 1");

            // A blocked customer is not returned, even when all of its keys match.
            Assert.Null(core.Klienci.Znajdz(Baza.Klient(5, "Firma", "5261040828", "biuro@firma.pl")));
        }

        [Fact]
        public void Aktualizuj_NowyAdresTelefonIEmail()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            int id = core.Klienci.Dodaj(Baza.Klient(5, "Firma", "5261040828", "biuro@firma.pl"));
            LinkerCustomer zmiana = Baza.Klient(5, "Firma", "5261040828", "nowy@firma.pl");
            // Name1Line replaces the first part of the street, so the expected street becomes
            // "Leśna 5 7" instead of "Polna 5 7".
            zmiana.Address.Name1Line = "Leśna";
            zmiana.Address.PhoneMobile = "600999888";

            Assert.True(core.Klienci.Aktualizuj(zmiana, id));
            Kontrahent kh = core.Sub.KontrahenciManager.Wczytaj(id);
            // The customer starts with landline and mobile. The changed mobile is expected as a
            // third entry, so it is added beside the old numbers rather than replacing one.
            Assert.Equal(new object[] { "Leśna 5 7", "nowy@firma.pl", 3 }, new object[] { kh.Ulica, kh.Email, kh.Telefony.Liczba });
            // An id with no row behind it throws a plain Exception.
            Assert.Throws<Exception>(() => core.Klienci.Aktualizuj(zmiana, id + 100));
        }

        [Fact]
        public void DodajAdresDoKlienta_AdresDostawyZAdresu()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            int id = core.Klienci.Dodaj(Osoba(6, "anna@nowak.pl"));
            LinkerCustomer dostawa = Osoba(6, "anna@nowak.pl");
            // Expected result: delivery street "Polna Długa 5" and delivery city Kraków, while the
            // main city stays Warszawa.
            dostawa.Address.StreetName = "Długa";
            dostawa.Address.City = "Kraków";

            Assert.True(core.Klienci.DodajAdresDoKlienta(id, dostawa));
            Kontrahent kh = core.Sub.KontrahenciManager.Wczytaj(id);
            Assert.Equal(new object[] { true, "Anna Nowak", "Polna Długa 5", "00-950", "Kraków", "Warszawa" },
                new object[] { kh.AdresDostawy, kh.AdrDostNazwa, kh.AdrDostUlica, kh.AdrDostKodPocztowy, kh.AdrDostMiejscowosc, kh.Miejscowosc });

            // A foreign delivery address, given by DodajAdresDoKlienta and by Dodaj, gets the country's id.
            dostawa.Address.Country = "Niemcy";
            LinkerCustomer zagraniczny = Osoba(7, "anna@web.de");
            // Country is given here as the code "DE", while the first case uses the name "Niemcy".
            // Both are expected to give the same country id, 2.
            zagraniczny.AddAddressDelivery(new LinkerAddress("Lindenweg", "Lindenweg", "80331", "München", "", "22") { Name = "Anna Nowak", Country = "DE" });
            Assert.True(core.Klienci.DodajAdresDoKlienta(id, dostawa));
            Assert.Equal(new[] { 2, 2 }, new[] { id, core.Klienci.Dodaj(zagraniczny) }.Select(k => Convert.ToInt32(core.Sub.KontrahenciManager.Wczytaj(k).AdrDostPanstwo)));
        }

        [Fact]
        public void DniKredytuKupieckiego_ZTerminuPlatnosci()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            int id = core.Klienci.Dodaj(Baza.Klient(5, "Firma", "5261040828", "biuro@firma.pl"));
            // Read before any payment term is set; expected to be 10 days.
            int bezTerminu = core.Klienci.DniKredytuKupieckiego(id);
            Kontrahent kh = core.Sub.KontrahenciManager.Wczytaj(id);
            // Term id 2 is expected to raise the result to 14 days.
            kh.KredytKupieckiTerminId = 2;
            kh.Zapisz();

            Assert.Equal(new[] { 10, 14 }, new[] { bezTerminu, core.Klienci.DniKredytuKupieckiego(id) });
            // An unknown customer id throws SystemException.
            Assert.Throws<SystemException>(() => core.Klienci.DniKredytuKupieckiego(id + 100));
        }

        [Fact]
        public void CzyWlaczonyAutoSymbol_ZParametrowKontrahentow()
        {
            SGTHelperCore core = Baza.NowyRdzen(out string plik);
            bool przed = core.Klienci.CzyWlaczonyAutoSymbol();
            // Sets the auto-symbol parameter directly in the table. The next call is expected to
            // read the new value, false before and true after.
            Baza.Sql(plik, "UPDATE kh_Parametr SET khp_SymbolAuto = 1");

            Assert.Equal(new[] { false, true }, new[] { przed, core.Klienci.CzyWlaczonyAutoSymbol() });
        }
    }
}
