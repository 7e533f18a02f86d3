/*
 * Creates and updates nexo assortment items from Linker product data, reads shop items back as
 * grouped products, and collects a model's photos. Dodaj and Aktualizuj set the unit and VAT, map
 * fields through PrzygotujDlaNexo, set the purchase price and save. They then write prices through
 * a copied list of price-list positions while the item is closed, and reopen it to add photos and
 * save again. Each public operation starts with ResetujWarningiErrory and appends failure text to
 * the shared erroryOperacji field: Dodaj and DodajUsluge throw it, and Aktualizuj returns false.
 * Progress goes through OnPostepPracZOpisem and, when a Worker is set, its cancellation flag and
 * ReportProgress.
 */
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ERPnexo
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Fills linkTw's DefaultImage and Images from the media of its nexo model, then from each
        /// combination's item, and finally passes the product to UporzadkujZdjecia. The model is
        /// searched first in Dane.Wszystkie() by full signature ignoring case. It is then searched
        /// in Dane.Nieaktywne() by exact signature. Last, it is taken from the item whose Id equals
        /// ProductData.ErpID.
        /// </summary>
        private void Pobierz_ZdjeciaModelu(LinkerProduct linkTw)
        {
            IModele modele = Sfera.PodajObiektTypu<IModele>();
            var daneModelu = modele.Dane.Wszystkie().Where(a => a.Sygnatura.PelnaSygnatura.ToLower() == linkTw.ProductData.Reference.ToLower()).FirstOrDefault();
            if (daneModelu == null)
            {
                daneModelu = modele.Dane.Nieaktywne().Where(a => a.Sygnatura.PelnaSygnatura == linkTw.ProductData.Reference).FirstOrDefault();
            }
            if (daneModelu == null)
            {
                var asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
                // The matched item's Model is taken as it is; if it is null, no model is opened
                // below.
                var asortyment = asortymenty.Dane.Wszystkie().Where(a => a.Id == linkTw.ProductData.ErpID).FirstOrDefault();
                if (asortyment != null)
                {
                    daneModelu = asortyment.Model;
                }
            }
            // With no model found there are no model photos; the combinations' own are still read.
            using (IModel model = daneModelu != null ? modele.Znajdz(daneModelu) : null)
            {
                // A limit of zero or less skips all photo work, including the combinations and
                // UporzadkujZdjecia.
                if (NexoUstawienia.Towary_ZDJECIA_MAX > 0)
                {
                    for (int i = 0; model != null && i < model.Dane.MediaDokumenty.Count; i++)
                    {
                        // && binds tighter than ||, so the loop stops on cancellation, or once
                        // Images has reached the limit and a default image is already set.
                        // Example: with a limit of 3, three images and DefaultImage null, scanning
                        // goes on so that a later main photo can still be taken.
                        if ((Worker!=null && Worker.CancellationPending) || (linkTw.ProductData.Images.Count >= NexoUstawienia.Towary_ZDJECIA_MAX) && linkTw.ProductData.DefaultImage != null)
                            break;
                        MediaDokumentElement_Model md = model.Dane.MediaDokumenty.ElementAt(i);
                        // Entries without stored content are skipped but still counted in the
                        // progress report.
                        if (md.MediaDokument != null && md.MediaDokument.DokumentZawartosc != null && md.MediaDokument.DokumentZawartosc.Dane != null)
                        {
                            // A main photo overwrites DefaultImage, so if several entries are
                            // marked main the last one wins. It never counts against the Images
                            // limit.
                            if (model.Dane.MediaDokumenty.ElementAt(i).ZdjecieGlowne)
                            {
                                linkTw.ProductData.DefaultImage = md.MediaDokument.DokumentZawartosc.Dane;
                            }
                            else if (linkTw.ProductData.Images.Count < NexoUstawienia.Towary_ZDJECIA_MAX)
                            {
                                linkTw.ProductData.Images.Add(md.MediaDokument.DokumentZawartosc.Dane);
                            }
                        }
                        OnPostepPracZOpisem(i + 1, model.Dane.MediaDokumenty.Count, "Pobieranie zdjęć modelu");
                    }
                    // Each combination fills its own ProductData from its item.
                    for (int ii = 0; ii < linkTw.Combinations.Count; ii++)
                    {
                        Pobierz_ZdjeciaAsortymentu(linkTw.Combinations[ii].ProductData);
                    }
                    UporzadkujZdjecia(linkTw);
                }
            }
        }

        /// <summary>
        /// Returns every item marked for the online shop, grouped into LinkerProducts, or null when
        /// there are none. Each item is converted with Konwertuj(id, true), and its ErpDateEdited
        /// comes from NajstarszaDataModyfikacji.
        /// </summary>
        public List<LinkerProduct> PobierzLinkerProducts_Stare()
        {


            // Sorting by Nazwa puts items of equal name next to each other. The grouping below
            // depends on this, because it compares each item only with the previous one.
            List<Asortyment> asortymenty = Sfera.PodajObiektTypu<IAsortymenty>().Dane.Wszystkie().Where(a => a.SklepInternetowy == true).OrderBy(a => a.Nazwa).ToList();
            int max = asortymenty.Count();
            if (max > 0)
            {
                List<LinkerProduct> products = new List<LinkerProduct>();
                LinkerProductBase tw = null;
                tw = Konwertuj(asortymenty[0].Id
                , true
                );
                LinkerProduct productBase = new LinkerProduct(tw);
                productBase.ProductData.ErpDateEdited = NajstarszaDataModyfikacji(asortymenty[0].Id);
                products.Add(productBase);
                if (productBase.ProductData.FeaturesForOrder.Count > 0)
                {
                    productBase.Combinations.Add(new LinkerProductCombination(productBase.ProductData));
                    productBase.ErpIdsOfCombinations.Add(productBase.ProductData.ErpID);
                }

                // The first item always starts a product, and like every new product below lists
                // itself as its first combination when it has order features. Later items with the
                // same name as the previous one join it as combinations.
                for (int i = 1; i < max; i++)
                {
                    tw = Konwertuj(asortymenty[i].Id
                , true
                );
                    // An item whose name matches the previous one but has no order features is
                    // dropped: it becomes neither a combination nor a product. Example: sorted
                    // names A, A, B, all with order features, give product A with two combinations
                    // and product B. If the second A had no features, A would hold one
                    // combination.
                    if (asortymenty[i].Nazwa == asortymenty[i - 1].Nazwa)
                    {
                        LinkerProductCombination combination = new LinkerProductCombination(tw);
                        combination.ProductData.ErpDateEdited = NajstarszaDataModyfikacji(asortymenty[i].Id);
                        if (combination.ProductData.FeaturesForOrder.Count > 0)
                        {
                            products.Last().Combinations.Add(combination);
                            products.Last().ErpIdsOfCombinations.Add(combination.ProductData.ErpID);
                        }
                    }
                    else
                    {
                        productBase = new LinkerProduct(tw);
                        productBase.ProductData.ErpDateEdited = NajstarszaDataModyfikacji(asortymenty[i].Id);
                        products.Add(productBase);
                        if (productBase.ProductData.FeaturesForOrder.Count > 0)
                        {
                            LinkerProductCombination combination = new LinkerProductCombination(productBase.ProductData);
                            products.Last().Combinations.Add(combination);
                            products.Last().ErpIdsOfCombinations.Add(combination.ProductData.ErpID);
                        }

                    }
                    // Progress is reported as i+1 of max, so the last step shows max of max; the
                    // first item gets no report.
                    OnPostepPracZOpisem(i + 1, max, null); 
                }
                return products;
            }
            else
                return null;
        }
        /// <summary>
        /// Creates a new nexo item from preTowar and returns its Id, or -1 when the final save
        /// after prices and photos fails. A failed first save, or any exception, ends in a thrown
        /// Exception carrying the accumulated erroryOperacji text.
        /// </summary>
        public int Dodaj(LinkerProductBase preTowar)
        {
            ResetujWarningiErrory();
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            IAsortyment asortyment = asortymenty.Utworz();
            // Only the service type sets Rodzaj here; other types keep what Utworz gave.
            if (preTowar.Type == ProductType.Service)
            {
                asortyment.Dane.Rodzaj = Sfera.PodajObiektTypu<IRodzajeAsortymentu>().DaneDomyslne.Usluga;
            }
            try
            {
                DodajZmienJM(asortyment, preTowar);
                DodajZmienVAT(asortyment, preTowar.TaxRate);
                PrzygotujDlaNexo(asortyment, preTowar);
                // A null or empty symbol left by PrzygotujDlaNexo is replaced by an automatic one
                // before the uniqueness check.
                if (asortyment.Dane.Symbol == null || (asortyment.Dane.Symbol != null && asortyment.Dane.Symbol == ""))
                {
                    asortyment.AutoSymbol();
                }
                int i = 1;
                string symbolBazowy = asortyment.Dane.Symbol;
                // Appends (1), (2) and so on until WyszukajPoSymbolu finds no item with the
                // symbol. While the base fits within 62 - IleCyfr(i), the suffix goes on the
                // untouched base. Example: with ABC taken, the symbol becomes ABC(1); if that is
                // taken too, ABC(2).
                while (asortymenty.Dane.WyszukajPoSymbolu(asortyment.Dane.Symbol)!=null)
                {
                    if(symbolBazowy.Length<= (62-Rozszerzenia.IleCyfr(i)))
                    {
                        asortyment.Dane.Symbol = symbolBazowy + "(" + i.ToString() + ")" ;
                        i+=1;
                    }
                    else
                    {
                        // For a longer base, the current symbol is cut to 62, 61, 60 or 59 minus
                        // IleCyfr(i), depending on the tier of i, and then gets the suffix. From i
                        // = 10000 on, no cut is made.
                        if (i<10)
                            asortyment.Dane.Symbol = asortyment.Dane.Symbol.Substring(0, (62-Rozszerzenia.IleCyfr(i)));
                        else if (i<100)
                            asortyment.Dane.Symbol = asortyment.Dane.Symbol.Substring(0, (61-Rozszerzenia.IleCyfr(i)));
                        else if (i<1000)
                            asortyment.Dane.Symbol = asortyment.Dane.Symbol.Substring(0, (60-Rozszerzenia.IleCyfr(i)));
                        else if (i<10000)
                            asortyment.Dane.Symbol = asortyment.Dane.Symbol.Substring(0, (59 - Rozszerzenia.IleCyfr(i)));
                        asortyment.Dane.Symbol = asortyment.Dane.Symbol + "(" + i.ToString() + ")";
                        i+=1;
                    }
                }
                DodajZmienCeneZakupu(asortyment, preTowar, true);
                if(asortyment.Zapisz())
                {
                    // The final symbol and the price-list positions are taken before Dispose.
                    // DodajZmienCeny then works on that list while no IAsortyment is open, and the
                    // item is reopened by symbol for photos and a second save.
                    string Symbol = asortyment.Dane.Symbol;
                    List<PozycjaCennika> Cennik = asortyment.Dane.PozycjeCennika.ToList();
                    asortyment.Dispose();
                    DodajZmienCeny(Cennik, preTowar, false);
                    asortyment = asortymenty.Znajdz(Symbol);
                    DodajZdjecia(asortyment, preTowar);
                    if (!asortyment.Zapisz())
                    {
                        asortyment.WypiszBledy();
                        // The text from Rozszerzenia.getBledy is appended after WypiszBledy, and
                        // -1 is returned without throwing.
                        erroryOperacji = erroryOperacji + Rozszerzenia.getBledy() + "\n";
                        asortyment.Dispose();
                        return -1;
                    }
                    int id = asortyment.Dane.Id;
                    asortyment.Dispose();
                    return id;
                }
                else
                {
                    
                    asortyment.WypiszBledy();
                    erroryOperacji = erroryOperacji + Rozszerzenia.getBledy() + "\n";
                    asortyment.Dispose();
                    // This throw is caught by the catch below. The catch disposes again, appends
                    // ex.Message to erroryOperacji and throws a new Exception with the add-item
                    // prefix.
                    throw new Exception(erroryOperacji);
                    
                }
           
            }
            catch (Exception ex)
            {
                if (asortyment != null)
                {
                    asortyment.Dispose();
                }
                erroryOperacji = erroryOperacji + ex.Message + "\n";
                throw new Exception("Błąd podczas dodawania asortymentu: " + erroryOperacji);
                
            }
        }

        /// <summary>
        /// Creates a service item with unit szt., the name nazwa and the given CenaEwidencyjna, and
        /// returns its Id, or -1 if the second save fails. On success, a Sukces log message goes to
        /// the Worker when one is set.
        /// </summary>
        public int DodajUsluge(string symbol, string nazwa, decimal cenaEwidencyjna = 0)
        {
            ResetujWarningiErrory();
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            IAsortyment asortyment = asortymenty.Utworz();
            asortyment.Dane.Rodzaj = Sfera.PodajObiektTypu<IRodzajeAsortymentu>().DaneDomyslne.Usluga;
            asortyment.Dane.SposobRozbiciaNaPartie = 0;
            // Kind and unit are set before the try, so an exception from them is not wrapped by
            // the catch below.
            DodajZmienJM(asortyment, "szt.");
            try
            {
                // The supplied symbol is used when it is not empty. Otherwise AutoSymbol
                // provides it.
                if (string.IsNullOrEmpty(symbol))
                {
                    asortyment.AutoSymbol();
                }
                else
                {
                    asortyment.Dane.Symbol = symbol;
                }
                int i = 1;
                string symbolBazowy = asortyment.Dane.Symbol;
                // Same suffix scheme as in Dodaj: a taken symbol X becomes X(1), X(2) and so on,
                // with the same cut for long symbols.
                while (asortymenty.Dane.WyszukajPoSymbolu(asortyment.Dane.Symbol) != null)
                {
                    if (symbolBazowy.Length <= (62 - Rozszerzenia.IleCyfr(i)))
                    {
                        asortyment.Dane.Symbol = symbolBazowy + "(" + i.ToString() + ")";
                        i += 1;
                    }
                    else
                    {
                        if (i < 10)
                            asortyment.Dane.Symbol = asortyment.Dane.Symbol.Substring(0, (62 - Rozszerzenia.IleCyfr(i)));
                        else if (i < 100)
                            asortyment.Dane.Symbol = asortyment.Dane.Symbol.Substring(0, (61 - Rozszerzenia.IleCyfr(i)));
                        else if (i < 1000)
                            asortyment.Dane.Symbol = asortyment.Dane.Symbol.Substring(0, (60 - Rozszerzenia.IleCyfr(i)));
                        else if (i < 10000)
                            asortyment.Dane.Symbol = asortyment.Dane.Symbol.Substring(0, (59 - Rozszerzenia.IleCyfr(i)));
                        asortyment.Dane.Symbol = asortyment.Dane.Symbol + "(" + i.ToString() + ")";
                        i += 1;
                    }
                } 
                asortyment.Dane.Nazwa = nazwa;   
                asortyment.Dane.CenaEwidencyjna = cenaEwidencyjna;
                // The item is saved twice in a row with nothing changed in between. A failure of
                // the first save throws, while a failure of the second returns -1.
                if(asortyment.Zapisz())
                {
                    if (!asortyment.Zapisz())
                    {
                        asortyment.WypiszBledy();
                        erroryOperacji = erroryOperacji + Rozszerzenia.getBledy() + "\n";
                        asortyment.Dispose();
                        return -1;
                    }
                    int id = asortyment.Dane.Id;
                    asortyment.Dispose();
                    if(Worker!=null)
                        Worker.ReportProgress(1, new WiadomoscLoga("Dodano usługę dostawy w nexo: " + nazwa, ERodzajInfo.Sukces));
                    return id;
                }
                else
                {
                    
                    asortyment.WypiszBledy();
                    erroryOperacji = erroryOperacji + Rozszerzenia.getBledy() + "\n";
                    asortyment.Dispose();
                    throw new Exception(erroryOperacji);
                    
                }
           
            }
            catch (Exception ex)
            {
                if (asortyment != null)
                {
                    asortyment.Dispose();
                }
                erroryOperacji = erroryOperacji + ex.Message + "\n";
                throw new Exception("Błąd podczas dodawania usługi: " + erroryOperacji);
                
            }
        }

        /// <summary>
        /// Updates the item with Id idTw from preTowar and returns true only when all three saves
        /// succeed. A missing item gives false with no message. A failed save or any exception
        /// gives false with the reason appended to erroryOperacji, and nothing is thrown.
        /// </summary>
        public bool Aktualizuj(int idTw, LinkerProductBase preTowar)
        {
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();

            ResetujWarningiErrory();
            try
            {
                // The item is searched in Dane.Wszystkie() and then in Dane.Nieaktywne(), so an
                // item found only by Nieaktywne is updated too.
                var asortymentWszystkie = asortymenty.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (asortymentWszystkie == null)
                {
                    asortymentWszystkie = asortymenty.Dane.Nieaktywne().Where(a => a.Id == idTw).FirstOrDefault();
                }

                if (asortymentWszystkie != null)
                {
                    IAsortyment asortyment = asortymenty.Znajdz(asortymentWszystkie);
                    DodajZmienJM(asortyment, preTowar);
                    DodajZmienVAT(asortyment, preTowar.TaxRate);
                    // Unit and VAT are saved on their own first; if that save fails, the method
                    // stops before any other change.
                    if (!asortyment.Zapisz())
                    {
                        asortyment.WypiszBledy();
                        erroryOperacji = erroryOperacji + Rozszerzenia.getBledy() + "\n";
                        asortyment.Dispose();
                        return false;
                    }
                    // The optional clearing runs before PrzygotujDlaNexo and DodajZdjecia, so what
                    // they add afterwards replaces the cleared features, base-unit barcodes and
                    // media instead of joining them.
                    if (NexoUstawienia.Towary_UsunCechy)
                    {
                        asortyment.Dane.Cechy.Clear();
                    }
                    if (NexoUstawienia.Towary_UsunKodyKreskowe)
                    {
                        asortyment.Dane.PodstawowaJednostkaMiaryAsortymentu.KodyKreskowe.Clear();
                    }
                    if (NexoUstawienia.Towary_UsunZdjecia)
                    {
                        asortyment.Dane.MediaDokumenty.Clear();
                    }
                    PrzygotujDlaNexo(asortyment, preTowar);


                    DodajZmienCeneZakupu(asortyment, preTowar,false);
                    if (!asortyment.Zapisz())
                    {
                        asortyment.WypiszBledy();
                        erroryOperacji = erroryOperacji + Rozszerzenia.getBledy() + "\n";
                        asortyment.Dispose();
                        return false;
                    }
                    // As in Dodaj, prices are written through a copied list of positions while the
                    // item is closed. The item is then reopened from the same data row for photos.
                    List<PozycjaCennika> Cennik = asortyment.Dane.PozycjeCennika.ToList();
                    asortyment.Dispose();
                    DodajZmienCeny(Cennik, preTowar,false);

                    asortyment = asortymenty.Znajdz(asortymentWszystkie);
                    DodajZdjecia(asortyment, preTowar);
                    try
                    {
                        // The header's change time is set from the shop's update time; any
                        // exception from the cast or the assignment is ignored, and the save still
                        // runs.
                        asortyment.Dane.Naglowek.Zmieniono = (DateTimeOffset)preTowar.ShopDateUpdated;
                    }
                    catch (Exception)
                    {
                    }

                    if (!asortyment.Zapisz())
                    {
                        asortyment.WypiszBledy();
                        erroryOperacji = erroryOperacji + Rozszerzenia.getBledy() + "\n";
                        asortyment.Dispose();
                        return false;
                    }
                    asortyment.Dispose();
                    return true;


                }
                else
                    return false;
             
            }
            catch (Exception ex)
            {
                // Unlike Dodaj, an exception becomes a false result, and its message is kept in
                // erroryOperacji.
                erroryOperacji = erroryOperacji + ex.Message + "\n";
                return false;
                
            }
        }

    }
}
