/*
 * Exercises the order helper against a fresh database core per test. Zamowienie builds one sample
 * shop order, and Utworz runs the helper steps in the order a caller does: prepare, rows, one-off
 * service, transport, address, reservation, amount, payment, save and flag. Each test then reads
 * the saved document, the customer or a helper query back. The core's settings carry the warehouse
 * and document category that Przygotuj and the saved document pick up, so they are set before
 * Przygotuj. Cases covered include a duplicate original number, a packaging row, discarding an
 * unsaved order, an unknown warehouse or payment, lookup by original number, the 30-day list and
 * status flags.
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
    public class ZamowieniaTests
    {
        /// <summary>
        /// Shop 77 with two rows: "KUB-01" at quantity 2 and "GRAW" at quantity 1, each 10 net and
        /// 12.3 gross. The saved original number is the order number followed by the shop ID in
        /// brackets, so "ABC123" becomes "ABC123 (77)".
        /// </summary>
        private static LinkerOrder Zamowienie(string numer, DateTime data)
        {
            LinkerOrder z = new LinkerOrder { ShopID = 77, ShopOrderNumber = numer, ShopCartID = 9, Date = data, Carrier = "Kurier DPD", CarrierCostsNetto = 10m,
                CarrierCostsBrutto = 12.3m, PaymentType = "Przelew", Note = "Proszę szybko", Status = "W realizacji" };
            // The customer built with ID 5 is saved under symbol "eL:5", as the creation test
            // asserts.
            z.Customer = Baza.Klient(5, "Firma", "5261040828", "biuro@firma.pl");
            // The saved delivery street joins "Długa" and "II piętro" with a space, and Name
            // becomes the delivery name "Magazyn".
            z.DeliveryAddress = new LinkerAddress("Długa", "Długa", "30-001", "Kraków", "", "1", "", "II piętro") { Name = "Magazyn", Country = "Polska" };
            z.Products.Add(new LinkerOrderRow(new LinkerProductOnOrder(1, 0, "KUB-01", "Kubek", ""), 2, 10m, 12.3m));
            z.Products.Add(new LinkerOrderRow(new LinkerProductOnOrder(2, 0, "GRAW", "Grawer", ""), 1, 10m, 12.3m));
            return z;
        }

        /// <summary>
        /// Messages the worker reports land in the passed list, which the duplicate test reads; the
        /// progress callback does nothing.
        /// </summary>
        private static ZamowieniaHelper Helper(SGTHelperCore core, List<WiadomoscLoga> log)
        {
            return new ZamowieniaHelper(core) { Worker = Baza.Pracownik(log), OnPostepPracZOpisem = (i, max, opis) => { } };
        }

        /// <summary>
        /// The order sequence as a caller runs it: two rows, a one-off service, shipping, delivery
        /// address, reservation, amount, a part paid, save and flag.
        /// </summary>
        private static int Utworz(SGTHelperCore core, LinkerOrder z, List<WiadomoscLoga> log = null, int magazyn = 1)
        {
            // A new list is used when the caller does not check messages.
            ZamowieniaHelper zam = Helper(core, log ?? new List<WiadomoscLoga>());
            // Przygotuj checks this warehouse ID and throws for one that does not exist. Category
            // 3 is read back as the document's KategoriaId.
            core.Ustawienia.MagazynId = magazyn;
            core.Ustawienia.KategoriaDokId = 3;
            // CzyIstniejeAsor returns a negative ID when the symbol is missing, so the item is
            // added only on the first call against a core and reused after that.
            int idTw = core.Towary.CzyIstniejeAsor(Baza.Produkt("KUB-01", ""));
            if (idTw < 0)
                idTw = core.Towary.Dodaj(Baza.Produkt("KUB-01", "Kubek"));
            zam.Przygotuj(z);
            zam.DodajPozycje(idTw, z.Products[0]);
            // A second row for the same item, quantity 1 at 5 net and 5 gross, built without a
            // shop row.
            zam.DodajPozycje(idTw, 1, 5m, 5m);
            zam.DodajPozycje_JakoUslugaJednorazowa(z.Products[1]);
            zam.DodajUslugeTransportu(z);
            zam.DodajAdresDostawy(z);
            zam.UstawStatusZK(StatusyZK.Rezerwuj);
            zam.UstawKwoteDoZaplaty(50m);
            zam.DodajFormePlatnosci(z, 20m);
            // Four rows: the shop row, the direct row, the one-off service and the transport
            // service. Address, reservation, amount and payment add none.
            Assert.Equal(4, zam.IlePozycji());
            // Zapisz returns 0 and logs the existing ZK number when the original number is already
            // saved; the creation test relies on this.
            int id = zam.Zapisz(z);
            // The flag is taken from the status text, and an unknown text leaves no flag.
            zam.PrzypiszFlage(id, z.Status);
            return id;
        }

        [Fact]
        public void Utworz_ZamowienieZPozycjamiTransportemIPlatnoscia()
        {
            // plik is the database file that Baza.Sql writes to directly.
            SGTHelperCore core = Baza.NowyRdzen(out string plik);
            List<WiadomoscLoga> log = new List<WiadomoscLoga>();

            int id = Utworz(core, Zamowienie("ABC123", DateTime.Now));
            SuDokument dok = core.Sub.SuDokumentyManager.Wczytaj(id);
            Kontrahent kh = core.Sub.KontrahenciManager.Wczytaj(dok.KontrahentId);
            LinkerOrder ponownie = Zamowienie("ABC123", DateTime.Now);

            Assert.True(id > 0);
            // Amount 50 comes from UstawKwoteDoZaplaty and the transfer of 20 from
            // DodajFormePlatnosci. The 4 rows come from Utworz, the reservation from
            // StatusyZK.Rezerwuj, and the subtitle is the shop ID alone.
            Assert.Equal(new object[] { 50m, 20m, 4, true, 3, "ABC123 (77)", "77", "eL:5", "Długa II piętro", "5261040828", "Magazyn" },
                new object[] { dok.KwotaDoZaplaty, dok.PlatnoscPrzelewKwota, dok.Pozycje.Liczba, dok.Rezerwacja, dok.KategoriaId, dok.NumerOryginalny, dok.Podtytul, kh.Symbol, kh.AdrDostUlica, kh.NIP, kh.AdrDostNazwa });
            // Saving the same number again stores nothing, returns ID 0, and the log names the
            // first document.
            Assert.Equal(0, Utworz(core, ponownie, log));
            Assert.Contains(log, w => w.Wiadomosc.Contains("już istnieje w Subiekcie pod numerem: ZK 1/"));
            // Inserting a second warehouse row lets MagazynId 2 pass Przygotuj, and the lookup
            // restricted to warehouse 2 finds that order.
            Baza.Sql(plik, "INSERT INTO sl_Magazyn (mag_Symbol, mag_Nazwa) VALUES ('SKL', 'Sklep')");
            int wSklepie = Utworz(core, Zamowienie("SKL1", DateTime.Now), magazyn: 2);
            Assert.Equal(wSklepie, Helper(core, log).ZnajdzWgNrOryg("SKL1 (77)", 16, 2).Id);
        }

        [Fact]
        public void DodajPozycje_DodatkowyWierszDzieliCeneNaPol()
        {
            SGTHelperCore core = Baza.NowyRdzen(out string plik);
            int idTw = core.Towary.Dodaj(Baza.Produkt("PIWO", "Piwo"));
            int idButelki = core.Towary.Dodaj(Baza.Produkt("BUT", "Butelka zwrotna"));
            // Makes the bottle the packaging of the beer item.
            Baza.Sql(plik, "UPDATE tw__Towar SET tw_IdOpakowania = " + idButelki + " WHERE tw_Id = " + idTw);
            ZamowieniaHelper zam = Helper(core, new List<WiadomoscLoga>());
            LinkerOrder z = Zamowienie("P1", DateTime.Now);
            z.Products[0].UnitPriceNetto_NoDiscount = 10m;

            zam.Przygotuj(z);
            zam.DodajPozycje(idTw, z.Products[0]);
            zam.DodajFormePlatnosci(z, 100m);
            SuDokument dok = core.Sub.SuDokumentyManager.Wczytaj(zam.Zapisz(z));

            // The packaging brings its own row, so the document has two rows, and the second row
            // has the shop row's quantity of 2.
            Assert.Equal(new[] { 2, 2 }, new[] { dok.Pozycje.Liczba, (int)((SuPozycja)dok.Pozycje[2]).IloscJm });
            // 24.6 is 2 × 12.3, the gross of the shop row alone, so the extra row does not raise
            // the amount. The 100 passed to DodajFormePlatnosci does not set it.
            Assert.Equal(24.6m, dok.KwotaDoZaplaty);
        }

        [Fact]
        public void Skasuj_PorzuconeZamowienieNieZostajeWBazie()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            ZamowieniaHelper zam = Helper(core, new List<WiadomoscLoga>());
            LinkerOrder z = Zamowienie("PORZ", DateTime.Now);

            zam.Przygotuj(z);
            zam.DodajPozycje(core.Towary.Dodaj(Baza.Produkt("KUB-01", "Kubek")), z.Products[0]);
            // Skasuj drops the unsaved document. Afterwards nothing is found by its original
            // number, and adding rows throws.
            zam.Skasuj();

            Assert.Null(zam.ZnajdzWgNrOryg("PORZ (77)"));
            Assert.Throws<Exception>(() => zam.DodajPozycje(1, z.Products[0]));
        }

        [Fact]
        public void NieznanyMagazynLubFormaPlatnosciToBlad()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            ZamowieniaHelper zam = Helper(core, new List<WiadomoscLoga>());
            LinkerOrder z = Zamowienie("X", DateTime.Now);
            z.PaymentType = "Bitcoin";
            // Warehouse 9 does not exist, so Przygotuj throws with its ID in the message; 0 is
            // accepted.
            core.Ustawienia.MagazynId = 9;
            Assert.Contains("magazynu o ID 9", Assert.Throws<Exception>(() => zam.Przygotuj(z)).Message);
            core.Ustawienia.MagazynId = 0;
            zam.Przygotuj(z);

            // The unknown payment name is reported when the payment is added, not during
            // Przygotuj.
            Assert.Contains("Bitcoin nie istnieje", Assert.Throws<Exception>(() => zam.DodajFormePlatnosci(z, 0m)).Message);
        }

        [Fact]
        public void ZnajdzWgNrOryg_NumerZamowienia()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            // The apostrophe checks that a quote in the number does not break the lookup. The
            // shorter "ABC'12 (77)" gives null, so only an exact number matches.
            int id = Utworz(core, Zamowienie("ABC'123", DateTime.Now));
            ZamowieniaHelper zam = new ZamowieniaHelper(core);

            DbRetUni dok = zam.ZnajdzWgNrOryg("ABC'123 (77)");

            // The first order of the year is numbered "ZK 1/" followed by the current year.
            Assert.Equal(new object[] { id, "ZK 1/" + DateTime.Now.Year }, new object[] { dok.Id, dok.Numer });
            Assert.Null(zam.ZnajdzWgNrOryg("ABC'12 (77)"));
        }

        [Fact]
        public void PobierzZKz30Dni_TylkoOstatnie()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            int id = Utworz(core, Zamowienie("NOWE", DateTime.Now));
            // Dated 40 days back, so it falls outside the list. Each list entry carries the shop
            // ID, the document ID and the number.
            Utworz(core, Zamowienie("STARE", DateTime.Now.AddDays(-40)));

            List<LinkerOrder> lista = Helper(core, new List<WiadomoscLoga>()).PobierzZKz30Dni();

            Assert.Equal(new[] { "77:" + id + ":ZK 1/" + DateTime.Now.Year }, lista.Select(z => z.ShopID + ":" + z.ErpID + ":" + z.ErpOrderNumber));
        }

        [Fact]
        public void PobierzStatusFlaga_FlagaUstawionaPrzyTworzeniu()
        {
            SGTHelperCore core = Baza.NowyRdzen();
            int id = Utworz(core, Zamowienie("F1", DateTime.Now));
            LinkerOrder bezFlagi = Zamowienie("F2", DateTime.Now);
            bezFlagi.Status = "Nieznany status";
            int idBezFlagi = Utworz(core, bezFlagi);
            ZamowieniaHelper zam = new ZamowieniaHelper(core);

            // A known status reads back as its text, while the unknown status and the missing ID
            // 999 both give null.
            Assert.Equal(new[] { "W realizacji", null, null }, new[] { zam.PobierzStatusFlaga(id), zam.PobierzStatusFlaga(idBezFlagi), zam.PobierzStatusFlaga(999) });
        }
    }
}
