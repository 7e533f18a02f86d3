/*
 * Reads shop-flagged products from the nexo ERP through a Sfera handle and turns them into Linker
 * product objects for an online shop. PobierzLinkerProducts drives the main path: it first builds
 * one product per model, with that model's variants as combinations, and then adds standalone
 * assortments that belong to no model, converting each through Konwertuj. Images are loaded
 * afterwards by a separate Pobierz_Zdjecia call. Progress goes to the OnPostepPracZOpisem
 * delegate, and log messages and cancellation go through the optional Worker. Every lookup opens
 * fresh business objects from the same Sfera handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using InsERT;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.Asortymenty;
using LinkerObjects;
using InsERT.Moria.ModelDanych;

namespace ERPnexo
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Session handle to the nexo database; every query and every Znajdz in this class goes
        /// through it.
        /// </summary>
        private InsERT.Moria.Sfera.Uchwyt Sfera;

        public string erroryOperacji;
        public string warningiOperacji;

        private DateTime NajstarszaData = new DateTime(1900, 01, 01);
        public List<LinkerObjects.ProductFeatureForDescription> ListaWszystkichCech = new List<ProductFeatureForDescription>();

        /// <summary>
        /// Optional; when null, no log messages are sent and cancellation is never checked, so the
        /// loops run to the end.
        /// </summary>
        public BackgroundWorker Worker { get; set; }

        public TowaryHelper(InsERT.Moria.Sfera.Uchwyt sfera)
        {
            Sfera = sfera;
            // NexoHelper.Klienci is static shared state, so each new TowaryHelper replaces it with
            // a helper bound to this handle.
            NexoHelper.Klienci = new KlienciHelper(sfera);
            erroryOperacji = "";
            warningiOperacji = "";
        }

        /// <summary>
        /// Clears both message strings so the next operation starts with empty text.
        /// </summary>
        public void ResetujWarningiErrory()
        {
            warningiOperacji = "";
            erroryOperacji = "";
        }

        /// <summary>
        /// Returns the assortment's shop flag. It also returns false when the id is not found or
        /// the query throws, so false does not tell these cases apart.
        /// </summary>
        public bool CzyDoSklepu(int idTw)
        {
            InsERT.Moria.Asortymenty.IAsortymenty asortymenty = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
            try
            {
                var asort = asortymenty.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (asort != null)
                {
                    return asort.SklepInternetowy;
                }
            }
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// Pobiera wszytkie towary (wszytkie to asortyment + jego warianty) do sklepu
        /// </summary>
        public List<int> PobierzIdWszyskichDoSklepu()
        {
            // Only Wszystkie() is queried here, while PobierzLinkerProducts also appends
            // Nieaktywne(), so the two can report different sets.
            List<int> ids = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>().Dane.Wszystkie().Where(a => a.SklepInternetowy == true).Select(a => a.Id).ToList();

            if (Worker != null)
                Worker.ReportProgress(1, new WiadomoscLoga("Wczytano " + ids.Count + " towarów z NEXO", ERodzajInfo.Informacja));

            return ids;
        }

        public List<LinkerObjects.LinkerProduct> PobierzLinkerProducts()
        {
            List<LinkerObjects.LinkerProduct> lista = new List<LinkerObjects.LinkerProduct>();
            // Models are collected first because the loop below uses their references to skip
            // assortments already covered by a model.
            var listaModeli = Pobierz_ModeleDlaSklepu();

            if (listaModeli != null && listaModeli.Count > 0)
            {
                lista.AddRange(listaModeli);
            }

            InsERT.Moria.Asortymenty.IAsortymenty asortymenty = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
            List<InsERT.Moria.ModelDanych.Asortyment> asortymentiList = asortymenty.Dane.Wszystkie().Where(a => a.SklepInternetowy == true).OrderBy(a => a.Nazwa).ToList();

            // Active items are sorted by name, and inactive ones are sorted separately and
            // appended, so the order is all active A–Z followed by all inactive A–Z.
            List<InsERT.Moria.ModelDanych.Asortyment> nieaktywneDoSklepu = asortymenty.Dane.Nieaktywne().Where(a => a.SklepInternetowy == true).OrderBy(a => a.Nazwa).ToList();
            if (nieaktywneDoSklepu != null && nieaktywneDoSklepu.Count > 0)
            {
                asortymentiList.AddRange(nieaktywneDoSklepu);
            }

            for (int i = 0; i < asortymentiList.Count; i++)
            {
                if (Worker != null && Worker.CancellationPending)
                    break;

                // An assortment is converted on its own only if it has no Model and no model
                // product already uses its Symbol as Reference; this keeps a product from being
                // sent both as a model and as a standalone item.
                if (asortymentiList[i].Model == null && !listaModeli.Any(m => m.ProductData.Reference == asortymentiList[i].Symbol))
                {
                    LinkerProductBase linkTw = null;
                    linkTw = Konwertuj(asortymentiList[i].Id, false);

                    if (linkTw != null)
                    {
                        LinkerProduct linkProdukt = new LinkerProduct(linkTw);
                        // Overwrites whatever edit date Konwertuj set with the value computed by
                        // NajstarszaDataModyfikacji for the same id.
                        linkProdukt.ProductData.ErpDateEdited = NajstarszaDataModyfikacji(asortymentiList[i].Id);

                        lista.Add(linkProdukt);
                    }
                    else
                    {
                        if (Worker != null)
                            Worker.ReportProgress(1, new WiadomoscLoga("Nie znaleziono asortymentu w nexo o ID=" + asortymentiList[i].Id, ERodzajInfo.Ostrzezenie));
                    }
                }
                // Counts every entry, skipped ones included, so progress reaches total/total. The
                // delegate is invoked without a null check and must be assigned before this method
                // runs.
                OnPostepPracZOpisem(i + 1, asortymentiList.Count, null);
            }
            return lista;
        }

        public TowaryHelper.PostepPrac OnPostepPrac;
        /// <summary>
        /// Progress callback taking (done, total, description); the loops in this class call it
        /// directly, so callers assign it before starting.
        /// </summary>
        public TowaryHelper.PostepPracZOpisem OnPostepPracZOpisem;

        private List<LinkerObjects.LinkerProduct> Pobierz_ModeleDlaSklepu()
        {
            List<LinkerObjects.LinkerProduct> list = new List<LinkerObjects.LinkerProduct>();
            var modele = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IModele>().Dane.Wszystkie().ToList();

            for (int i = 0; i < modele.Count; i++)
            {
                if (Worker != null && Worker.CancellationPending) break;
                // Reports i rather than i+1, so the first model shows as 0 of N.
                OnPostepPracZOpisem(i, modele.Count, "Analiza modelu " + modele[i].Nazwa);

                try
                {
                    LinkerObjects.LinkerProduct linkTw = Pobierz_Model(modele[i]);

                    if (linkTw != null)
                    {
                        list.Add(linkTw);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one model is logged as a warning and that model is left out,
                    // while the loop continues with the next.
                    if (Worker != null)
                        Worker.ReportProgress(1, new WiadomoscLoga("Błąd przy pobieraniu modelu " + modele[i].Sygnatura.PelnaSygnatura + " " + modele[i].Nazwa + ": " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }

            return list;
        }

        private LinkerObjects.LinkerProduct Pobierz_Model(InsERT.Moria.ModelDanych.Model model)
        {
            InsERT.Moria.Asortymenty.IModele modele = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IModele>();

            // The model object is disposed when the block ends, including the early return paths.
            using (InsERT.Moria.Asortymenty.IModel modelI = modele.Znajdz(model))
            {
                if (modelI.Dane.Asortymenty != null && modelI.Dane.Asortymenty.Count > 0)
                {
                    LinkerObjects.LinkerProduct linkTw = new LinkerObjects.LinkerProduct();

                    LinkerObjects.LinkerProductBase linkTwBaseModel = null;

                    //Jeżeli mamy wariant z tą samą nazwą co model, to bierzemy wariant jako model bazowy, bo inaczej sklep wyświetla złą cenę
                    var wariantZtaSamaNazwa = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>().Dane.Wszystkie().Where(a => a.Symbol == modelI.Dane.Sygnatura.PelnaSygnatura).FirstOrDefault();
                    if (wariantZtaSamaNazwa != null)
                    {
                        linkTwBaseModel = Konwertuj(wariantZtaSamaNazwa, false);
                    }
                    else
                    {
                        // With no variant matching the model signature, the first variant supplies
                        // the base data; its reference, name and description are then overwritten
                        // with the model's values.
                        linkTwBaseModel = Konwertuj(modelI.Dane.Asortymenty.First(), false);
                    }

                    // The model signature becomes the product reference, and PobierzLinkerProducts
                    // matches standalone assortment symbols against it.
                    linkTwBaseModel.Reference = modelI.Dane.Sygnatura.PelnaSygnatura;
                    linkTwBaseModel.Name = modelI.Dane.Nazwa;
                    if (modelI.Dane.Opis != null)
                    {
                        if (NexoUstawienia.Towary_ZnacznikNowejLinii)
                            linkTwBaseModel.DescriptionShort = modelI.Dane.Opis.Replace("\n", "<br />");
                        else
                            linkTwBaseModel.DescriptionShort = modelI.Dane.Opis;
                    }

                    // Takes the latest change date among all variants. Example: converted date
                    // 2023-01-05 and newest variant change 2023-03-10 gives 2023-03-10; if the
                    // converted date were later, it would be kept.
                    DateTime najnowszaData = modelI.Dane.Asortymenty.OrderByDescending(a => a.Naglowek.Zmieniono).First().Naglowek.Zmieniono.LocalDateTime;
                    linkTwBaseModel.ErpDateEdited = najnowszaData > linkTwBaseModel.ErpDateEdited ? najnowszaData : linkTwBaseModel.ErpDateEdited;

                    // Images copied from the base variant are dropped here; Pobierz_Zdjecia loads
                    // model images in a separate step.
                    linkTwBaseModel.DefaultImage = null;
                    linkTwBaseModel.Images.Clear();

                    linkTw.ProductData = linkTwBaseModel;

                    for (int i = 0; i < modelI.Dane.Asortymenty.Count; i++)
                    {
                        if (Worker != null && Worker.CancellationPending) break;

                        // Variants without the shop flag are not converted and never become
                        // combinations.
                        if (modelI.Dane.Asortymenty.ElementAt(i).SklepInternetowy)
                        {
                            LinkerProductBase linkTwCombination = Konwertuj(modelI.Dane.Asortymenty.ElementAt(i), false);


                            if (linkTwCombination != null)
                            {
                                try
                                {
                                    // Dimension data is written onto the shared base product for
                                    // each variant, and any exception is ignored so the variant is
                                    // still added.
                                    PobierzWymiary(linkTw.ProductData, modelI.Dane.Asortymenty.ElementAt(i));
                                }
                                catch (Exception ex)
                                { }

                                var combination = new LinkerProductCombination(linkTwCombination);
                                // Links the combination back to the model's id.
                                combination.ERP_BaseProductID = modelI.Dane.Id;

                                List<WlasciwoscAsortymentu> listaWlasciwosci = modelI.Dane.Asortymenty.ElementAt(i).WlasciwosciAsortymentu.ToList();
                                for (int j = 0; j < listaWlasciwosci.Count; j++)
                                {
                                    if (Worker != null && Worker.CancellationPending) break;

                                    string characteristicName = listaWlasciwosci[j].Wlasciwosc.Nazwa;
                                    // The value is the name of the property's first feature, or an
                                    // empty string when it has none.
                                    string characteristicValue = listaWlasciwosci[j].CechyAsortymentu.Count > 0 ? listaWlasciwosci[j].CechyAsortymentu.First().Nazwa : "";

                                    // The duplicate check is case-insensitive and compares the
                                    // untrimmed text, and pairs with an empty name or value are
                                    // never added.
                                    if (combination.ProductData.FeaturesForOrder.Where(f => f.Feature.ToLower() == characteristicName.ToLower() && f.Value.ToLower() == characteristicValue.ToLower()).FirstOrDefault() == null)
                                    {
                                        if (characteristicName != null && characteristicName != "" && characteristicValue != null && characteristicValue != "")
                                        {
                                            characteristicName = characteristicName.Trim();
                                            characteristicName = characteristicName.StartsWith(" ") ? characteristicName.Substring(1) : characteristicName;

                                            characteristicValue = characteristicValue.Trim();
                                            characteristicValue = characteristicValue.StartsWith(" ") ? characteristicValue.Substring(1) : characteristicValue;
                                            combination.ProductData.FeaturesForOrder.Add(new ProductFeatureForOrder(characteristicName, characteristicValue, 1, 1));
                                        }
                                    }
                                }

                                // Only active combinations are attached; inactive variants are
                                // dropped even though they were converted.
                                if (combination.ProductData.Active)
                                {
                                    
                                    linkTw.ErpIdsOfCombinations.Add(combination.ProductData.ErpID);
                                    linkTw.Combinations.Add(combination);

                                   
                                }
                            }
                        }
                        // Reports progress once per variant, shop-flagged or not.
                        OnPostepPracZOpisem.Invoke(i + 1, modelI.Dane.Asortymenty.Count, "Pobieranie wariantów modelu");
                    }

                    for (int i = 0; i < linkTw.Combinations.Count; i++)
                    {
                        if (Worker != null && Worker.CancellationPending) break;
                        var ch = linkTw.ProductData.FeaturesForDescription.Concat(linkTw.Combinations[i].ProductData.FeaturesForDescription);
                    }

                    // A model with no active shop combinations yields null and is left out of the
                    // list. Its variants still have Model set, so PobierzLinkerProducts skips them
                    // as well.
                    if (linkTw.Combinations.Count == 0)
                    {
                        linkTw = null;
                    }

                    return linkTw;
                }
            }

            // A model with no variants gives null.
            return null;
        }

        public void Pobierz_Zdjecia(LinkerObjects.LinkerProduct linkTw)
        {
            try
            {
                // Products with combinations are treated as models and take the model image path;
                // all others are treated as single assortments.
                if (linkTw.Combinations.Count > 0)
                {
                    Pobierz_ZdjeciaModelu( linkTw);
                }
                else
                {
                    Pobierz_ZdjeciaAsortymentu(linkTw.ProductData);
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading images is logged as a warning, and the product keeps
                // whatever images were set before the error.
                if(Worker!=null)
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas pobierania zdjęć z nexo: " + ex.Message, ERodzajInfo.Ostrzezenie));
            }
        }

        private void Pobierz_ZdjeciaAsortymentu(LinkerObjects.LinkerProductBase linkTw)
        {
            InsERT.Moria.Asortymenty.IAsortymenty asortymenty = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
            // The assortment is looked up by symbol, case-insensitively, first among active items,
            // then among inactive ones, and finally by ErpID among active items.
            var asort = asortymenty.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == linkTw.Reference.ToLower()).FirstOrDefault();
            if (asort == null)
            {
                asort = asortymenty.Dane.Nieaktywne().Where(a => a.Symbol.ToLower() == linkTw.Reference.ToLower()).FirstOrDefault();
            }
            if (asort == null)
            {
                asort = asortymenty.Dane.Wszystkie().Where(a => a.Id == linkTw.ErpID).FirstOrDefault();
            }

            IAsortyment asortyment = null;
            // Exceptions from opening by entity are discarded; the symbol lookup below is then
            // tried instead.
            try
            {
                asortyment = asortymenty.Znajdz(asort);
            }
            catch (Exception e)
            {
            }

            if (asortyment == null)
            {
                asortyment = asortymenty.Znajdz(asort.Symbol);
            }

            // A limit of zero or less disables image loading entirely.
            if (NexoUstawienia.Towary_ZDJECIA_MAX > 0)
            {
                for (int i = 0; i < asortyment.Dane.MediaDokumenty.Count; i++)
                {
                    if (Worker != null && Worker.CancellationPending)
                        break;

                    // Loading stops only once the limit is reached and a main image has been
                    // found. Example: with a limit of 2 and media [a, b, main c, d], a and b fill
                    // Images, the loop continues because DefaultImage is still null, c becomes the
                    // default, and the next pass stops before d.
                    if (linkTw.Images.Count >= NexoUstawienia.Towary_ZDJECIA_MAX && linkTw.DefaultImage != null)
                        break;

                    MediaDokumentElement_Asortyment md = asortyment.Dane.MediaDokumenty.ElementAt(i);

                    if (md.MediaDokument != null && md.MediaDokument.DokumentZawartosc != null && md.MediaDokument.DokumentZawartosc.Dane != null)
                    {
                        // If several media entries are marked as the main photo, the last one read
                        // becomes DefaultImage.
                        if (asortyment.Dane.MediaDokumenty.ElementAt(i).ZdjecieGlowne == true)
                        {

                            linkTw.DefaultImage = md.MediaDokument.DokumentZawartosc.Dane;
                        }
                        else if (linkTw.Images.Count < NexoUstawienia.Towary_ZDJECIA_MAX)
                        {
                            linkTw.Images.Add(md.MediaDokument.DokumentZawartosc.Dane);
                        }
                    }
                    OnPostepPracZOpisem.Invoke(i + 1, asortyment.Dane.MediaDokumenty.Count, "Pobieranie zdjęć modelu");
                }
            }

            // Releases the assortment object opened by Znajdz.
            asortyment.Dispose();
        }
    }
}
