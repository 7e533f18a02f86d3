/*
 * Builds a sales order document in the ERP from a shop order and saves it, and also reads back
 * existing orders. Przygotuj must run first: it resolves or creates the customer, opens a new
 * document and stores it in Zamowienie, with its item collection in pozycjeZam. The payment, item,
 * transport, amount and save methods all act on that open document. Zapisz checks for an existing
 * document with the same original number before saving, and Skasuj drops the open document.
 * Progress and log messages go out through Worker and the delegates when they are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT;
using ADODB;
using LinkerObjects;
using System.ComponentModel;

namespace ERPgt
{
    public class ZamowieniaHelper
    {
        public delegate void PostepPrac(int idx, int suma);
        /// <summary>
        /// Progress callback with an optional description; PobierzZKz30Dni calls it once per found
        /// order with a 1-based index and the total count.
        /// </summary>
        public delegate void PostepPracZOpisem(int idx, int suma, string opisOperacji = null);

        /// <summary>
        /// Named price-level codes: zero is the catalogue price and every other level is a distinct
        /// negative number.
        /// </summary>
        private enum EPoziomCen
        {
            CenaKartotekowa = 0,
            CenaOstatniejDostawy = -1,
            SredniaWazonaCenaIstniejacychDostaw = -2,
            SredniaArytmetycznaCenaIstniejącychDostaw = -3,
            CenaNajstarszejIstniejącejDostawy = -4,
            CenaNajmłodszejIstniejącejDostawy = -5,
            MinimalnaCenaIstniejącychDostaw = -6,
            MaksymalnaCenaIstniejącychDostaw = -7,
            MinimalnaCenaDstawy = -8,
            MaksymalnaCenaDostawy = -9,
            OstatniaCenaSprzedazy = -10,
            OstatniaCenaSprzedazyKontrahenta = -11,
            OstatniaCenaZakupu = -12,
            OstatniaCenaZakupuKontrahenta = -13,
            OstatniaCenaPrzychodu = -14
        }

        public PostepPrac OnPostepPrac;
        /// <summary>
        /// PobierzZKz30Dni calls this without a null check for each order it finds, so a handler
        /// must be set before that method runs.
        /// </summary>
        public PostepPracZOpisem OnPostepPracZOpisem;
        /// <summary>
        /// When set, it receives log messages through ReportProgress. Most uses check it for null
        /// first, but PobierzZKz30Dni reads CancellationPending on it directly.
        /// </summary>
        public BackgroundWorker Worker { get; set; }

        private InsERT.Subiekt Sub;
        /// <summary>
        /// ADO connection taken from the ERP database, used for the raw SQL queries in
        /// ZnajdzWgNrOryg and PobierzZKz30Dni.
        /// </summary>
        private Connection SubConn;
        public SuDokumentyManager DokManager;
        private SGTHelperCore SGTHelper;

        /// <summary>
        /// The document currently open for editing. It is null before Przygotuj, after Skasuj and
        /// after PrzypiszFlage has used it, and every item and payment method works on it.
        /// </summary>
        private SuDokument Zamowienie;
        /// <summary>
        /// Item collection of Zamowienie, captured once in Przygotuj and cleared only by Skasuj.
        /// </summary>
        private SuPozycje pozycjeZam;

        /// <summary>
        /// The session, its database connection and its document manager all come from the one
        /// shared core, so queries and documents use the same session.
        /// </summary>
        public ZamowieniaHelper(SGTHelperCore core)
        {
            SubConn = core.Sub.Baza.Polaczenie;
            Sub = core.Sub;
            DokManager = Sub.SuDokumentyManager;
            SGTHelper = core;
        }

        //otwiera tryb tworzenia dokumentu
        public void Przygotuj(LinkerOrder preZamowienie)
        {
            //dodajemy adres jako adres dostawy (wywołanie jest tutaj ze względu na okrojony dostęp w Subiekturze do metody ZnajdzAdresDostawy)
            if (preZamowienie.DeliveryAddress != null)
                preZamowienie.Customer.AddAddressDelivery(preZamowienie.DeliveryAddress);

            // The customer object passed here already carries the delivery address added above, so
            // the lookup, update or creation sees that address.
            int ID_Kontrahenta = PodajKontrahenta(preZamowienie.Customer);

            // The new document stays open in memory until Zapisz saves it or Skasuj closes it.
            Zamowienie = DokManager.DodajZK();
            pozycjeZam = Zamowienie.Pozycje;

            Zamowienie.KontrahentId = ID_Kontrahenta;

            // A configured warehouse id above zero must exist in the ERP list, otherwise
            // preparation stops with an exception. The session warehouse set here is also the one
            // Zapisz uses in its duplicate check.
            if (SGTHelper.Ustawienia.MagazynId > 0)
            {
                Magazyn magazyn = SGTHelper.Magazyny().Where(m => m.Id == SGTHelper.Ustawienia.MagazynId).FirstOrDefault();
                if (magazyn != null)
                    Sub.MagazynId = magazyn.Id;
                else
                    throw new Exception("Nie znaleziono w Subiekcie magazynu o ID " + SGTHelper.Ustawienia.MagazynId);
            }
            else if (SGTHelper.Ustawienia.MagazynId > 0)
                Sub.MagazynId = SGTHelper.Ustawienia.MagazynId;

            // A document category is set only when one is configured with an id above zero.
            if (SGTHelper.Ustawienia.KategoriaDokId > 0)
                Zamowienie.KategoriaId = SGTHelper.Ustawienia.KategoriaDokId;

            #region Daty
            // The receipt date and the delivery end date are set inside empty catches, so a value
            // the ERP rejects there is skipped. The issue date between them has no catch, so a
            // failure there stops preparation.
            try
            {
                Zamowienie.DataOtrzymania = preZamowienie.Date;
            }
            catch (Exception)
            {
            }

            Zamowienie.DataWystawienia = preZamowienie.Date;
                        
            try
            {
                Zamowienie.DataZakonczeniaDostawy = preZamowienie.Date;
            }
            catch (Exception)
            {

            }
            #endregion

            // The original number is the shop order number followed by the shop id in brackets.
            // For example, order 1234 from shop 5 gives "1234 (5)". Zapisz later looks for
            // duplicates by this exact text.
            Zamowienie.NumerOryginalny = preZamowienie.ShopOrderNumber + " (" + preZamowienie.ShopID.ToString() + ")";

            // The notes hold the customer note, the shop order number and the cart id on separate
            // lines, cut to the first 500 characters.
            string uwagi = preZamowienie.Note + Environment.NewLine + 
                           "Indeks: " + preZamowienie.ShopOrderNumber + Environment.NewLine +
                           "ID koszyka: " + preZamowienie.ShopCartID.ToString();
            Zamowienie.Uwagi = uwagi.Length > 500 ? uwagi.Substring(0, 500) : uwagi;
            // The subtitle holds only the shop id. PobierzZKz30Dni later reads it back and keeps
            // the rows whose subtitle parses as an integer.
            Zamowienie.Podtytul = preZamowienie.ShopID.ToString();

            #region Waluta
            // A currency is set only for a non-empty code other than PLN, so a null, empty or PLN
            // code leaves the document default. The code is upper-cased, and a rejected code stops
            // preparation with the ERP message appended.
            if (preZamowienie.Currency != null && preZamowienie.Currency != "" && preZamowienie.Currency != "PLN")
            {
                try
                {
                    Zamowienie.WalutaSymbol = preZamowienie.Currency.ToUpper();
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas ustawiania waluty \"" + preZamowienie.Currency.ToUpper() + "\": " + ex.Message);
                }
            }
            Zamowienie.LiczonyOdCenBrutto = true;
            #endregion

            //rezerwacja stanów
            try
            {
                // Reservation is attempted only when configured. A failure is logged and
                // preparation continues without it.
                if (SGTHelper.Ustawienia.RezerwujStanyZK)
                    Zamowienie.StatusDokumentu = InsERT.SubiektDokumentStatusEnum.gtaSubiektDokumentStatusZarezerwowany;
            }
            catch(Exception ex)
            {
                if (Worker != null)
                    Worker.ReportProgress(-1, new WiadomoscLoga("Błąd podczas ustawiania rezerwacji stanów na ZK: " + ex.Message, ERodzajInfo.Blad));
            }
        }

        /// <summary>
        /// Looks up the payment type by case-insensitive name. The payment name is appended to the
        /// notes before the match is checked, so it is added even when the exception below is then
        /// thrown.
        /// </summary>
        public void DodajFormePlatnosci(LinkerOrder preZamowienie, decimal wartoscWplacona)
        {
            //weryfikacja czy metoda płatności istnieje w Subiekcie

            #region Weryfikacja czy nazwa przypisany do zamówienia, statusu istnieje w Subiekturze

            FormaPlatnosci fp = SGTHelper.FormyPlatnosci().Where(p => p.Nazwa.ToLower() == preZamowienie.PaymentType.ToLower()).FirstOrDefault();
            #endregion

            // Appends the payment name as a new line of the notes and keeps the total within 500
            // characters. When the notes are already near that limit, the appended text is cut off
            // from the end.
            Zamowienie.Uwagi = (Zamowienie.Uwagi + Environment.NewLine + "Forma płatności: " + preZamowienie.PaymentType).Length > 500 ? 
                               (Zamowienie.Uwagi + Environment.NewLine + "Forma płatności: " + preZamowienie.PaymentType).Substring(0, 500) : 
                               Zamowienie.Uwagi + Environment.NewLine + "Forma płatności: " + preZamowienie.PaymentType;

            // The cap reads the amount due at the time of the call, so it depends on the items
            // already added. For example, a paid amount of 150.00 against 120.00 due becomes
            // 120.00.
            if (fp != null)
            {
                #region Wpłacona kwota nie może przekroczyć kwoty do zapłaty
                // Caps the paid amount at the amount due; the branches below put the capped value
                // into the chosen payment slot.
                if (wartoscWplacona > Zamowienie.KwotaDoZaplaty)
                    wartoscWplacona = Zamowienie.KwotaDoZaplaty;
                #endregion

                // Typ values 0, 1, 3, 98 and 99 select which payment slot gets the paid amount.
                // Any other Typ leaves all payment slots untouched without an error.
                if (fp.Typ == 0)// gt_TerminyPlatnosci
                {
                    // For this type, an id of zero or below leaves the credit-term id unchanged,
                    // but the amount is still set.
                    if (fp.ID > 0)
                        Zamowienie.PlatnoscKredytId = fp.ID;
                    
                    Zamowienie.PlatnoscKredytKwota = wartoscWplacona;
                }
                else if (fp.Typ == 1)// gt_FormyPlatnosci
                {
                    Zamowienie.PlatnoscKartaId = fp.ID;

                    Zamowienie.PlatnoscKartaKwota = wartoscWplacona;
                }
                else if (fp.Typ == 3) // gt_Lokaty
                {
                    Zamowienie.PlatnoscRatyId = fp.ID;
                    
                    Zamowienie.PlatnoscRatyKwota = wartoscWplacona;
                }
                else if (fp.Typ == 98) //gt_Zapłata Przelewem
                {
                    // The transfer and cash slots take only an amount; no id is set for them.
                    Zamowienie.PlatnoscPrzelewKwota = wartoscWplacona;
                }
                else if (fp.Typ == 99) //gt_Zapłata Gotówką
                {
                    Zamowienie.PlatnoscGotowkaKwota = wartoscWplacona;
                }
            }
            else
                throw new Exception("Forma płatności o nazwie " + preZamowienie.PaymentType + " nie istnieje w Subiekcie, należy ją dodać do słownika \"Płatność kartą przy sprzedaży', \"Terminy płatności\" lub \"Płatności kredytowe\".");

        }

        /// <summary>
        /// Writes the delivery address onto the customer card rather than onto the order. It loads
        /// the customer chosen in Przygotuj, switches on its delivery address, fills it and saves
        /// it. DeliveryAddress and its Country are dereferenced without null checks.
        /// </summary>
        public void DodajAdresDostawy(LinkerOrder preZamowienie)
        {
            //tryb adresu dostawy
            Kontrahent kh = SGTHelper.Klienci.KhManager.Wczytaj(Zamowienie.KontrahentId);
            kh.AdresDostawy = true;

            //ustawiamy dane
            kh.AdrDostNazwa = preZamowienie.DeliveryAddress.Name;
            // The two name lines are joined with one space into the street field.
            kh.AdrDostUlica = preZamowienie.DeliveryAddress.Name1Line + " " + preZamowienie.DeliveryAddress.Name2Line;
            kh.AdrDostKodPocztowy = preZamowienie.DeliveryAddress.PostCode;
            kh.AdrDostMiejscowosc = preZamowienie.DeliveryAddress.City;
            
            //kraj
            if (preZamowienie.DeliveryAddress.Country.ToUpper() != "POLAND" && preZamowienie.DeliveryAddress.Country.ToUpper() != "POLSKA" && preZamowienie.DeliveryAddress.Country.ToUpper() != "PL")
            {
                // For a country other than Poland (POLAND, POLSKA or PL in any case), the ERP
                // country is looked up case-insensitively by name or by EU code. When none
                // matches, a message is logged and the address is still saved without a country.
                Panstwo panstwo = SGTHelper.Panstwa().Where(p => p.Nazwa.ToUpper() == preZamowienie.DeliveryAddress.Country.ToUpper() || p.KodUE.ToUpper() == preZamowienie.DeliveryAddress.Country.ToUpper()).FirstOrDefault();
                if (panstwo != null)
                    kh.AdrDostPanstwo = panstwo.ID;
                else if (Worker != null)
                    Worker.ReportProgress(1, new WiadomoscLoga("W Subiekcie nie istnieje Państwo o nazwie \"" + preZamowienie.DeliveryAddress.Country + "\". Dodaj je do słownika Państw w Subiekcie.", ERodzajInfo.Blad));
            }

            // Saving and closing here commits the customer change on its own, separately from any
            // order save.
            kh.Zapisz();
            kh.Zamknij();
        }

        //ustawia flagę wybranego statusu bądź jego brak
        public void PrzypiszFlage(int idZam, string nazwaStatusu)
        {
            // Does nothing unless an order is open and the core allows flags. When a flag matches,
            // Zamowienie is replaced by the document loaded from idZam and set to null at the end,
            // so an order still being built is no longer held by this helper afterwards.
            if (Zamowienie != null && SGTHelper.CzyMozeUzywacFlag())
            {
                //jeżeli status do zmiany dotyczy zamówienia
                List<Flaga> flagiZK = SGTHelper.FlagiZK();

                // Status names are cut to 50 characters before the case-insensitive match, so only
                // that prefix is compared with the flag names.
                nazwaStatusu = nazwaStatusu.Length > 50 ? nazwaStatusu.Substring(0, 50) : nazwaStatusu;
                Flaga dokFlaga = flagiZK.Where(f => f.Nazwa.ToLower() == nazwaStatusu.ToLower()).FirstOrDefault();
                if (dokFlaga != null)
                {
                    //wczytujemy zamówienie do edycji
                    Zamowienie = DokManager.Wczytaj(idZam);

                    Zamowienie.FlagaNazwa = dokFlaga.Nazwa;

                    try
                    {
                        // A save failure is logged only as information, and the document is still
                        // closed in the finally block.
                        Zamowienie.Zapisz();
                    }
                    catch (Exception ex)
                    {
                        if (Worker != null)
                            Worker.ReportProgress(1, new WiadomoscLoga("Błąd przy ustawianiu flagi do zamówienia: " + ex.Message, ERodzajInfo.Informacja));
                    }
                    finally
                    {
                        try
                        {
                            // Close errors are ignored, so the field is always cleared.
                            Zamowienie.Zamknij();
                        }
                        catch
                        {
                        }

                        Zamowienie = null;
                    }
                }
                else if (Worker != null)
                    Worker.ReportProgress(1, new WiadomoscLoga("Nie znaleziono flagi o nazwie \"" + nazwaStatusu + "\". Dodaj ją do Subiekta, aby korzystać z ustawiania statusów zamówień.", ERodzajInfo.Blad));               
            }
        }
        
        /// <summary>
        /// Changes only the reservation setting of an open order; with no open order the call does
        /// nothing. Every status other than Nierezerwuj turns reservation on.
        /// </summary>
        public void UstawStatusZK(StatusyZK status)
        {
            if (Zamowienie != null)
            {
                if (status == StatusyZK.Nierezerwuj)
                    Zamowienie.Rezerwacja = false;
                else
                    Zamowienie.Rezerwacja = true;
            }
        }

        /// <summary>
        /// Adds a catalogue item by product id with the shop quantity and prices. It needs an open
        /// order and an id above zero, otherwise it throws.
        /// </summary>
        public void DodajPozycje(int idTw, LinkerOrderRow prePozycja)
        {
            if (Zamowienie != null)
            {
                if (idTw > 0)
                {
                    // The item count before adding is kept so the code can detect when the ERP
                    // adds more than one row for one product.
                    int liczbaPoz = pozycjeZam.Liczba;
                    SuPozycja pozZam = (SuPozycja)pozycjeZam.Dodaj(idTw);
                    // Equal net and gross unit prices after discount are taken as a zero-rate
                    // item, so the first zero VAT rate is assigned. For example, 10.00 net and
                    // 10.00 gross gives a zero rate.
                    if (prePozycja.UnitPriceNetto_WithDiscount == prePozycja.UnitPriceBrutto_WithDiscount)
                    {
                        StawkaVAT stawkaVAT_0 = SGTHelper.StawkiVAT().Where(s => s.Stawka == 0).First();

                        if (stawkaVAT_0 != null)
                            pozZam.VatId = stawkaVAT_0.ID;
                    }
                    

                    // Adding a product can make the ERP add more than one row (count grows by more
                    // than one). In that case the extra row after the added one gets the same
                    // quantity and both rows get half of each unit price, e.g. 20.00 net becomes
                    // 10.00 on each row.
                    if (pozycjeZam.Liczba > liczbaPoz + 1)
                    {
                        // For example, with 3 rows before adding, this reads position 5, the row
                        // after the added product at position 4.
                        SuPozycja pozCennika = (SuPozycja)pozycjeZam[liczbaPoz + 2];
                        
                        pozCennika.IloscJm = prePozycja.Quantity;
                        pozCennika.CenaNettoPrzedRabatem = Decimal.Divide(prePozycja.UnitPriceNetto_NoDiscount, 2);
                        pozCennika.CenaNettoPoRabacie = Decimal.Divide(prePozycja.UnitPriceNetto_WithDiscount, 2);
                        pozCennika.CenaBruttoPoRabacie = Decimal.Divide(prePozycja.UnitPriceBrutto_WithDiscount, 2);

                        pozZam.IloscJm = prePozycja.Quantity;
                        pozZam.CenaNettoPrzedRabatem = Decimal.Divide(prePozycja.UnitPriceNetto_NoDiscount, 2);
                        pozZam.CenaNettoPoRabacie = Decimal.Divide(prePozycja.UnitPriceNetto_WithDiscount, 2);
                        pozZam.CenaBruttoPoRabacie = Decimal.Divide(prePozycja.UnitPriceBrutto_WithDiscount, 2);
                    } 
                    else
                    {
                        // In the usual single-row case, the shop quantity and all three unit
                        // prices are copied unchanged.
                        pozZam.IloscJm = prePozycja.Quantity;
                        pozZam.CenaNettoPrzedRabatem = prePozycja.UnitPriceNetto_NoDiscount;
                        pozZam.CenaNettoPoRabacie = prePozycja.UnitPriceNetto_WithDiscount;
                        pozZam.CenaBruttoPoRabacie = prePozycja.UnitPriceBrutto_WithDiscount;
                    }
                }
                else
                    throw new Exception("Nie można dodać pozycji z id towaru = -1");
            }
            else
                throw new Exception("Nie można dodać pozycji, ponieważ zamówienie nie zostało poprawnie utworzone.");
        }

        /// <summary>
        /// Adds a one-off service row that carries its own name and description, so no product card
        /// is needed. It needs an open order, otherwise it throws.
        /// </summary>
        public void DodajPozycje_JakoUslugaJednorazowa(LinkerOrderRow prePozycja)
        {
            if (Zamowienie != null)
            {
                SuPozycja pozZam = (SuPozycja)pozycjeZam.DodajUslugeJednorazowa();

                // The name is the product reference in brackets followed by the product name, for
                // example "(AB12) Mug", cut to 50 characters. When it is cut, the full name starts
                // the description.
                string uslJednNazwa = "(" + prePozycja.Product.Reference + ") " + prePozycja.Product.Name;
                pozZam.UslJednNazwa = uslJednNazwa.Length > 50 ? uslJednNazwa.Substring(0, 50) : uslJednNazwa;
                string opisUslugi = "";
                if (uslJednNazwa.Length > 50)
                    opisUslugi = uslJednNazwa + Environment.NewLine;

                // Attribute names and values are paired by index. A pair that fails, for example
                // when the value list is shorter than the name list, is skipped without an error.
                for (int i = 0; i < prePozycja.Product.AttributeNames.Count; i++)
                {
                    try
                    {
                        opisUslugi += prePozycja.Product.AttributeNames[i] + ": " + prePozycja.Product.AttributeValues[i] + Environment.NewLine;
                    }
                    catch (Exception)
                    {

                    }
                }

                // The description is cut to 255 characters, so a long name and many attributes
                // lose their tail.
                pozZam.Opis = opisUslugi.Length > 255 ? opisUslugi.Substring(0, 255) : opisUslugi;

                // The same zero-rate rule applies as for catalogue items: equal net and gross
                // discounted prices select the first zero VAT rate.
                if (prePozycja.UnitPriceNetto_WithDiscount == prePozycja.UnitPriceBrutto_WithDiscount)
                {
                    StawkaVAT stawkaVAT_0 = SGTHelper.StawkiVAT().Where(s => s.Stawka == 0).First();

                    if (stawkaVAT_0 != null)
                        pozZam.VatId = stawkaVAT_0.ID;
                }

                pozZam.IloscJm = prePozycja.Quantity;
                pozZam.CenaNettoPrzedRabatem = prePozycja.UnitPriceNetto_NoDiscount;
                pozZam.CenaNettoPoRabacie = prePozycja.UnitPriceNetto_WithDiscount;
                pozZam.CenaBruttoPoRabacie = prePozycja.UnitPriceBrutto_WithDiscount;
            }
            else
                throw new Exception("Nie można dodać pozycji, ponieważ zamówienie nie zostało poprawnie utworzone.");
        }

        /// <summary>
        /// Overload that takes bare values. It sets the quantity and the discounted net and gross
        /// unit prices, but not the price before discount. Unlike the other overload, an id of zero
        /// or below is ignored without an error.
        /// </summary>
        public void DodajPozycje(int idTw, int ilosc, decimal cenaNettoJm, decimal cenaBruttoJm)
        {
            if (Zamowienie != null)
            {
                if (idTw > 0)
                {
                    SuPozycja pozZam = (SuPozycja)pozycjeZam.Dodaj(idTw);

                    if (cenaBruttoJm == cenaNettoJm)
                    {
                        StawkaVAT stawkaVAT_0 = SGTHelper.StawkiVAT().Where(s => s.Stawka == 0).First();

                        if (stawkaVAT_0 != null)
                            pozZam.VatId = stawkaVAT_0.ID;
                    }

                    pozZam.IloscJm = ilosc;
                    pozZam.CenaNettoPoRabacie = cenaNettoJm;
                    pozZam.CenaBruttoPoRabacie = cenaBruttoJm;
                }
            }
            else
                throw new Exception("Nie można dodać pozycji do zamówienia, ponieważ nie zostało poprawnie utworzone.");
        }

        /// <summary>
        /// Reads the item count of the open order. The collection is null before Przygotuj and
        /// after Skasuj.
        /// </summary>
        public int IlePozycji()
        {
            return pozycjeZam.Liczba;
        }

        /// <summary>
        /// Drops the open order without saving. Close errors are ignored, so both fields end up
        /// null, and later item calls throw until Przygotuj runs again.
        /// </summary>
        public void Skasuj()
        {
            try
            {
                Zamowienie.Zamknij();
            }
            catch
            { }

            Zamowienie = null;
            pozycjeZam = null;
        }

        /// <summary>
        /// Recalculates first so the totals include every item, then applies a header discount so
        /// the document value reaches the given amount. For example, items worth 110.00 and an
        /// amount of 100.00 need a 10.00 reduction.
        /// </summary>
        public void UstawKwoteDoZaplaty(decimal kwotaDoZaplaty)
        {
            Zamowienie.Przelicz();

            //ustawiamy rabat nagłówkowy tak, aby wartość dokumentu była równa kwocie do zapłaty
            Zamowienie.NadajRabatDoWartosci(kwotaDoZaplaty);
        }

        /// <summary>
        /// Returns 0 when a document with the same original number already exists on the session
        /// warehouse, the new document id on success, and -1 when saving fails. In the first and
        /// last cases, the open order is dropped through Skasuj.
        /// </summary>
        public int Zapisz(LinkerOrder preZam)
        {
            int ERPIDZamowienia = -1;
            //zapisujemy zamówienie do bazy
            try
            {
                // The search uses the session warehouse set in Przygotuj, so the same shop order
                // on another warehouse is not treated as a duplicate.
                DbRetUni istniejacyDok = ZnajdzWgNrOryg(Zamowienie.NumerOryginalny, 16, Sub.MagazynId);
                if (istniejacyDok != null)
                {
                    Magazyn mag = SGTHelper.Magazyny().Where(m => m.Id == Sub.MagazynId).FirstOrDefault();

                    if (Worker != null)
                        Worker.ReportProgress(-1, new WiadomoscLoga("Zamówienie o nr oryginalnym " + Zamowienie.NumerOryginalny + " i na magazynie " + mag.Symbol + " już istnieje w Subiekcie pod numerem: " + istniejacyDok.Numer, ERodzajInfo.Informacja));
                    Skasuj();

                    return 0;
                }
                else
                {
                    // The id is read right after the first save, once the document has been
                    // written.
                    Zamowienie.Zapisz();
                    
                    ERPIDZamowienia = Zamowienie.Identyfikator;

                    //ustawiamy flagę
                    try
                    {
                        // The second save has its own catch, so a failure there is only logged and
                        // the id from the first save is still returned.
                        Zamowienie.Zapisz();
                    }
                    catch (Exception ex)
                    {
                        if (Worker != null)
                            Worker.ReportProgress(-1, new WiadomoscLoga("Błąd podczas ustawiania flagi ze statusem: " + ex.Message, ERodzajInfo.Blad));
                    }

                    try
                    {
                        Zamowienie.Zamknij();
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {
                // Any failure above, including the first save, ends here. The document is closed
                // and cleared, and -1 is returned without the error being rethrown or logged.
                try
                {
                    Zamowienie.Zamknij();
                }
                catch
                {
                }

                Skasuj();
            }

            return ERPIDZamowienia;
        }

        /// <summary>
        /// Adds the carrier as a service row only when a carrier name is given and the net or gross
        /// cost is above zero. The service product is searched with shorter and shorter keys and is
        /// created when none is found. Any error is rethrown with a prefix.
        /// </summary>
        public void DodajUslugeTransportu(LinkerOrder preDokument)
        {
            if (!Funkcje.CzyPusty(preDokument.Carrier))
                if (preDokument.CarrierCostsNetto > 0 || preDokument.CarrierCostsBrutto > 0)
                {
                    try
                    {
                        string nazwa = preDokument.Carrier;

                        // Automatic recalculation is off while the row is added and turned back on
                        // at the end. An exception before it is turned back on leaves it off.
                        Zamowienie.AutoPrzeliczanie = false;
                        Towar uslTowar = null;
                        // The search runs by description with up to 255 characters, then by
                        // product name with up to 50, then by symbol with up to 20. Each step
                        // reuses the already shortened text, and lookup errors count as not found.
                        nazwa = nazwa.Length > 255 ? nazwa.Substring(0,255) : nazwa;

                        try
                        {
                            uslTowar = SGTHelper.Towary.Znajdz(nazwa, ERozpoznajTowarWg.Opis);
                        }
                        catch (Exception) { }
                        
                        if (uslTowar == null)
                        {
                            nazwa = nazwa.Length > 50 ? nazwa.Substring(0, 50) : nazwa;

                            try
                            {
                                uslTowar = SGTHelper.Towary.Znajdz(nazwa, ERozpoznajTowarWg.NazwaTowaru);
                            }
                            catch (Exception) { }
                        }


                        if (uslTowar == null)
                        {
                            nazwa = nazwa.Length > 20 ? nazwa.Substring(0, 20) : nazwa;

                            try
                            {
                                uslTowar = SGTHelper.Towary.Znajdz(nazwa, ERozpoznajTowarWg.Symbol);
                            }
                            catch (Exception) { }
                        }

                        // The last try uses the symbol with an "el:" prefix, again cut to 20
                        // characters. For example, a 20-character carrier name keeps only its
                        // first 17 characters after the prefix.
                        if (uslTowar == null && !nazwa.ToLower().StartsWith("el:"))
                        {
                            nazwa = "el:" + nazwa;
                            
                            nazwa = nazwa.Length > 20 ? nazwa.Substring(0, 20) : nazwa;

                            try
                            {
                                uslTowar = SGTHelper.Towary.Znajdz(nazwa, ERozpoznajTowarWg.Symbol);
                            }
                            catch (Exception) { }
                        }

                        int idTw = -1;

                        if (uslTowar == null)
                        {
                            // A new service is created from the prefixed full carrier name, the
                            // carrier name and the net cost. A success message is logged only when
                            // the returned id is above zero.
                            idTw = SGTHelper.Towary.DodajUsluge("el:" + preDokument.Carrier, preDokument.Carrier, preDokument.CarrierCostsNetto);
                            if (idTw > 0 && Worker != null)
                                Worker.ReportProgress(-1, new WiadomoscLoga("Dodano do kartoteki usługę transportu: " + preDokument.Carrier, ERodzajInfo.Sukces));
                        }
                        else
                        {
                            idTw = uslTowar.Identyfikator;
                            // The found product is closed as soon as its id is taken.
                            uslTowar.Zamknij();
                        }
                            
                        if (idTw > 0)
                        {
                            SuPozycja pozZam = (SuPozycja)pozycjeZam.Dodaj(idTw);
                            // The carrier costs set the net and gross values after discount of the
                            // row directly, not its unit prices.
                            pozZam.WartoscNettoPoRabacie = preDokument.CarrierCostsNetto;
                            pozZam.WartoscBruttoPoRabacie = preDokument.CarrierCostsBrutto;
                        }
                        else
                            throw new Exception("Nie udało się znaleźć, ani automatycznie dodać usługi transportu o nazwie - " + preDokument.Carrier);

                        // Recalculation is switched back on and run once, so the totals include
                        // the transport row.
                        Zamowienie.AutoPrzeliczanie = true;
                        Zamowienie.Przelicz();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas dodawania usługi transportu: " + ex.Message);
                    }
                }
        }

        /// <summary>
        /// Metoda jest tworzona dlatego, ponieważ we wbudowanej funkcji Subiekta zwracany jest wynik niezgodny z rzeczywistym - jest wybierany
        /// pierwszy numer bez względu na oryginalny numer (porównanie LIKE jest zbyt ogólne)
        /// </summary>
        /// <param name="numer_oryginalny"></param>
        /// <returns></returns>
        public DbRetUni ZnajdzWgNrOryg(string numer_oryginalny, int typ = 16, int idMag = 1)
        {
            // If both values keep their start values, no row was read, and null is returned.
            int foundID = -1;
            string foundNumer = "";

            try
            {
                // Single quotes are doubled so the number fits inside the SQL string literals
                // below.
                numer_oryginalny = numer_oryginalny.Replace("'", "''");

                Recordset rst = new Recordset();
                // Matches the exact original number, or the same number followed directly by text
                // in brackets. For example, "1234" matches "1234" and "1234(5)". The search is
                // limited to the given type and warehouse.
                string sql = "SELECT dok_Id, dok_NrPelny FROM dok__Dokument WHERE (dok_NrPelnyOryg = '" + numer_oryginalny + "' or dok_NrPelnyOryg like '" + numer_oryginalny + "(%)')";
                sql += " and dok_Typ = " + typ;
                sql += " and dok_MagId = " + idMag;
                rst.CursorLocation = CursorLocationEnum.adUseClient;
                rst.Open(sql, SubConn, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);

                // The loop reads only the first row and then leaves, so with several matches only
                // the first row returned by the database is used.
                while (!rst.EOF)
                {
                    foundID = (int)rst.Fields["dok_Id"].Value;
                    foundNumer = rst.Fields["dok_NrPelny"].Value.ToString();
                    break;
                }

                rst.Close();
            }
            catch (Exception)
            {

            }

            // A query error is swallowed, so it also ends in null, the same as no match.
            if (foundID == -1 && foundNumer == "")
                return null;

            return new DbRetUni(foundID, foundNumer);
        }

        /// <summary>
        /// Lists documents of type 16 with a non-empty subtitle issued in the last 30 days by the
        /// database clock. It keeps only those whose subtitle parses as an integer and returns them
        /// as orders built from that number and the ERP id. A query error leaves the list empty.
        /// </summary>
        public List<LinkerOrder> PobierzZKz30Dni()
        {
            List<LinkerOrder> preZamy = new List<LinkerOrder>();
            List<LinkerOrder> dbZamy = new List<LinkerOrder>();

            try
            {
                Recordset rst = new Recordset();
                string sql = "SELECT dok_Id, dok_NrPelny, dok_Podtytul FROM dok__Dokument WHERE dok_Typ=16 AND dok_Podtytul != '' " +
                           " AND dok_DataWyst >= DATEADD(day, -30, GETDATE())";

                rst.CursorLocation = CursorLocationEnum.adUseClient;
                rst.Open(sql, SubConn, CursorTypeEnum.adOpenForwardOnly, LockTypeEnum.adLockReadOnly, -1);

                while (!rst.EOF)
                {
                    int ID = (int)rst.Fields["dok_Id"].Value;
                    string numer = rst.Fields["dok_NrPelny"].Value.ToString();
                    string numerZewn = rst.Fields["dok_Podtytul"].Value.ToString();

                    LinkerOrder preZam = new LinkerOrder();
                    preZam.ErpID = ID;
                    preZam.ErpOrderNumber = numer;
                    preZam.ShopOrderNumber = numerZewn;
                    dbZamy.Add(preZam);

                    rst.MoveNext();
                }

                rst.Close();
            }
            catch (Exception)
            {

            }

            // Progress is reported for each row, counting from 1. The loop stops early when
            // cancellation is requested and returns the orders collected so far.
            for (int i = 0; i < dbZamy.Count; i++)
            {
                if (Worker.CancellationPending)
                    break;

                OnPostepPracZOpisem(i + 1, dbZamy.Count, "Sprawdzanie zamówień w Subiekcie");
                int id = -1;

                // Subtitles that are not whole numbers are skipped. For example, "12" is kept and
                // "12a" is dropped.
                if (Int32.TryParse(dbZamy[i].ShopOrderNumber, out id))
                {
                    LinkerOrder zam = new LinkerOrder(id, dbZamy[i].ErpID);
                    zam.ErpOrderNumber = dbZamy[i].ErpOrderNumber;
                    preZamy.Add(zam);
                }
            }

            return preZamy;
        }

        /// <summary>
        /// Returns the flag name of the document with the given id. It returns null when the flag
        /// is a database null or the document cannot be loaded, and it tries to close the document
        /// in both paths.
        /// </summary>
        public string PobierzStatusFlaga(int idZK)
        {
            SuDokument dok = null;
            string result = null;
            try
            {
                dok = DokManager.Wczytaj(idZK);
                if (!System.DBNull.Value.Equals(dok.FlagaNazwa))
                    result = dok.FlagaNazwa;

                dok.Zamknij();
            }
            catch (Exception)
            {
                try
                {
                    dok.Zamknij();
                }
                catch
                { }
            }
            
            dok = null;
            return result;
        }

        /// <summary>
        /// Resolves the customer id. A matching customer is updated with the shop data; otherwise a
        /// new customer is added, and an id below 1 counts as a failure and throws.
        /// </summary>
        private int PodajKontrahenta(LinkerCustomer preKlient)
        {
            int ID_Kontrahenta = -1;
            Kontrahent kh = SGTHelper.Klienci.Znajdz(preKlient);

            if (kh == null)
            {
                ID_Kontrahenta = SGTHelper.Klienci.Dodaj(preKlient);
                if (ID_Kontrahenta < 1)
                    throw new Exception("Wystąpił błąd podczas dodawania kontrahenta.");
            }
            else
            {
                ID_Kontrahenta = kh.Identyfikator;
                SGTHelper.Klienci.Aktualizuj(preKlient, ID_Kontrahenta);
            }

            return ID_Kontrahenta;
        }
    }
}
