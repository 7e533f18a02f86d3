/*
 * Checks the customer helper against a new session per test, because the base class builds a fresh
 * Uchwyt for each. LinkerCustomer objects with one address are saved as entities and read back.
 * The tests cover lookup by tax number, e-mail, shop ID, shop reference, name and symbol, and the
 * fields and contacts written on adding. They also cover symbol clashes, EU tax handling, updates,
 * and adding an entity by name alone.
 */
using System;
using System.Linq;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using LinkerObjects;
using Xunit;

namespace ERPnexo.Tests
{
    public class KlienciTests : Srodowisko
    {
        /// <summary>
        /// Bound to the test's Uchwyt, so Zapisany reads exactly what the helper wrote.
        /// </summary>
        private readonly KlienciHelper Klienci;

        public KlienciTests()
        {
            Klienci = new KlienciHelper(Uchwyt);
        }

        /// <summary>
        /// The street "ul. Długa" with house and flat numbers "5" and "7" is saved as the single
        /// street line "ul. Długa 5 7". The landline and mobile become two phone contacts.
        /// </summary>
        private static LinkerCustomer Klient(int shopId, string email, string nazwa, string kraj = "Polska", string nip = "")
        {
            LinkerCustomer klient = new LinkerCustomer { ShopID = shopId, Email = email };
            klient.AddAddress(new LinkerAddress("ul. Długa", "Długa", "00-950", "Warszawa", "22 111 22 33", "5", "7") { Name = nazwa, Country = kraj, PhoneMobile = "600 100 200", VAT_ID = nip });
            return klient;
        }

        private Podmiot Zapisany(int id)
        {
            // Single throws if no entity has this ID, which fails the test.
            return Uchwyt.PodajObiektTypu<IPodmioty>().Dane.Wszystkie().Single(p => p.Id == id);
        }

        [Fact]
        public void Wyszukiwanie_PoNipie_Emailu_Symbolu_Nazwie()
        {
            int firma = Klienci.Dodaj(Klient(15, "biuro@firma.pl", "Firma Sp. z o.o.", nip: "123-456-32-18"));
            int osoba = Klienci.Dodaj(Klient(16, "jan@poczta.pl", "Jan Kowalski"));
            int bezEmaila = Klienci.Dodaj(Klient(17, "", "Anna Nowak"));
            LinkerCustomer poReferencji = Klient(0, "", "Ewa Lis");
            poReferencji.ShopRef = "R-880";
            int zReferencja = Klienci.Dodaj(poReferencji);

            // A tax number with dashes matches the same digits without dashes, even under another
            // shop ID and e-mail.
            Assert.Equal(firma, Klienci.CzyIstnieje(Klient(99, "inny@x.pl", "?", nip: "1234563218")));
            // E-mail matching ignores case.
            Assert.Equal(osoba, Klienci.CzyIstnieje(Klient(99, "JAN@poczta.pl", "?")));
            // With no e-mail, the customer is found by shop ID 17. Shop ID 18 with no e-mail finds
            // nothing and gives -1.
            Assert.Equal(bezEmaila, Klienci.CzyIstnieje(Klient(17, "", "?")));
            Assert.Equal(zReferencja, Klienci.CzyIstnieje(poReferencji));
            // Name lookup ignores case.
            Assert.Equal(osoba, Klienci.CzyIstnieje("jan kowalski", ERozpoznaj_KlientowWg.Nazwa));
            // Symbol lookup uses the prefix plus the shop ID that Dodaj writes.
            Assert.Equal(firma, Klienci.CzyIstnieje("eL:15", ERozpoznaj_KlientowWg.Symbol));
            Assert.Equal(-1, Klienci.CzyIstnieje(Klient(18, "", "?")));
        }

        [Fact]
        public void Dodaj_FirmaIOsobaZAdresemTelefonemIEmailem()
        {
            LinkerCustomer osoba = Klient(16, "jan@poczta.pl", "Jan Kowalski");
            LinkerCustomer firma = Klient(15, "biuro@firma.pl", "Firma Sp. z o.o.", nip: "123-456-32-18");
            // Company and person are saved the same way, so the loop checks one set of rules for
            // both.
            firma.Type = CustomerType.Company;

            foreach (LinkerCustomer klient in new[] { osoba, firma })
            {
                Podmiot zapisany = Zapisany(Klienci.Dodaj(klient));

                Assert.Equal("eL:" + klient.ShopID, zapisany.Sygnatura.PelnaSygnatura);
                Assert.Equal((klient.Address.Name, klient.Address.Name, klient.VatID), (zapisany.NazwaSkrocona, zapisany.Firma.Nazwa, zapisany.NIP));
                Assert.Equal(("ul. Długa 5 7", "Warszawa", "00-950", "Polska"), (zapisany.AdresPodstawowy.Szczegoly.Ulica, zapisany.AdresPodstawowy.Szczegoly.Miejscowosc, zapisany.AdresPodstawowy.Szczegoly.KodPocztowy, zapisany.AdresPodstawowy.Panstwo.Nazwa));
                // Contacts come in this order: e-mail primary, mobile primary, landline not
                // primary.
                Assert.Equal(new[] { "e-mail " + klient.Email + " True", "telefon 600 100 200 True", "telefon 22 111 22 33 False" }, zapisany.Kontakty.Select(k => k.Rodzaj.Nazwa + " " + k.Wartosc + " " + k.Podstawowy));
                Assert.True(zapisany.MozliwoscNegocjacjiCeny);
                Assert.False(zapisany.PodatnikUE);
            }
        }

        [Fact]
        public void SymbolZajety_KlientUE_NowyKraj()
        {
            // Three customers share shop ID 15. The first keeps the plain symbol and the later
            // ones get "_2" and "_3"; symbol lookup still returns the first.
            int pierwszy = Klienci.Dodaj(Klient(15, "a@a.pl", "A"));
            Podmiot drugi = Zapisany(Klienci.Dodaj(Klient(15, "b@b.pl", "B", "Niemcy", "DE811")));
            Podmiot trzeci = Zapisany(Klienci.Dodaj(Klient(15, "c@c.pl", "C", "Islandia")));
            Podmiot bezNipu = Zapisany(Klienci.Dodaj(Klient(16, "d@d.pl", "D", "Niemcy", null)));

            // The foreign tax number gets the country code in front, so "DE811" becomes "DEDE811".
            // It also marks the customer as an EU taxpayer and sets a default sales transaction.
            Assert.Equal(("eL:15_2", "DEDE811", true), (drugi.Sygnatura.PelnaSygnatura, drugi.NIPUE, drugi.PodatnikUE));
            Assert.NotNull(drugi.DomyslnaTransakcjaHandlowaSprzedaz);
            // The country name is kept as sent.
            Assert.Equal(("eL:15_3", "Islandia"), (trzeci.Sygnatura.PelnaSygnatura, trzeci.AdresPodstawowy.Panstwo.Nazwa));
            Assert.Equal(pierwszy, Klienci.CzyIstnieje("eL:15", ERozpoznaj_KlientowWg.Symbol));
            // Without a tax number, an EU country gives no EU number and no EU taxpayer flag.
            Assert.Equal(("", false), (bezNipu.NIPUE, bezNipu.PodatnikUE));
        }

        [Fact]
        public void Aktualizuj_NadpisujeAdresIDodajeBrakujaceKontakty()
        {
            int id = Klienci.Dodaj(Klient(15, "jan@poczta.pl", "Jan Kowalski"));
            LinkerCustomer zmiana = Klient(15, "nowy@poczta.pl", "Jan Nowak");
            zmiana.Address.City = "Kraków";
            // An empty landline in the update does not remove the existing one, so two phone
            // contacts remain.
            zmiana.Address.Phone = "";

            Assert.True(Klienci.Aktualizuj(id, zmiana));

            Podmiot zapisany = Zapisany(id);
            Assert.Equal(("Jan Nowak", "Kraków"), (zapisany.NazwaSkrocona, zapisany.AdresPodstawowy.Szczegoly.Miejscowosc));
            // The old e-mail stays primary and the new one is added as a non-primary contact.
            // Lookup by the changed data still finds this ID.
            Assert.Equal(new[] { "jan@poczta.pl True", "nowy@poczta.pl False" }, zapisany.Kontakty.Where(k => k.Rodzaj.Nazwa == "e-mail").Select(k => k.Wartosc + " " + k.Podstawowy));
            Assert.Equal(2, zapisany.Kontakty.Count(k => k.Rodzaj.Nazwa == "telefon"));
            Assert.Equal(id, Klienci.CzyIstnieje(zmiana));
            // A postcode of this form makes Aktualizuj return false instead of throwing.
            zmiana.Address.PostCode = "61-001-0001";
            Assert.False(Klienci.Aktualizuj(id, zmiana));
        }

        [Fact]
        public void DodajPodmiot_PoNazwie_PustaNazwaOdrzucona()
        {
            // A name over 64 characters is cut to 64 for the symbol, and the name lookup finds the
            // entity by its saved short name.
            Podmiot producent = Klienci.DodajPodmiot("Zakłady Porcelany " + new string('X', 70));

            Assert.True(producent.Id > 0);
            Assert.Equal(64, producent.Sygnatura.PelnaSygnatura.Length);
            Assert.Equal(producent.Id, Klienci.CzyIstnieje(producent.NazwaSkrocona, ERozpoznaj_KlientowWg.Nazwa));
            // An empty name throws with the required-field message.
            Exception pusta = Assert.Throws<Exception>(() => Klienci.DodajPodmiot(""));
            Assert.Equal("Podmiot: pole Sygnatura jest wymagane.", pusta.Message);
            // Updating a missing ID returns false.
            Assert.False(Klienci.Aktualizuj(404, Klient(1, "", "X")));
        }
    }
}
