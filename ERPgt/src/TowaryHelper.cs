/*
 * Reads goods marked for the online shop from the ERP database, turns them into LinkerProduct
 * objects, loads their photos, and creates new goods or services in the ERP. PobierzLinkerProducts
 * first builds one product per model through Pobierz_ModeleDlaSklepu and Pobierz_Model, with each
 * shop-flagged variant becoming a combination. It then adds standalone goods found by raw ADODB
 * queries over the shared connection. Pobierz_Zdjecia is a separate later step that looks photos
 * up by each product's Reference. All methods share the TwManager, the optional Worker used for
 * cancellation and log messages, and the OnPostepPracZOpisem callback, which is invoked without a
 * null check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ADODB;
using InsERT;
using LinkerObjects;
using ERPgt.eLinkerSupport;

using Microsoft.Win32;

namespace ERPgt
{
    public partial class TowaryHelper
    {
        public List<ProductFeatureForDescription> ListaWszystkichCech = new List<ProductFeatureForDescription>();
        public delegate void PostepPrac(int Postep);
        /// <summary>
        /// Progress callback taking the current step, the step count and an optional description;
        /// callers in this class sometimes pass null as the description.
        /// </summary>
        public delegate void PostepPracZOpisem(int Postep, int Maksymalny, String Opis);
        public BackgroundWorker Worker { get; set; }

        public PostepPrac OnPostepPrac;
        /// <summary>
        /// Must be assigned before PobierzLinkerProducts, Pobierz_Model or photo loading run,
        /// because these invoke it directly, unlike Worker, which is always null-checked.
        /// </summary>
        public PostepPracZOpisem OnPostepPracZOpisem;

        Subiekt Sub;
        Connection SubConn;
        public TowaryManager TwManager;

        SGTHelperCore SGTHelper;

        /// <summary>
        /// Konstruktor klasy TowaryHelper.
        /// <param name="core">Wskaźnik na zmienną z informacjami stanowiącymi konfigurację Subiekta</param>
        /// </summary>
        public TowaryHelper(SGTHelperCore core) 
        {
            // Caches the connection, the application object and its goods manager from the core so
            // every method reuses the same ERP session; the core itself is kept for access to
            // Ustawienia.
            SubConn = core.Sub.Baza.Polaczenie;
            Sub = core.Sub;
            TwManager = Sub.TowaryManager;
            SGTHelper = core;
        }

        public bool CzyDoSklepu(int idTw)
        {
            // Stays false when the good cannot be loaded or any call throws, so callers cannot
            // tell a missing or failing record from one not sent to the shop.
            bool doSklepu = false;

            try
            {
                InsERT.Towar twTemp = TwManager.Wczytaj(idTw);
                if (twTemp != null)
                {
                    doSklepu = twTemp.DoSklepuInternetowego;
                    twTemp.Zamknij();
                    twTemp = null;
                }
            }
            catch (Exception)
            {
                
            }

            return doSklepu;
        }

        /// <summary>
        /// Pobiera PID wszystkich towarów posiadających w Subiekcie flagę do wysłania na stronę
        /// </summary>
        /// <returns></returns>
        public List<int> PobierzIdWszyskichDoSklepu()
        {
            List<int> towaryList = new List<int>();
            int idTow = -1;

            try
            {
                ADODB.Recordset rsWszystkieTowary = new ADODB.RecordsetClass();
                string SQLCommand = "SELECT tw_Id, tw_SklepInternet FROM tw__Towar WHERE tw_SklepInternet = 1";
                // A client-side, static, read-only cursor loads the whole result as a snapshot, so
                // the EOF/MoveNext loop walks a fixed set of rows.
                rsWszystkieTowary.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                rsWszystkieTowary.Open(SQLCommand, SubConn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);


                while (!rsWszystkieTowary.EOF)
                {
                    idTow = ((int)rsWszystkieTowary.Fields["tw_Id"].Value);
                    towaryList.Add(idTow);

                    rsWszystkieTowary.MoveNext();
                }

                rsWszystkieTowary.Close();
            }
            catch (Exception ex)
            {
                // Any ADODB failure is rethrown with a Polish context message prepended to the
                // original message, so callers get no partial list.
                throw new Exception("Błąd podczas pobierania towarów z bazy Subiekta z parametrem \"Do sklepu internetowego\": " + ex.Message);
            }

            if (Worker != null)
                Worker.ReportProgress(1, new WiadomoscLoga("Znaleziono " + towaryList.Count + " towarów z parametrem do sklepu internetowego", ERodzajInfo.Informacja));
            return towaryList;
        }

        public List<int> PobierzIdWszyskichDoSklepuNieaktywnych()
        {
            List<int> towaryList = new List<int>();
            int idTow = -1;

            try
            {
                ADODB.Recordset rsWszystkieTowary = new ADODB.RecordsetClass();
                // Same query as above plus tw_Zablokowany = 1, so every ID it returns is also
                // among the IDs the previous method returns.
                string SQLCommand = "SELECT tw_Id, tw_SklepInternet FROM tw__Towar WHERE tw_SklepInternet = 1 AND tw_Zablokowany = 1";
                rsWszystkieTowary.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                rsWszystkieTowary.Open(SQLCommand, SubConn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly);


                while (!rsWszystkieTowary.EOF)
                {
                    idTow = ((int)rsWszystkieTowary.Fields["tw_Id"].Value);
                    towaryList.Add(idTow);

                    rsWszystkieTowary.MoveNext();
                }

                rsWszystkieTowary.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd podczas pobierania towarów z bazy Subiekta z parametrem \"Do sklepu internetowego\": " + ex.Message);
            }

            return towaryList;
        }

        public List<LinkerProduct> PobierzLinkerProducts()
        {
            List<LinkerProduct> linkerTowaryList = new List<LinkerProduct>();

            // Models are collected first because the loop below uses their references to skip
            // goods that a model already represents.
            List<LinkerProduct> linkerModelList = Pobierz_ModeleDlaSklepu();
            if(linkerModelList != null && linkerModelList.Count > 0)
                linkerTowaryList.AddRange(linkerModelList);

            List<int> towaryList = PobierzIdWszyskichDoSklepu();
            List<int> towaryNieaktywneList = PobierzIdWszyskichDoSklepuNieaktywnych();

            // Blocked goods are already among the first query's results, since both queries
            // require tw_SklepInternet = 1, so only IDs not yet in the list are appended.
            if (towaryNieaktywneList != null && towaryNieaktywneList.Count > 0)
                towaryList.AddRange(towaryNieaktywneList.Except(towaryList));

            InsERT.Towar twTemp = null;
            for (int i = 0; i < towaryList.Count; i++)
            {
                // Cancellation stops the loop but still returns what has been converted so far,
                // including all models.
                if (Worker != null && Worker.CancellationPending) break;

                try
                {
                    // Goods with a model ID are skipped because Pobierz_Model already exported
                    // them as combinations; a good whose symbol equals a model's Reference is
                    // skipped too.
                    twTemp = TwManager.Wczytaj(towaryList[i]);
                    
                    //jeżeli towar nie należy do modelu
                    if (DBNull.Value.Equals(twTemp.ModelId) && !linkerModelList.Any(m => m.ProductData.Reference == twTemp.Symbol))
                    {
                        if (Konwertuj(twTemp, false) is LinkerProductBase preTowar)
                        {
                            LinkerProduct linkTw = new LinkerProduct(preTowar);
                            // The edit date comes from OstatniaZmianaTowaru for this one ID, while
                            // models take theirs from OstatniaZmianaTowarow over all their goods.
                            linkTw.ProductData.ErpDateEdited = OstatniaZmianaTowaru(towaryList[i]);
                            linkerTowaryList.Add(linkTw);
                        }
                        else if (Worker != null)
                            Worker.ReportProgress(1, new WiadomoscLoga("Nie znaleziono asortymentu w nexo o ID=" + towaryList[i], ERodzajInfo.Blad));
                    }

                }
                catch (Exception ex)
                {
                    // A failure on one good is logged and the loop moves on, so one bad record
                    // does not abort the export.
                    if (Worker != null)
                        Worker.ReportProgress(1, new WiadomoscLoga("Błąd przy wczytywaniu towaru o ID=" + towaryList[i] + ": " + ex.Message, ERodzajInfo.Blad));
                }
                finally
                {
                    try
                    {
                        // Zamknij runs in finally inside its own try, so a null twTemp after a
                        // failed load or a failing close is swallowed and each record is released
                        // before the next.
                        twTemp.Zamknij();
                    }
                    catch { }
                    twTemp = null;
                }

                // Progress is reported after each good as a one-based position, e.g. the 3rd of 10
                // goods reports (3, 10).
                OnPostepPracZOpisem((i + 1), towaryList.Count, null);
            }

            return linkerTowaryList;
        }

        private List<LinkerProduct> Pobierz_ModeleDlaSklepu()
        {
            List<LinkerProduct> linkerModelList = new List<LinkerProduct>();

            //pobieram najpierw nazwy modeli
            List<eLinkerSupport.ArtoModel> slownikModeli = PobierzSlownikModeli();

            for (int i = 0; i < slownikModeli.Count; i++)
            {
                if (Worker != null && Worker.CancellationPending) break;

                // Progress here is zero-based and sent before the model is analysed, e.g. the
                // first of 4 models reports (0, 4).
                OnPostepPracZOpisem((i), slownikModeli.Count, "Analiza modelu " + slownikModeli[i].Nazwa);

                try
                {
                    // Pobierz_Model returns null for models with no goods or no active shop
                    // combinations, and such models are left out.
                    LinkerProduct linkTw = Pobierz_Model(slownikModeli[i]);

                    if (linkTw != null)
                    {
                        linkerModelList.Add(linkTw);
                    }
                }
                catch (Exception ex)
                {
                    if (Worker != null)
                        Worker.ReportProgress(1, new WiadomoscLoga("Błąd przy pobieraniu modelu " + slownikModeli[i].Nazwa + ": " + ex.Message, ERodzajInfo.Blad));
                }
            }

            return linkerModelList;
        }

        private LinkerProduct Pobierz_Model(ArtoModel model)
        {
            // Goods are gathered by the model's IdModeluGT; with none found the method returns
            // null at its end.
            List<int> towaryDlaModeluList = PobierzTowaryModelu(model.IdModeluGT);

            if (towaryDlaModeluList != null && towaryDlaModeluList.Count > 0)
            {
                LinkerProduct linkTw = new LinkerProduct();

                LinkerProductBase preTowar = null;
                // The first good of the model seeds the base data; its name is then replaced by
                // the model name and its edit date by the latest over all the model's goods.
                preTowar = Konwertuj(towaryDlaModeluList.First(), false);
                preTowar.Name = model.Nazwa;
                preTowar.ErpDateEdited = OstatniaZmianaTowarow(towaryDlaModeluList);

                //podłączanie zdjęć z kombinacji do tworzonego modelu
                preTowar.DefaultImage = null;
                // Base images are cleared so the model only gets photos later, when
                // Pobierz_ZdjeciaModelu loads them from each combination.
                preTowar.Images.Clear();

                linkTw.ProductData = preTowar;


                InsERT.Towar twTemp = null;
                for (int i = 0; i < towaryDlaModeluList.Count; i++)
                {
                    if (Worker != null && Worker.CancellationPending) break;

                    try
                    {
                        twTemp = TwManager.Wczytaj(towaryDlaModeluList[i]);

                        // Goods of the model that are not flagged for the shop are read but never
                        // become combinations.
                        if (twTemp.DoSklepuInternetowego)
                        {
                            LinkerProductBase preWariant = Konwertuj(twTemp, false);

                            if (preWariant != null)
                            {
                                // A variant named like the model (case-insensitive) with no order
                                // features replaces the base data and, through continue, is not
                                // added as a combination; finally still closes it, but its
                                // progress call below is skipped.
                                if (preWariant.Name.ToLower() == model.Nazwa.ToLower() && preWariant.FeaturesForOrder.Count == 0)
                                {
                                    linkTw.ProductData = preWariant;
                                    continue;
                                }
                                else if(preWariant.Name.ToLower() == model.Nazwa.ToLower())
                                {
                                    // A variant named like the model that has order features
                                    // replaces the base data and is also added as a combination
                                    // below.
                                    linkTw.ProductData = preWariant;
                                }

                                //pobieram wymiary wariantu i przypisuję je do modelu
                                try
                                {
                                    // Dimensions are copied onto the model's current base data for
                                    // every shop variant that reaches this point; failures are
                                    // ignored so a variant without dimensions is still kept.
                                    PobierzWymiary(linkTw.ProductData, twTemp);
                                }
                                catch (Exception) { }


                                LinkerProductCombination comb = new LinkerProductCombination(preWariant);
                                // Links the combination to its model through the model's
                                // IdModeluGT.
                                comb.ERP_BaseProductID = model.IdModeluGT;

                                List<ProductFeatureForOrder> atrybutyTemp = PobierzAtrybutyTowaru(twTemp);

                                for (int ii = 0; ii < atrybutyTemp.Count; ii++)
                                {
                                    if (Worker != null && Worker.CancellationPending) break;

                                    // Feature names and values are compared and stored in lower
                                    // case, so a duplicate differing only in letter case is not
                                    // added twice.
                                    string cecha = atrybutyTemp[ii].Feature.ToLower();
                                    String wartosc = atrybutyTemp[ii].Value.ToLower();

                                    //wyszukuje czy wypisane cechy nie istnieja
                                    if (comb.ProductData.FeaturesForOrder.Where(f => f.Feature.ToLower() == cecha && f.Value.ToLower() == wartosc).FirstOrDefault() == null && !Funkcje.CzyPusty(cecha) && !Funkcje.CzyPusty(wartosc))
                                    {
                                        cecha = cecha.Trim();
                                        cecha = cecha.StartsWith(" ") ? cecha.Substring(1) : cecha;

                                        wartosc = wartosc.Trim();
                                        wartosc = wartosc.StartsWith(" ") ? wartosc.Substring(1) : wartosc;

                                        comb.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder(cecha, wartosc, 1, 1));
                                    }
                                }

                                // Only active combinations are kept; ErpIdsOfCombinations and
                                // Combinations are appended together, so their entries stay in the
                                // same order.
                                if (comb.ProductData.Active)
                                {
                                    linkTw.ErpIdsOfCombinations.Add(comb.ProductData.ErpID);
                                    linkTw.Combinations.Add(comb);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors on a single variant are logged with progress -1 and the remaining
                        // variants are still processed.
                        if (Worker != null)
                            Worker.ReportProgress(-1, new WiadomoscLoga("Błąd podczas wczytywania towaru z Subiekta o ID=" + towaryDlaModeluList[i] + ": " + ex.Message, ERodzajInfo.Blad));
                    }
                    finally
                    {
                        try
                        {
                            twTemp.Zamknij();
                        }
                        catch { }
                        twTemp = null;
                    }

                    OnPostepPracZOpisem((i + 1), towaryDlaModeluList.Count, "Pobieranie wariantów modelu");
                }

                for (int i = 0; i < linkTw.Combinations.Count; i++)
                {
                    if (Worker != null && Worker.CancellationPending) break;

                    var a = linkTw.ProductData.FeaturesForDescription.Concat(linkTw.Combinations[i].ProductData.FeaturesForDescription);
                }

                // A model left with no combinations, for example because all its variants are
                // inactive, is returned as null.
                if (linkTw.Combinations.Count == 0)
                    linkTw = null;
                return linkTw;
            }


            return null;
        }

        public void Pobierz_Zdjecia(LinkerProduct linkTw)
        {
            // A product with combinations gets its photos from its combinations; a plain product
            // gets them from its own record.
            if (linkTw.Combinations.Count > 0)
            {
                Pobierz_ZdjeciaModelu(linkTw);
            }
            else
            {
                Pobierz_ZdjeciaAsortymentu(linkTw.ProductData);
            }
        }

        private void Pobierz_ZdjeciaAsortymentu(LinkerProductBase linkTw)
        {
            InsERT.Towar twTemp = null;
            try
            {
                // With Towary_ZDJECIA_MAX at zero or below, no photos are loaded and the good is
                // never opened.
                if (SGTHelper.Ustawienia.Towary_ZDJECIA_MAX > 0)
                {
                    // The good is looked up by symbol, so Reference must match the ERP symbol; if
                    // the lookup fails, the error is logged and the product keeps no new photos.
                    twTemp = TwManager.WczytajTowarWg(linkTw.Reference, InsERT.TowarParamWyszukEnum.gtaTowarWgSymbolu);

                    int nrZdjecia = 0;
                    foreach (InsERT.TwZdjecie zdjecie in twTemp.Zdjecia)
                    {
                        // The main photo does not count toward the limit, and the loop stops early
                        // only once the limit is reached and a main photo is set. With a limit of
                        // 2 and photos [a, main, b, c], it keeps a and b and stops before c; with
                        // [a, b, c, main], c is skipped and main still becomes DefaultImage.
                        if ((Worker != null && Worker.CancellationPending) || linkTw.Images.Count >= SGTHelper.Ustawienia.Towary_ZDJECIA_MAX && linkTw.DefaultImage != null) break;

                        if (zdjecie.Glowne)
                        {
                            // When several photos are marked as main, the last one wins.
                            linkTw.DefaultImage = zdjecie.Zdjecie;
                        }
                        else
                        {
                            if (linkTw.Images.Count < SGTHelper.Ustawienia.Towary_ZDJECIA_MAX)
                                linkTw.Images.Add(zdjecie.Zdjecie);
                        }

                        // Progress is measured against the good's full photo count, even when the
                        // loop stops early.
                        OnPostepPracZOpisem((nrZdjecia + 1), twTemp.Zdjecia.Liczba, "Pobieranie zdjęć asortymentu");
                        nrZdjecia++;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Worker != null)
                    Worker.ReportProgress(-1, new WiadomoscLoga("Błąd przy wczytywaniu zdjęć towaru o symbolu " + linkTw.Reference + ": " + ex.Message, ERodzajInfo.Blad));
            }
            finally
            {
                try
                {
                    twTemp.Zamknij();
                }
                catch { }
                twTemp = null;
            }
        }

        private void Pobierz_ZdjeciaModelu(LinkerProduct linkTw)
        {
            //jeżeli pobiera zdjęcia
            if (SGTHelper.Ustawienia.Towary_ZDJECIA_MAX > 0)
            {
                for (int combInd = 0; combInd < linkTw.Combinations.Count; combInd++)
                {
                    // Each combination's photos are loaded separately by its own Reference, using
                    // the same limit per combination.
                    Pobierz_ZdjeciaAsortymentu(linkTw.Combinations[combInd].ProductData);
                }

                // UporzadkujZdjecia runs only after every combination has its photos.
                UporzadkujZdjecia(linkTw);
            }
        }
        /// <summary>
        /// Dodaje towar
        /// </summary>
        /// <param name="preTowar">Wskaźnik na zmienną LinkerProduct określającą właściwości towaru.</param>
        /// <returns></returns>
        public int Dodaj(LinkerProductBase preTowar)
        {
            int idTw = -1; InsERT.Towar twTemp = null;
            try
            {
                // The kind of record created depends on the RodzajTowaru setting: a good, a set or
                // a service.
                if (SGTHelper.Ustawienia.RodzajTowaru == ERodzajTowaru.Towar)
                {
                    twTemp = TwManager.DodajTowar();
                }
                else if (SGTHelper.Ustawienia.RodzajTowaru == ERodzajTowaru.Komplet)
                    twTemp = TwManager.DodajKomplet();
                else if (SGTHelper.Ustawienia.RodzajTowaru == ERodzajTowaru.Usluga)
                {
                    twTemp = TwManager.DodajUsluge();
                }

                // Data and photos are filled in before Zapisz, and the identifier is read only
                // after the save succeeds.
                WczytajDaneTowaru(twTemp, preTowar, false);
                DodajZdjecia(twTemp, preTowar);

                twTemp.Zapisz();

                idTw = twTemp.Identyfikator;
                twTemp.Zamknij();
            }
            catch (Exception ex)
            {
                try
                {
                    twTemp.Zamknij();
                }
                catch { }
                twTemp = null;

                // On any failure the record is closed without saving, and the error is rethrown
                // with the product name and reference so the caller can tell which item failed.
                throw new Exception("Błąd podczas dodawania do Subiekta kartoteki: " + preTowar.Name + " ( " + preTowar.Reference + "): " + ex.Message);
            }

            return idTw;
        }

        public int DodajUsluge(string symbol, string nazwa, decimal cenaEwidencyjna = 0)
        {
            int idTw = -1; InsERT.Towar twTemp = null;
            try
            {
                LinkerProductBase preTowar = new LinkerProductBase();
                preTowar.Reference = symbol;
                preTowar.Name = nazwa;
                preTowar.DescriptionShort = nazwa;

                // PrzygotujDoZapisu runs before the checks below, so the symbol and name checks
                // see its result.
                PrzygotujDoZapisu(preTowar);

                twTemp = TwManager.DodajUsluge();

                // An empty symbol is allowed only when CzyWlaczonyAutoSymbol returns true, in
                // which case Symbol is left unset; a non-empty symbol is always written.
                if (Funkcje.CzyPusty(preTowar.Reference)  && !CzyWlaczonyAutoSymbol())
                {
                    throw new Exception("Tworzony towar nie może mieć pustego symbolu. Nadaj indeks temu produktowi na sklepie.");
                }
                else if(!Funkcje.CzyPusty(preTowar.Reference))
                    twTemp.Symbol = preTowar.Reference;

                if (Funkcje.CzyPusty(preTowar.Name))
                {
                    throw new Exception("Tworzony towar nie może mieć pustej nazwy. Nadaj nazwę temu produktowi na sklepie.");
                }
                else
                 twTemp.Nazwa = preTowar.Name;

                // Description, base unit and list price are optional: a failure here logs a
                // warning and the service is still saved.
                try
                {
                    twTemp.Opis = preTowar.DescriptionShort;
                    twTemp.Miary.Podstawowa = preTowar.Unity;
                    // cenaEwidencyjna defaults to 0, so a service added without a price gets a
                    // list price of 0.
                    twTemp.CenaKartotekowa = cenaEwidencyjna;
                }
                catch (Exception ex1)
                {
                    if (Worker != null)
                        Worker.ReportProgress(-1, new WiadomoscLoga("Ostrzeżenie: Nie udało się dodać wszystkich informacji o towarze: " + ex1.Message, ERodzajInfo.Ostrzezenie));
                }

                twTemp.Zapisz();

                idTw = twTemp.Identyfikator;
                twTemp.Zamknij();
            }
            catch (Exception ex)
            {
                try
                {
                    twTemp.Zamknij();
                }
                catch { }
                twTemp = null;

                // The rethrown message uses the original symbol and nazwa arguments, not the
                // values after PrzygotujDoZapisu.
                throw new Exception("Błąd podczas dodawania kartoteki usługi do Subiekta: " + nazwa + " ( " + symbol + "): " + ex.Message);
            }

            return idTw;
        }
    }
}
