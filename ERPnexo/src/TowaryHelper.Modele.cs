/*
 * Looks up Nexo assortment items and models by symbol, name or barcode, and builds models and
 * their variants from assortment data, all through objects fetched from Sfera on each call. The
 * lookups return the found Id, or -1 when nothing matches. PrzygotujAsorNaModele groups every
 * assortment item into an ArtoModel by formatted name, tidies each model and reports progress per
 * item. DodajAktualizujModel builds one model from a linker product's combinations, passes it to
 * UzupelnijDaneModelu, then adds each variant with DodajWariant. After every variant, the shared
 * error text erroryOperacji is read and then cleared with ResetujWarningiErrory.
 */
using System.Collections.Generic;
using System;
using InsERT.Moria.Sfera;
using System.Linq;
using InsERT.Moria.Asortymenty;
using LinkerObjects;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.ModelDanych;

namespace ERPnexo
{
    /// <summary>
    /// Helper odpowiadający za porozumiewanie się z bazą Nexo, towary, zwłaszcza warianty, ze względu na obsługę konfiguratora.
    /// </summary>
    public partial class TowaryHelper
    {
        /// <summary>
        /// Sprawdza czy Asortyment istnieje
        /// </summary>
        public int CzyIstniejeAsor(LinkerProductBase preProduct, ERozpozaj_TowaryWg rozpoznawajWnexoPo = ERozpozaj_TowaryWg.Symbol)
        {
            IAsortymenty asor = Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment asortyment = null;
            switch (rozpoznawajWnexoPo)
            {
                case ERozpozaj_TowaryWg.Symbol:
                    // The first search is case-insensitive, because both sides are lowered, and
                    // skips items in the recycle bin.
                    asortyment = asor.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == preProduct.Reference.ToLower() && a.IsInRecycleBin == false).FirstOrDefault();
                    if (asortyment == null)
                    {
                        // The fallback searches inactive items with an exact, case-sensitive
                        // symbol match and no recycle-bin condition.
                        asortyment = asor.Dane.Nieaktywne().Where(a => a.Symbol == preProduct.Reference).FirstOrDefault();
                    }
                    break;
                case ERozpozaj_TowaryWg.Nazwa:
                    asortyment = asor.Dane.Wszystkie().Where(tw => tw.Nazwa.ToLower() == preProduct.Name.ToLower() && tw.IsInRecycleBin == false).FirstOrDefault();
                    if (asortyment == null)
                    {
                        asortyment = asor.Dane.Nieaktywne().Where(a => a.Nazwa.ToLower() == preProduct.Name.ToLower()).FirstOrDefault();
                    }
                    break;
                case ERozpozaj_TowaryWg.KodKreskowy:
                    // Only the first barcode is used, and it is compared with the basic barcode of
                    // the item's basic unit of measure; a product with no barcodes throws instead
                    // of returning -1.
                    if (preProduct.BarCodes.Count > 0)
                    {
                        string barcode = preProduct.BarCodes[0];
                        asortyment = asor.Dane.Wszystkie().Where(tw => tw.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod == barcode && tw.IsInRecycleBin == false).FirstOrDefault();
                        if (asortyment == null)
                        {
                            asortyment = asor.Dane.Nieaktywne().Where(a => a.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod == barcode && a.IsInRecycleBin == false).FirstOrDefault();
                        }
                    }
                    else
                    {
                        throw new Exception("Nie można wyszukać po kodzie, ponieważ produkt nie posiada kodu EAN");
                    }

                    break;
            }
            // An enum value not handled by the switch leaves the item null, so the method returns
            // -1 rather than throwing.
            if (asortyment != null)
            {
                return asortyment.Id;
            }
            return -1;
        }

        public int CzyIstniejeModel(LinkerObjects.LinkerProductBase preProduct, ERozpozaj_TowaryWg rozpoznawajWnexoPo = ERozpozaj_TowaryWg.Symbol)
        {
            IModele modele = Sfera.PodajObiektTypu<IModele>();
            Model modelO = null;
            switch (rozpoznawajWnexoPo)
            {
                case ERozpozaj_TowaryWg.Symbol:
                    // Symbol mode compares the model's full signature, case-insensitively among
                    // all models and exactly among inactive ones.
                    modelO = modele.Dane.Wszystkie().Where(a => a.Sygnatura.PelnaSygnatura.ToLower() == preProduct.Reference.ToLower()).FirstOrDefault();
                    if (modelO == null)
                    {
                        modelO = modele.Dane.Nieaktywne().Where(a => a.Sygnatura.PelnaSygnatura == preProduct.Reference).FirstOrDefault();
                    }
                    break;
                case ERozpozaj_TowaryWg.Nazwa:
                    // Name mode compares names exactly, with case, in both searches.
                    modelO = modele.Dane.Wszystkie().Where(tw => tw.Nazwa == preProduct.Name).FirstOrDefault();
                    if (modelO == null)
                    {
                        modelO = modele.Dane.Nieaktywne().Where(a => a.Nazwa == preProduct.Name).FirstOrDefault();
                    }
                    break;
            }
            // KodKreskowy is not handled for models, so that mode always returns -1.
            if (modelO != null)
            {
                return modelO.Id;
            }
            return -1;
        }

        //     Przesyłając całą listę asortymentów Nexo zwracany jest spis Artooow (Modeli)
        /// <summary>
        /// Przesyłając całą listę asortymentów Nexo zwracany jest spis Artooow (Modeli)
        /// </summary>
        /// <returns></returns>
        public List<eLinkerSupport.ArtoModel> PrzygotujAsorNaModele()
        {
            var modele = new List<eLinkerSupport.ArtoModel>();
            IAsortymenty asortymentyDane = Sfera.PodajObiektTypu<IAsortymenty>();
            // Items are sorted by name, so the first item of each group supplies the model's
            // Symbol and Opis.
            List<Asortyment> listaTowarow = asortymentyDane.Dane.Wszystkie().OrderBy(a => a.Nazwa).ToList();
            if (listaTowarow.Count > 0)
            {
                for (int i = 0; i < listaTowarow.Count; i++)
                {
                    string nazwaAsor = FormatujNazweAsortymentu(listaTowarow[i].Nazwa);
                    try
                    {
                        // The formatted name is the grouping key, compared case-insensitively; two
                        // items whose formatted names differ only in case become variants of the
                        // same model.
                        var model = modele.Where(m => m.Nazwa.ToLower() == nazwaAsor.ToLower()).FirstOrDefault();
                        if(model == null)
                        {
                            model = new eLinkerSupport.ArtoModel();
                            model.Symbol = listaTowarow[i].Symbol;
                            model.Nazwa = nazwaAsor;
                            model.Opis = listaTowarow[i].Opis;
                            modele.Add(model);
                        }

                        model.DodajWariant(listaTowarow[i]);
                    }
                    catch (Exception ex)
                    {
                        // Any failure while grouping is rethrown with the item's symbol and name,
                        // which stops the whole pass.
                        throw new Exception("Bład podczas dodawania wariantu " + listaTowarow[i].Symbol + " " + listaTowarow[i].Nazwa  + ": " + ex.Message);
                    }
                    // Progress is reported per item as a position out of the total, so the third
                    // of 40 items reports 3 of 40.
                    this.OnPostepPracZOpisem(i + 1, listaTowarow.Count, "Analiza: " + nazwaAsor + " (" + listaTowarow[i].Symbol + ")");
                }
                for (int i = 0; i < modele.Count; i++)
                {
                    try
                    {
                        // When Uporzadkuj returns a symbol, the item with that symbol gets its
                        // online-shop flag cleared and is saved.
                        string symbol = modele[i].Uporzadkuj();
                        if (symbol != null)
                        {
                            IAsortyment asor = null;
                            // A failure to find or save the item is ignored, and the finally block
                            // still disposes whatever was opened.
                            try
                            {
                                asor = asortymentyDane.Znajdz(symbol);
                                asor.Dane.SklepInternetowy = false;
                                asor.Zapisz();
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                if (asor != null)
                                {
                                    asor.Dispose();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw new Exception("Błąd podczas porządkowania modelu " + modele[i].Symbol + " " + modele[i].Nazwa);
                    }
                    this.OnPostepPracZOpisem(i + 1, modele.Count, "Porządkowanie: " + modele[i].Nazwa + " (" + modele[i].Symbol + ")");
                }

                // Only models that still have at least one variant after tidying are returned; if
                // there are no items at all, the list comes back empty.
                modele = modele.Where(km => km.Warianty.Count > 0).ToList();
            }
            return modele;
        }

        public int DodajAktualizujModel(LinkerProduct linkTw)
        {
            IAsortymenty asortymentyDane = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
            // The main product's ErpID must match an existing item, otherwise an exception is
            // thrown before anything is written.
            Asortyment asortyment = asortymentyDane.Dane.Wszystkie().Where(a => a.Id == linkTw.ProductData.ErpID).FirstOrDefault();
            if (asortyment == null)
            {
                throw new Exception("Nie znaleziono asortymentu o id=" + linkTw.ProductData.ErpID);
            }
            var modelN = new eLinkerSupport.ArtoModel();
            modelN.Symbol = asortyment.Symbol;
            modelN.Nazwa = asortyment.Nazwa;
            modelN.Opis = asortyment.Opis;

            for (int j = 0; j < linkTw.Combinations.Count; j++)
            {
                // Every combination's ErpID must also exist; a single missing one aborts the
                // method before the model is saved.
                int idWariantu = linkTw.Combinations[j].ProductData.ErpID;
                Asortyment asorWariant = asortymentyDane.Dane.Wszystkie().Where(a => a.Id == idWariantu).FirstOrDefault();
                if (asorWariant == null)
                {
                    throw new Exception("Nie znaleziono asortymentu o id=" + idWariantu);
                }

                var wariantModelu = new eLinkerSupport.ArtoWariantModelu(idWariantu);
                wariantModelu.Symbol = asorWariant.Symbol;
                // Each feature and value from FeaturesForOrder becomes a property of the variant.
                foreach (var cecha in linkTw.Combinations[j].ProductData.FeaturesForOrder)
                {
                    wariantModelu.Wlasciwosci.Add(new eLinkerSupport.ArtoWlasciwosc(cecha.Feature, cecha.Value));
                }

                modelN.Warianty.Add(wariantModelu);
            }



            // A positive id means the model data was saved, and variants are added only in that
            // case.
            int idModelu = this.UzupelnijDaneModelu(modelN);
            if (idModelu > 0)
            {
                for (int i = 0; i < modelN.Warianty.Count; i++)
                {
                    // Decimal division keeps the fraction that integer division would lose; with 3
                    // variants the first reports 33 and the last 100.
                    int procent = (int)Decimal.Multiply(Decimal.Divide(i + 1, modelN.Warianty.Count), 100);
                    if (this.DodajWariant(modelN.Symbol, modelN.Warianty[i]))
                    {
                        if (Worker != null)
                        {
                            Worker.ReportProgress(procent, new WiadomoscLoga("Dodano wariant " + modelN.Warianty[i].Symbol, ERodzajInfo.Informacja));
                        }
                    }
                    else
                    {
                        if (Worker != null)
                        {
                            // A failed variant is logged with the errors gathered in
                            // erroryOperacji, and processing moves on to the next variant.
                            Worker.ReportProgress(procent, new WiadomoscLoga("Nie udało się dodać wariantu " + modelN.Warianty[i].Symbol + ": " + this.erroryOperacji, ERodzajInfo.Informacja));
                        }
                    }
                    // Errors are cleared after each variant so that one variant's messages do not
                    // appear in the next one's report.
                    this.ResetujWarningiErrory();
                }
            }
            else
            {
                if (Worker != null)
                {
                    // If the model was not saved, no variant is attempted, progress is reported as
                    // 1, and the non-positive id is returned.
                    Worker.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać Modelu " + modelN.Symbol + ": " + this.erroryOperacji, ERodzajInfo.Informacja));
                }
            }

            return idModelu;
        }
    }
}
