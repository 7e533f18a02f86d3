/*
 * Links shop products to Subiekt goods records and models. It also builds lists of manufacturers,
 * suppliers and features for forms. CzyIstniejeAsor looks up a product's ID and returns -1
 * whenever the lookup fails. DodajAktualizujModel reads the parent product and its combinations
 * into an ArtoModel. It then calls UzupelnijDaneModelu, which finds or creates the model by name
 * and detaches its current variants through WyczyscWariantyModelu, and then calls DodajWariant for
 * each variant to attach its features and set its ModelId. Every Towar or Kontrahent that is
 * opened is closed with Zamknij, on success or error, and progress and errors are reported through
 * Worker when it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT;
using LinkerObjects;

namespace ERPgt
{
    //klasa odpowiedzialna za operacje na towarach
    public partial class TowaryHelper
    {
        #region Metody


        #region Dodawanie/Aktualizowanie towarów i modeli

        //metoda sprawdza czy istnieje towar w ASORcie, zwraca ID towaru lub -1 w razie gdy towaru nie ma w bazie
        public int CzyIstniejeAsor(LinkerProductBase preProduct, ERozpoznajTowarWg rozpoznajWg = ERozpoznajTowarWg.Symbol)
        {
            // -1 is the "not found" value: every path that does not reach an assignment of
            // Identyfikator leaves it unchanged.
            int result = -1;
            Towar tw = null;

            try
            {
                // A rozpoznajWg value that matches no case skips the switch and also returns -1.
                switch (rozpoznajWg)
                {
                    case ERozpoznajTowarWg.Symbol:
                        // An empty reference throws on purpose, but the catch below swallows it,
                        // so the caller only sees -1 and never the message.
                        if (!Funkcje.CzyPusty(preProduct.Reference))
                        {
                            // If this lookup throws, result is not assigned, so the method returns
                            // -1.
                            tw = TwManager.WczytajTowarWg(preProduct.Reference, TowarParamWyszukEnum.gtaTowarWgSymbolu);
                            result = tw.Identyfikator;
                        }
                        else
                            throw new Exception("Nie można wyszukać towaru w Subiekcie po symbolu, ponieważ produkt w sklepie nie ma nadanego indeksu.");
                        break;

                    case ERozpoznajTowarWg.NazwaTowaru:
                        if (!Funkcje.CzyPusty(preProduct.Name))
                        {
                            // If Znajdz gives back null, reading Identyfikator throws, the
                            // exception is swallowed, and the method returns -1.
                            tw = Znajdz(preProduct.Name, ERozpoznajTowarWg.NazwaTowaru);
                            result = tw.Identyfikator;
                        }
                        else
                            throw new Exception("Nie można wyszukać towaru w Subiekcie po nazwie, ponieważ produkt w sklepie nie ma nadanej nazwy.");
                        break;

                    case ERozpoznajTowarWg.KodKreskowy:
                        // Only the first barcode is used. The Count check comes first so that an
                        // empty list never hits the indexer.
                        if (preProduct.BarCodes.Count > 0 && !Funkcje.CzyPusty(preProduct.BarCodes[0]))
                        {
                            tw = TwManager.WczytajTowarWg(preProduct.BarCodes[0], TowarParamWyszukEnum.gtaTowarWgKoduKreskowego);
                            result = tw.Identyfikator;
                        }
                        else
                            throw new Exception("Nie można wyszukać towaru w Subiekcie po kodzie kreskowym, ponieważ produkt w sklepie nie ma nadanego kodu EAN.");
                        break;

                    case ERozpoznajTowarWg.SymbolDostawcy:
                        if (!Funkcje.CzyPusty(preProduct.SupplierReference))
                        {
                            // Uses the same Znajdz helper as the name search, with the
                            // supplier-symbol mode.
                            tw = Znajdz(preProduct.SupplierReference, ERozpoznajTowarWg.SymbolDostawcy);
                            result = tw.Identyfikator;
                        }
                        else
                            throw new Exception("Nie można wyszukać towaru w Subiekcie po symbolu dostawcy, ponieważ produkt w sklepie nie ma nadanego symbolu u dostawcy.");
                        break;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Zamknij runs on every path, including when tw is still null. The resulting
                // exception is swallowed, so cleanup can never replace the result.
                try
                {
                    tw.Zamknij();
                }
                catch
                {

                }
                tw = null;
            }

            return result;
        }


        //metoda dodaje model o podanym ID do ASORta
        public int DodajAktualizujModel(LinkerProduct linkTw)
        {
            // tw holds the parent product and tw2 holds the current combination. Both are kept
            // outside the try so the outer catch can close whichever one is still open.
            Towar tw = null;
            Towar tw2 = null;
            int resultID = -1;

            try
            {
                //najpierw musimy wczytac produkt z Subiekta aby odczytać kilka danych
                try
                {
                    // The inner catch replaces whatever Wczytaj threw with a message naming the
                    // missing ErpID. The outer catch then wraps that message again.
                    tw = TwManager.Wczytaj(linkTw.ProductData.ErpID);
                }
                catch (Exception)
                {
                    throw new Exception("Nie znaleziono towaru w Subiekcie o ID=" + linkTw.ProductData.ErpID);
                }

                // The model takes the parent product's symbol, name and description. Its name is
                // later the only key used to find the model in Subiekt.
                eLinkerSupport.ArtoModel artModel = new eLinkerSupport.ArtoModel();
                artModel.Symbol = tw.Symbol;
                artModel.Nazwa = tw.Nazwa;
                artModel.Opis = tw.Opis;
                // The parent is closed as soon as its three fields are copied, so it is not held
                // open while the combinations load.
                tw.Zamknij();
                tw = null;

                //teraz przygotowujemy listę wariantów
                for (int i = 0; i < linkTw.Combinations.Count; i++)
                {
                    // Each combination has its own try. One combination that cannot be loaded is
                    // logged and skipped, and the rest of the model is still built.
                    try
                    {
                        int erpID = linkTw.Combinations[i].ProductData.ErpID;
                        
                        try
                        {
                            tw2 = TwManager.Wczytaj(erpID);
                        }
                        catch (Exception)
                        {
                            throw new Exception("Nie znaleziono w Subiekcie wariantu. Szukany symbol: " + linkTw.Combinations[i].ProductData.Reference);
                        }

                        // The variant keeps the combination's ERP ID. DodajWariant later uses it
                        // as IdAsortymentu to reload the product.
                        eLinkerSupport.ArtoWariantModelu variant = new eLinkerSupport.ArtoWariantModelu(erpID);
                        variant.Symbol = tw2.Symbol;
                        tw2.Zamknij();
                        tw2 = null;

                        // Each order feature becomes a name/value property. DodajWariant later
                        // turns these into Subiekt features on the variant product.
                        foreach (ProductFeatureForOrder item in linkTw.Combinations[i].ProductData.FeaturesForOrder)
                        {
                            variant.Wlasciwosci.Add(new eLinkerSupport.ArtoWlasciwosc(item.Feature, item.Value));
                        }

                        artModel.Warianty.Add(variant);
                    }
                    catch (Exception ex)
                    {
                        if (Worker != null)
                            Worker.ReportProgress(1, new WiadomoscLoga("Błąd przygotowywania atrybutów: " + ex.Message, ERodzajInfo.Blad));
                        continue;
                    }
                }

                // This step finds or creates the model and detaches all of its current variants.
                // Only the variants prepared above are reattached afterwards.
                resultID = UzupelnijDaneModelu(artModel);

                //wersja wielowątkowa
                if (resultID > 0 )
                {
                    // Progress is the share of variants handled so far, truncated to an integer.
                    // With 3 variants this gives 33, 66 and 100.
                    for (int i = 0; i < artModel.Warianty.Count; i++)
                    {
                        int procent = (int)(decimal.Divide(i + 1, artModel.Warianty.Count) * 100);
                        // DodajWariant reports failure by throwing, so an exception here stops the
                        // loop. The outer catch rethrows it with the model's name and reference.
                        if (DodajWariant(artModel.Nazwa, artModel.Warianty[i]))
                        {
                            if (Worker != null)
                                Worker.ReportProgress(procent, new WiadomoscLoga("Dodano wariant " + artModel.Warianty[i].Symbol, ERodzajInfo.Informacja));
                        }
                        else
                        {
                            if (Worker != null)
                                Worker.ReportProgress(procent, new WiadomoscLoga("Nie udało się dodać wariantu " + artModel.Warianty[i].Symbol, ERodzajInfo.Blad));
                        }
                    }
                }
                else
                {
                    // Reached when UzupelnijDaneModelu returns a non-positive ID, for example when
                    // the model it found has IdModeluGT of 0 or less.
                    if(Worker != null)
                        Worker.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać Modelu " + artModel.Nazwa, ERodzajInfo.Blad));
                }
            }
            catch (Exception ex)
            {
                // Both products are closed in separate try blocks. A null or already closed handle
                // throws, and that exception is ignored.
                try
                {
                    tw.Zamknij();
                }
                catch
                {

                }

                try
                {
                    tw2.Zamknij();
                }
                catch
                {

                }

                // Wraps the original message with the shop product's name and reference so the log
                // shows which product failed.
                throw new Exception("Wystąpił błąd podczas Dodawania/Aktualizowania Modelu " + linkTw.ProductData.Name + "(" + linkTw.ProductData.Reference + "): " + ex.Message);
            }

            return resultID;
        }

        public int UzupelnijDaneModelu(eLinkerSupport.ArtoModel preModel)
        {
            // Stays -1 only if no model was found. Every path where no model is found or created
            // has already thrown by the time result is read.
            int wynik = -1;

            //LINQ
            eLinkerSupport.ArtoModel result = PobierzSlownikModeli().Where(m => m.Nazwa.ToLower() == preModel.Nazwa.ToLower()).FirstOrDefault();
            // Models are matched by name with ToLower on both sides, so "Koszulka" and "KOSZULKA"
            // count as the same model.
            if (result == null)
            {
                if (UtworzModel(preModel.Nazwa))
                {
                    // The model list is fetched again after UtworzModel so that the new model's
                    // IdModeluGT can be read.
                    result = PobierzSlownikModeli().Where(m => m.Nazwa.ToLower() == preModel.Nazwa.ToLower()).FirstOrDefault();
                    if (result == null)
                    {
                        throw new Exception("Nie udało się wczytać modelu " + preModel.Nazwa + " mimo, że jego dodawanie do Subiekta nie zwróciło błędów");
                    }
                }
                else
                {
                    throw new Exception("Nie udało się dodać modelu " + preModel.Nazwa + " do Subiekta");
                }
            }

            if (result != null)
            {
                wynik = result.IdModeluGT;
            }
            
            //wyczyszczenie wariantów podanego modelu
            WyczyscWariantyModelu(result.IdModeluGT, preModel.Nazwa);
            return wynik;
        }

        public bool DodajWariant(string nazwaModelu, eLinkerSupport.ArtoWariantModelu preWariant)
        {
            // The model is looked up by name again on every call. If it is gone, for example
            // renamed or deleted after UzupelnijDaneModelu ran, the method throws.
            eLinkerSupport.ArtoModel result = PobierzSlownikModeli().Where(m => m.Nazwa.ToLower() == nazwaModelu.ToLower()).FirstOrDefault();

            if (result == null)
            {
                throw new Exception("Nie znaleziono modelu o nazwie " + nazwaModelu + " mimo, że istniał przed rozpoczęciem operacji.");
            }

            Towar tw = null;
            try
            {
                //wczytanie towaru wg ID po czym dodajemy go do wskazanego modelu
                try
                {
                    // Any load exception is ignored here. A failed load is detected by the null
                    // check that follows, which throws its own message.
                    tw = TwManager.Wczytaj(preWariant.IdAsortymentu);
                }
                catch 
                {

                }
                if(tw == null)
                {
                    throw new Exception("Nie udało się wczytać towaru o ID=" + preWariant.IdAsortymentu + " mimo, że istniał przed rozpoczęciem operacji.");
                }

                // CechyTowaru starts as the product's current attribute pairs. It is used to skip
                // pairs the product already has.
                List<ProductFeatureForOrder> CechyTowaru = PobierzAtrybutyTowaru(tw);

                for (int i = 0; i < preWariant.Wlasciwosci.Count; i++)
                {
                    // Properties with an empty name are skipped. They also skip the progress call
                    // at the end of the loop body.
                    if (preWariant.Wlasciwosci[i].NazwaWlasciwosci != "")
                    {
                        try
                        {
                            if (preWariant.Wlasciwosci[i].NazwaWlasciwosci != "" && preWariant.Wlasciwosci[i].WartoscWlasciwosci != "")
                            {
                                string nazwaAtr = preWariant.Wlasciwosci[i].NazwaWlasciwosci;
                                string wartoscAtr = preWariant.Wlasciwosci[i].WartoscWlasciwosci;
                                //jeśli towar nie ma jeszcze takiej cechy
                                if (!CechyTowaru.Any(c => c.Feature.ToLower() == nazwaAtr.ToLower() && c.Value.ToLower() == wartoscAtr.ToLower()))
                                {
                                    // The feature name joins the attribute name, the configured
                                    // separator and the value. With the separator ":" the pair
                                    // Kolor/Czerwony gives "Kolor:Czerwony".
                                    string nazwaCechy = nazwaAtr + SGTHelper.Ustawienia.Towary_SeparatorAtrybutow + wartoscAtr;
                                    // An ID below 1 means the feature does not exist yet. It is
                                    // then created and its ID is read again.
                                    int idCechy = PobierzIdCechy(nazwaCechy);
                                    if (idCechy < 1)
                                    {
                                        if (DodajCeche(nazwaCechy))
                                        {
                                            idCechy = PobierzIdCechy(nazwaCechy);
                                            if (idCechy > 0)
                                            {
                                                tw.Cechy.Dodaj(idCechy);
                                                // The pair is added to the local list so that a
                                                // later duplicate property in this variant is not
                                                // attached a second time.
                                                CechyTowaru.Add(new ProductFeatureForOrder(nazwaAtr, wartoscAtr, -1, -1));
                                            }
                                            else
                                            {
                                                if (Worker != null)
                                                    Worker.ReportProgress(1, new WiadomoscLoga("Nie udało się wczytać Cechy \"" + nazwaCechy + "\" z Subiekta mimo, że podczas jej dodawania do bazy nie wystąpił żaden błąd", ERodzajInfo.Blad));
                                            }
                                        }
                                        else
                                        {
                                            if (Worker != null)
                                                Worker.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać do Subiekta Cechy \"" + nazwaCechy + "\"", ERodzajInfo.Blad));
                                        }
                                    }
                                    else
                                    {
                                        // The feature already exists in Subiekt, so it is attached
                                        // to the product directly without being created.
                                        tw.Cechy.Dodaj(idCechy);
                                    }

                                }
                                
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Worker != null)
                                Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania Cechy do Wariantu modelu: " + ex.Message, ERodzajInfo.Blad));
                            // A failure on one property is logged and the rest continue. The
                            // continue also skips the progress report for that property.
                            continue;
                        }
                    }

                    //jeśli udostępnimy w trybie multi to używać tego
                    OnPostepPracZOpisem(i + 1, preWariant.Wlasciwosci.Count, null);
                }
                
                // Setting ModelId and saving is what links the product to the model. Feature
                // changes made above are saved by the same Zapisz call.
                tw.ModelId = result.IdModeluGT;
                tw.Zapisz();
                tw.Zamknij();
                tw = null;
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    tw.Zamknij();
                }
                catch
                {

                }

                // Any error after the product loads closes it first, then rethrows with the
                // variant symbol and the model name. The caller therefore never receives false
                // from this method.
                throw new Exception("Wystąpił błąd podczas dodawania wariantu \"" + preWariant.Symbol + "\" do Modelu \"" + nazwaModelu + "\": " + ex.Message);
            }
        }

        //metoda do czyszczenia wariantow podanego modelu
        public void WyczyscWariantyModelu(int idModelu, string nazwaModelu)
        {
            // Lists the IDs of products currently assigned to the model. Each one is detached by
            // clearing its ModelId.
            List<int> idtowarowModelu = PobierzTowaryModelu(idModelu);

            Towar twDoUsuniecia = null;

            for (int i = 0; i < idtowarowModelu.Count; i++)
            {
                //nazwa towaru przyda nam się przy raportowaniu procentu i w sytuacji nieberpieczeństwa podczas usuwania
                twDoUsuniecia = TwManager.Wczytaj(idtowarowModelu[i]);
                // Progress is the count done so far over the total, truncated. With 4 products it
                // reports 25, 50, 75 and 100.
                int procent = (int)(decimal.Divide(i + 1, idtowarowModelu.Count) * 100);
                string symbolTw = twDoUsuniecia.Symbol;

                try
                {
                    // DBNull.Value clears the model link in the database. The product itself stays
                    // in place and only leaves the model.
                    twDoUsuniecia.ModelId = DBNull.Value;
                    twDoUsuniecia.Zapisz();
                    //raportujemy procent wykonania operacji
                    if (Worker != null)
                        Worker.ReportProgress(procent, new WiadomoscLoga("Usunięto wariant " + symbolTw + " z modelu " + nazwaModelu, ERodzajInfo.Ostrzezenie));
                }
                catch (Exception ex)
                {
                    //ewentualne drobne zajście ograniczające dalszą pracę, więc zapamiętujemy wiadomość i przechodzimy do następnej iteracji pętli
                    if (Worker != null)
                        Worker.ReportProgress(procent, new WiadomoscLoga("Błąd usuwania wariantu " + symbolTw 
                            + " z modelu " + nazwaModelu + ": " + ex.Message, ERodzajInfo.Blad));
                    // The finally block still runs after this continue, so a product that failed
                    // to save is closed too.
                    continue;
                }
                finally
                {
                    try
                    {
                        // The product is closed after every iteration, on success or failure.
                        // Close errors are ignored so the loop can go on.
                        twDoUsuniecia.Zamknij();
                    }
                    catch
                    {

                    }
                    twDoUsuniecia = null;
                }
            }
        }

        
        #endregion


        #region Metody do akcji masymalizujących budowę list producentów i dostawców w formularzach

        /// <summary>
        /// Builds a list of manufacturer names from the contractor IDs that PobierzIdProducentow
        /// returns. Duplicate names are not removed here.
        /// </summary>
        public List<string> PobierzWszystkichProducentow()
        {
            //metoda zwiększona o Delegate PostepPracZOpisem aby lepiej informować o zaburzeniach w pracy demona
            
            List<string> result = new List<string>();
            List<int> idProducentow = PobierzIdProducentow();
            Kontrahent kh = null;
            try
            {
                string producent = "";
                for (int i = 0; i < idProducentow.Count; i++)
                {
                    //jeśli anulowano operację z poziomu Backgroundworkera, przerywamy
                    if (Worker != null && Worker.CancellationPending)
                    {
                        // On cancellation the method returns the names collected so far, so the
                        // result may be a partial list.
                        break;
                    }

                    // Contractors are loaded through the SGTHelper.Klienci manager, not through
                    // TwManager.
                    kh = SGTHelper.Klienci.KhManager.Wczytaj(idProducentow[i]);
                    producent = kh.Nazwa;
                    kh.Zamknij();
                    kh = null;
                    OnPostepPracZOpisem(i + 1, idProducentow.Count, "Pobieranie producentów");

                    result.Add(producent);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    kh.Zamknij();
                }
                catch
                {

                }

                if (Worker != null)
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas budowania listy producentów: " + ex.Message, ERodzajInfo.Blad));
            }
            return result;
        }

        /// <summary>
        /// Collects manufacturer names from shop data, not from Subiekt. It reads both the products
        /// and all of their combinations.
        /// </summary>
        public List<string> PobierzWszystkichProducentow(List<LinkerProduct> listaTw)
        {
            List<string> result = new List<string>();

            for (int i = 0; i < listaTw.Count; i++ )
            {
                //jeśli anulowano operację z poziomu Backgroundworkera, przerywamy
                if (Worker != null && Worker.CancellationPending)
                {
                    break;
                }
                //pomijamy puste wartości i sprawdzamy czy producent nie jest już dodany do listy
                LinkerProduct linkTw = listaTw[i];
                // Duplicates are found case-insensitively, and the first spelling seen is kept.
                // "ACME" followed by "Acme" gives only "ACME". Empty names are not added.
                if (result.Where(p => p.ToLower() == linkTw.ProductData.ManufacturerName.ToLower()).FirstOrDefault() == null &&
                    listaTw[i].ProductData.ManufacturerName != "")
                {
                    result.Add(listaTw[i].ProductData.ManufacturerName);
                }

                // Combinations are checked against the same list, so a combination whose
                // manufacturer matches its product's adds nothing.
                for (int c = 0; c < listaTw[i].Combinations.Count; c++)
                {
                    LinkerProductCombination linkComb = listaTw[i].Combinations[c];
                    if (result.Where(p => p.ToLower() == linkComb.ProductData.ManufacturerName.ToLower()).FirstOrDefault() == null &&
                        listaTw[i].Combinations[c].ProductData.ManufacturerName != "")
                    {
                        result.Add(listaTw[i].Combinations[c].ProductData.ManufacturerName);
                    }
                }

                OnPostepPracZOpisem(i + 1, listaTw.Count, "Pobieranie producentów");
            }

            return result;
        }

        /// <summary>
        /// Works the same way as the manufacturer version, using the IDs from PobierzIdDostawcow.
        /// Duplicates are kept and a single failure ends the loop.
        /// </summary>
        public List<string> PobierzWszystkichDostawcow()
        {
            //metoda zwiększona o Delegate PostepPracZOpisem aby lepiej informować o zaburzeniach w pracy demona
            List<string> result = new List<string>();
            
            List<int> idDostawcow = PobierzIdDostawcow();
            Kontrahent kh = null;
            try
            {
                for (int i = 0; i < idDostawcow.Count; i++)
        	    {
                    //jeśli anulowano operację z poziomu Backgroundworkera, przerywamy
                    if (Worker != null && Worker.CancellationPending)
                    {
                        // Cancelling returns the suppliers read so far.
                        break;
                    }

                    kh = SGTHelper.Klienci.KhManager.Wczytaj(idDostawcow[i]);
                    result.Add(kh.Nazwa);
                    kh.Zamknij();
                    kh = null;
                    OnPostepPracZOpisem(i + 1, idDostawcow.Count, "Pobieranie dostawców");
        	    }
            }
            catch (Exception ex)
            {
                // The contractor that failed is closed. A null handle throws, and that exception
                // is ignored.
                try
                {
                    kh.Zamknij();
                }
                catch
                {

                }

                if (Worker != null)
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas budowania listy dostawców: " + ex.Message, ERodzajInfo.Blad));
            }
            return result;
        }

        /// <summary>
        /// Collects distinct, non-empty supplier names from the products and their combinations,
        /// compared case-insensitively, with the first spelling kept.
        /// </summary>
        public List<string> PobierzWszystkichDostawcow(List<LinkerProduct> listaTw)
        {
            List<string> result = new List<string>();

            for (int i = 0; i < listaTw.Count; i++)
            {
                //jeśli anulowano operację z poziomu Backgroundworkera, przerywamy
                if (Worker != null && Worker.CancellationPending)
                {
                    break;
                }
                //pomijamy puste wartości i sprawdzamy czy dostawca nie jest już dodany do listy
                LinkerProduct linkTw = listaTw[i];
                // The product-level supplier is checked first, then the supplier of each
                // combination, so the order follows the order of the input list.
                if (result.Where(p => p.ToLower() == linkTw.ProductData.SupplierName.ToLower()).FirstOrDefault() == null &&
                    listaTw[i].ProductData.SupplierName != "")
                {
                    result.Add(listaTw[i].ProductData.SupplierName);
                }

                for (int c = 0; c < listaTw[i].Combinations.Count; c++)
                {
                    LinkerProductCombination linkComb = listaTw[i].Combinations[c];
                    if (result.Where(p => p.ToLower() == linkComb.ProductData.SupplierName.ToLower()).FirstOrDefault() == null &&
                        listaTw[i].Combinations[c].ProductData.SupplierName != "")
                    {
                        result.Add(listaTw[i].Combinations[c].ProductData.SupplierName);
                    }
                }

                OnPostepPracZOpisem(i + 1, listaTw.Count, "Pobieranie dostawców");
            }

            return result;
        }


        /// <summary>
        /// The result goes into the ListaWszystkichCech field, not into a return value. Callers
        /// read the field after this method finishes.
        /// </summary>
        public void PobierzWszystkieCechy(List<LinkerProduct> listaTw)
        {
            // The field is replaced with a new empty list, so features from an earlier call never
            // carry over.
            ListaWszystkichCech = null;
            ListaWszystkichCech = new List<ProductFeatureForDescription>();

            for (int i = 0; i < listaTw.Count; i++)
            {
                if (Worker != null && Worker.CancellationPending)
                {
                    break;
                }

                // Union removes duplicates using the default equality of
                // ProductFeatureForDescription. A new list is built on every merge.
                ListaWszystkichCech = ListaWszystkichCech.Union(listaTw[i].ProductData.FeaturesForDescription).ToList();

                for (int p = 0; p < listaTw[i].Combinations.Count; p++)
                {
                    // Combination features are merged into the same list, so a feature shared by a
                    // product and its combination appears only once.
                    ListaWszystkichCech = ListaWszystkichCech.Union(listaTw[i].Combinations[p].ProductData.FeaturesForDescription).ToList();
                }

                // Progress counts products, not combinations. On cancellation the field holds the
                // features merged so far.
                OnPostepPracZOpisem(i + 1, listaTw.Count, "Pobieranie cech");
            }
        }

        #endregion


        #endregion
    }


}
