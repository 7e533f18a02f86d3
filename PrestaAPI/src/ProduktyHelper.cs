/*
 * Moves product data between PrestaShop's web service and the linker product model. It reads shop
 * dictionaries, creates missing manufacturers, suppliers, features and attribute values, and
 * converts shop products and combinations into LinkerProduct objects. It also writes LinkerProduct
 * data back as new or updated products, combinations, images and specific prices. Shop
 * dictionaries live in static lists shared by all instances, and name lookups load a list on
 * demand when it is null or empty. Progress goes through OnPostepPrac and log messages through
 * Worker, and most loops stop once Worker reports cancellation.
 */
using LinkerObjects;
using PrestaAPI.Entities;
using PrestaAPI.Factories;
using PrestaAPI.Lib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using AuxEntities = PrestaAPI.Entities.AuxEntities;
using language = PrestaAPI.Entities.AuxEntities.language;
using declination = PrestaAPI.Entities.FilterEntities.declination;

namespace PrestaAPI
{
    /// <summary>
    /// Klasa obudowująca funkcję dodawania/aktualizacji produktów w PrestaShop
    /// </summary>
    public class ProduktyHelper
    {
        /// <summary>
        /// Producenci pobrani z PrestaShop
        /// </summary>
        private static List<manufacturer> Producenci = new List<manufacturer>();
        /// <summary>
        /// Dostawcy pobrani z PrestaShop
        /// </summary>
        private static List<supplier> Dostawcy = new List<supplier>();
        /// <summary>
        /// Stawki VAT pobrane z PrestaShop
        /// </summary>
        private static List<tax_rule_group> StawkiVat = new List<tax_rule_group>();
        /// <summary>
        /// Kategorie pobrane z PrestaShop
        /// </summary>
        private static List<category> Kategorie = new List<category>();
        /// <summary>
        /// Cechy pobrane z PrestaShop
        /// </summary>
        private static List<product_feature> CechyProduktow = new List<product_feature>();
        /// <summary>
        /// Wartości cech pobrane z PrestaShop
        /// </summary>
        private static List<product_feature_value> WartosciCechProduktow = new List<product_feature_value>();
        /// <summary>
        /// Atrybuty pobrane z PrestaShop
        /// </summary>
        private static List<product_option> AtrybutyProduktow = new List<product_option>();
        /// <summary>
        /// Wartości atrybutów pobrane z PrestaShop
        /// </summary>
        private static List<product_option_value> WartosciAtrybutowProduktow = new List<product_option_value>();
        /// <summary>
        /// Informuje, czy podczas ostatniej operacji wysyłania produktu Wszystkie operacje(czyli zapisywanie Produktu(1) i jego zdjęć(2) itd...) zakończyły się pomyślnie
        /// W przeciwnym wypadku należy zająć się szczegółami z Worker.ReportProgress
        /// </summary>
        public static bool CzyWszystkieOperacjeOk = true;
        /// <summary>
        /// Adres sklepu
        /// </summary>
        private string url;
        /// <summary>
        /// Klucz autoryzacji webservice
        /// </summary>
        private string user;
        /// <summary>
        /// Obiekt, do którego klasa ta będzie raportowała progres, jeżeli do takiego należy raportować
        /// </summary>
        public BackgroundWorker Worker;
        /// <summary>
        /// Obiekt klasy <c>ProductFactory</c> używany do aktualizacji/dodawania produktów
        /// </summary>
        public ProductFactory ProduktyManager;
        /// <summary>
        /// Progress callback: idx is the current step, suma the total and opisPrac a label. Loops
        /// mostly pass i + 1 against the item count, and single fetches pass 1 of 1. It is invoked
        /// without a null check, so it must be assigned before calling any method that reports
        /// progress, or that call throws NullReferenceException.
        /// </summary>
        public delegate void PostepPrac(int idx, int suma, string opisPrac = "");
        /// <summary>
        /// Assigning this field with = replaces any earlier handler, while += combines handlers
        /// into one delegate.
        /// </summary>
        public PostepPrac OnPostepPrac;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="adresWww">Adres sklepu</param>
        /// <param name="apiKlucz">Klucz autoryzacji webservice</param>
        public ProduktyHelper(string adresWww, string apiKlucz)
        {
            // The address is the base for every factory created in this class. With "/api"
            // removed, it is also the storefront base for the product links built in
            // PobierzProdukt and PobierzKombinacje.
            this.url = adresWww;            
            this.user = apiKlucz;
            // One product factory is reused for all product reads and writes. The other factories
            // are created per call with the same address and key.
            ProduktyManager = new ProductFactory(this.url, this.user);
            // Registers this instance in PrestaHelper.Produkty, replacing whatever was registered
            // before. PobierzProdukt names products through that reference when it logs
            // combinations.
            PrestaHelper.Produkty = this;
        }

        #region Pobierania
        /// <summary>
        /// Pobierz producentów z PrestaShop
        /// </summary>
        /// <returns></returns>
        public List<manufacturer> PobierzProducentow()
        {
            // The cache is nulled before fetching, so if GetAll throws it stays null.
            // WczytajProducenta treats null like empty and fetches again, whereas DodajProducentow
            // and PobierzProdukt read the list directly.
            Producenci = null;
            // Reports progress of 1 out of 1 before the request, so the caller can show the stage
            // while the shop is queried.
            OnPostepPrac(1, 1, "Pobieranie producentów ze sklepu");
            ManufacturerFactory manFac = new ManufacturerFactory(url, user);
            Producenci = new List<manufacturer>();
            // The empty list created on the line above is immediately replaced by the factory
            // result, so the cache holds exactly what the shop returned.
            Producenci = manFac.GetAll();
            // Reading methods tolerate a missing Worker and only skip the success log. The adding
            // and writing methods further down dereference Worker without a check, so they need it
            // set.
            if (Worker != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano producentów ze sklepu", ERodzajInfo.Sukces));
            }
            return Producenci;
        }
        /// <summary>
        /// Pobierz dostawców z PrestaShop
        /// </summary>
        /// <returns></returns>
        public List<supplier> PobierzDostawcow()
        {
            Dostawcy = null;
            OnPostepPrac(1, 1, "Pobieranie dostawców ze sklepu");
            SupplierFactory sprFac = new SupplierFactory(url, user);
            Dostawcy = new List<supplier>();
            Dostawcy = sprFac.GetAll();
            if (Worker != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano dostawców ze sklepu", ERodzajInfo.Sukces));
            }
            return Dostawcy;
        }
        /// <summary>
        /// Pobiera stawki VAT z PrestaShop
        /// </summary>
        /// <returns></returns>
        public List<tax_rule_group> PobierzStawkiVAT()
        {
            // Unlike the other loaders, this one does not null the cache first, so if GetAll
            // throws, the previously loaded rates stay in StawkiVat.
            OnPostepPrac(1, 1, "Pobieranie stawek VAT ze sklepu");
            TaxRuleGroupFactory taxGroupFac = new TaxRuleGroupFactory(url, user);
            StawkiVat = new List<tax_rule_group>();
            // WczytajPodstawowe searches this list by a name fragment to choose a tax group.
            // PobierzProdukt reads a percentage out of the matched group name.
            StawkiVat = taxGroupFac.GetAll();
            if (Worker != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano stawki VAT ze sklepu", ERodzajInfo.Sukces));
            }
            return StawkiVat;
        }
        /// <summary>
        /// Pobiera kategorie z PrestaShop
        /// </summary>
        /// <returns></returns>
        public List<category> PobierzKategorie()
        {
            Kategorie = null;
            OnPostepPrac(1, 1, "Pobieranie kategorii ze sklepu");
            Kategorie = new List<category>();
            CategoryFactory katFac = new CategoryFactory(url, user);
            // WczytajKategorie walks this list by id to add each category's ancestors. Every
            // ancestor of a used category must therefore be present, or the lookup there throws.
            Kategorie = katFac.GetAll();
            if (Worker != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano kategorie ze sklepu", ERodzajInfo.Sukces));
            }
            return Kategorie;
        }
        /// <summary>
        /// Pobiera cechy produktów z PrestaShop
        /// </summary>
        /// <returns></returns>
        public List<product_feature> PobierzCechyProduktow()
        {
            CechyProduktow = null;
            OnPostepPrac(1, 1, "Pobieranie cech ze sklepu");
            CechyProduktow = new List<product_feature>();
            ProductFeatureFactory cecheFactory = new ProductFeatureFactory(url, user);
            // ToList copies the factory's sequence into a new list, so the Add calls made later on
            // this cache work on that copy.
            CechyProduktow = cecheFactory.GetAll().ToList();
            if (Worker != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano cechy ze sklepu", ERodzajInfo.Sukces));
            }
            return CechyProduktow;
        }
        /// <summary>
        /// Pobiera wartości cech produktów z PrestaShop
        /// </summary>
        /// <returns></returns>
        public List<product_feature_value> PobierzWartosciCechProduktow()
        {
            WartosciCechProduktow = null;
            OnPostepPrac(1, 1, "Pobieranie wartości cech ze sklepu");
            WartosciCechProduktow = new List<product_feature_value>();
            ProductFeatureValueFactory featValFac = new ProductFeatureValueFactory(url, user);
            // Each value carries id_feature. The lookups in DodajCechy, PobierzProdukt and
            // WczytajCechy match on that id together with the value text or id, so equal texts
            // under different features stay distinct.
            WartosciCechProduktow = featValFac.GetAll().ToList();
            if (Worker != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano wartości cech ze sklepu", ERodzajInfo.Sukces));
            }
            return WartosciCechProduktow;
        }
        /// <summary>
        /// Pobiera atrybuty produktów z PrestaShop
        /// </summary>
        /// <returns></returns>
        public List<product_option> PobierzAtrybutyProduktow()
        {
            AtrybutyProduktow = null;
            OnPostepPrac(1, 1, "Pobieranie atrybuty ze sklepu");
            AtrybutyProduktow = new List<product_option>();
            ProductOptionFactory optionFactory = new ProductOptionFactory(url, user);
            // Attribute groups are later matched by their name in Ustawienia.IdJezyka. A cached
            // group without such a name entry makes the First() calls in those lookups throw.
            AtrybutyProduktow = optionFactory.GetAll().ToList();
            if (Worker != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano atrybuty ze sklepu", ERodzajInfo.Sukces));
            }
            return AtrybutyProduktow;
        }
        /// <summary>
        /// Pobiera wartości atrybutów produktów z PrestaShop
        /// </summary>
        /// <returns></returns>
        public List<product_option_value> PobierzWartosciAtrybutowProduktow()
        {
            WartosciAtrybutowProduktow = null;
            OnPostepPrac(1, 1, "Pobieranie wartości atrybutów ze sklepu");
            WartosciAtrybutowProduktow = new List<product_option_value>();
            ProductOptionValueFactory optValFac = new ProductOptionValueFactory(url, user);
            // Values link to their group through id_attribute_group. DodajAtrybuty,
            // PobierzKombinacje and Kombinacja_WczytajDane use that link to find a value inside
            // the right group.
            WartosciAtrybutowProduktow = optValFac.GetAll().ToList();
            if (Worker != null)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano wartości atrybutów ze sklepu", ERodzajInfo.Sukces));
            }
            return WartosciAtrybutowProduktow;
        }
        #endregion

        #region Dodawanie wartości opcjonalnych
        /// <summary>
        /// Dodaje listę producentów, jeżeli producenta o takiej nazwie nie ma w PrestaShop
        /// </summary>
        /// <param name="ListaProducentow">Lista producentów</param>
        public void DodajProducentow(List<string> ListaProducentow)
        {
            // Adds each listed manufacturer that the shop lacks. The cache is refreshed first,
            // then each name is compared case-insensitively with the cached names. New
            // manufacturers are created active and appended to the cache, so a name repeated later
            // in the same list is found instead of added twice. For example, ["Alpha", "ALPHA"]
            // creates one manufacturer.
            ManufacturerFactory proFac = new ManufacturerFactory(url, user);
            PobierzProducentow();
            for(int i = 0; i < ListaProducentow.Count; i++)
            {
                // Cancellation is checked before each name, so stopping midway keeps the
                // manufacturers already added. Worker must not be null here.
                if (Worker.CancellationPending)
                {
                    break;
                }
                OnPostepPrac(i + 1, ListaProducentow.Count, "Dodawanie producentów do bazy sklepu");
                string producentToAdd = ListaProducentow[i];
                // ToLower on both sides makes the match case-insensitive. Each cached manufacturer
                // needs a non-null name for this comparison.
                manufacturer man = Producenci.Where(p => p.name.ToLower() == producentToAdd.ToLower()).FirstOrDefault();
                if(man == null)
                {
                    man = new manufacturer();
                    man.name = producentToAdd;
                    man.active = 1;
                    WiadomoscLoga w;
                    try
                    {
                        // The returned object carries the id assigned by the shop, and only that
                        // object is added to the cache. A failed add leaves the cache unchanged
                        // and is reported as an error.
                        man = proFac.Add(man);
                        w = new WiadomoscLoga("Dodano producenta " + producentToAdd, ERodzajInfo.Sukces);
                        Producenci.Add(man);
                    }
                    catch (Exception ex)
                    {
                        w = new WiadomoscLoga("Nie udało się dodać producenta " + producentToAdd + ": " + ex.Message, ERodzajInfo.Blad);
                    }
                    // Progress is logged only for names that needed adding. ObliczProcent receives
                    // the position and the total, for example 3 of 12 names.
                    Worker.ReportProgress(PrestaHelper.ObliczProcent(i + 1, ListaProducentow.Count), w);
                }
            }
        }
        /// <summary>
        /// Dodaje listę dostawców, jeżeli dostawcy o takiej nazwie nie ma w PrestaShop
        /// </summary>
        /// <param name="ListaDostawcow">Lista dostawców</param>
        public void DodajDostawcow(List<string> ListaDostawcow)
        {
            SupplierFactory sprFac = new SupplierFactory(url, user);
            PobierzDostawcow();
            for (int i = 0; i < ListaDostawcow.Count; i++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }
                OnPostepPrac(i + 1, ListaDostawcow.Count, "Dodawanie dostawców do bazy sklepu");
                string dostawcaToAdd = ListaDostawcow[i];
                supplier spr = Dostawcy.Where(p => p.name.ToLower() == dostawcaToAdd.ToLower()).FirstOrDefault();
                // On top of the cache lookup, empty names are skipped here, so an empty supplier
                // entry is neither sent nor logged.
                if (spr == null && ListaDostawcow[i] != "")
                {
                    spr = new supplier();
                    spr.name = dostawcaToAdd;
                    spr.active = 1;
                    WiadomoscLoga w;
                    try
                    {
                        spr = sprFac.Add(spr);
                        w = new WiadomoscLoga("Dodano dostawcę " + dostawcaToAdd, ERodzajInfo.Sukces);
                        Dostawcy.Add(spr);
                    }
                    catch (Exception ex)
                    {
                        w = new WiadomoscLoga("Nie udało się dodać dostawcy " + dostawcaToAdd + ": " + ex.Message, ERodzajInfo.Blad);
                    }
                    Worker.ReportProgress(PrestaHelper.ObliczProcent(i + 1, ListaDostawcow.Count), w);
                }
            }
        }
        /// <summary>
        /// Metoda dodaje listę cech oraz wartości do bazy sklepu
        /// </summary>
        /// <param name="ListaCechToAdd"></param>
        public void DodajCechy(List<ProductFeatureForDescription> ListaCechToAdd)
        {
            // Creates missing product features and their values. Both caches are refreshed first.
            // For each non-empty pair, the feature is found by its name in Ustawienia.IdJezyka,
            // case-insensitively, and created if absent; the value is then looked up under that
            // feature's id and created if absent. New objects that come back with an id are
            // appended to the caches, so later pairs reuse them.
            ProductFeatureFactory featFac = new ProductFeatureFactory(url, user);
            ProductFeatureValueFactory featValFac = new ProductFeatureValueFactory(url, user);
            PobierzCechyProduktow();
            PobierzWartosciCechProduktow();
            for (int i = 0; i < ListaCechToAdd.Count; i++)
            {
                // Progress is reported before the cancellation check, so the last reported step
                // may be one that was never processed.
                OnPostepPrac(i + 1, ListaCechToAdd.Count, "Dodawanie cech produktów");
                if (Worker.CancellationPending)
                {
                    break;
                }
                // Pairs with an empty feature name or an empty value are ignored entirely.
                if (ListaCechToAdd[i].Feature != "" && ListaCechToAdd[i].Value != "")
                {
                    try
                    {
                        // First() requires every cached feature to have a name in
                        // Ustawienia.IdJezyka. If one lacks it, the exception aborts this pair and
                        // is logged by the catch at the end of the loop body.
                        product_feature feature = CechyProduktow.Where(c => c.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value.ToLower() == ListaCechToAdd[i].Feature.ToLower()).FirstOrDefault();
                        product_feature_value wartosc = null;
                        if (feature == null)
                        {
                            language p = new language();
                            p.id = Ustawienia.IdJezyka;
                            p.Value = ListaCechToAdd[i].Feature;
                            feature = new product_feature();
                            feature.name.Add(p);
                            // Position 1 is set only for the first feature in a shop that has
                            // none. Otherwise the position is left to the shop.
                            if (CechyProduktow.Count == 0)
                            {
                                feature.position = 1;
                            }
                            try
                            {
                                feature = featFac.Add(feature);
                            }
                            catch (Exception) { }
                            if (feature.id.HasValue)
                            {
                                CechyProduktow.Add(feature);
                            }
                            else
                            {
                                Worker.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać cechy " + ListaCechToAdd[i].Feature + " (API nie zwróciło szczegółów błędu)", ERodzajInfo.Ostrzezenie));
                            }
                        }
                        if (feature != null)
                        {
                            // The value is searched only among values of the matched feature, so
                            // the same text under two features yields two separate values.
                            wartosc = WartosciCechProduktow.Where(w => w.id_feature == feature.id && w.value.Where(v => v.id == Ustawienia.IdJezyka).First().Value.ToLower() == ListaCechToAdd[i].Value.ToLower()).FirstOrDefault();
                        }
                        if (wartosc == null)
                        {
                            language p = new language();
                            p.id = Ustawienia.IdJezyka;
                            p.Value = ListaCechToAdd[i].Value;
                            wartosc = new product_feature_value();
                            // The value is attached to its feature through id_feature, taken from
                            // the cached or newly saved feature.
                            wartosc.id_feature = feature.id;
                            wartosc.value.Add(p);
                            // Unlike the feature add, a throwing value add is not swallowed. It
                            // reaches the outer catch and is logged as an error for this pair.
                            wartosc = featValFac.Add(wartosc);
                            if (wartosc.id.HasValue)
                            {
                                WartosciCechProduktow.Add(wartosc);
                            }
                            else
                            {
                                Worker.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać wartości " + ListaCechToAdd[i].Value + " do cechy " + ListaCechToAdd[i].Feature + " (API nie zwróciło szczegółów błędu)", ERodzajInfo.Ostrzezenie));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Worker.ReportProgress(1, new WiadomoscLoga("Błąd dodawania cechy: " + ListaCechToAdd[i].Feature + " i wartości: " + ListaCechToAdd[i].Value + " - " + ex.Message, ERodzajInfo.Blad));
                    }
                }
            }
            // Clear empties the list object the caller passed, so afterwards the caller sees no
            // features. Setting the parameter to null only affects this method's own reference.
            ListaCechToAdd.Clear();
            ListaCechToAdd = null;
        }
        /// <summary>
        /// Metoda dodaje listę atrybutów produktu oraz wartości do bazy sklepu
        /// </summary>
        /// <param name="ListaAtrybutowToAdd"></param>
        public void DodajAtrybuty(List<ProductFeatureForOrder> ListaAtrybutowToAdd)
        {
            // Creates missing attribute groups and values in the same way DodajCechy handles
            // features. New groups get the same text as name and public name, and the select type.
            // If adding a group fails, the shop is searched for a group of that name, so an
            // existing group absent from the cache is reused instead of reported.
            ProductOptionFactory atrFac = new ProductOptionFactory(url, user);
            ProductOptionValueFactory atrValFac = new ProductOptionValueFactory(url, user);
            PobierzAtrybutyProduktow();
            PobierzWartosciAtrybutowProduktow();
            for (int i = 0; i < ListaAtrybutowToAdd.Count; i++)
            {
                OnPostepPrac(i + 1, ListaAtrybutowToAdd.Count, "Dodawanie atrybutów produktów");
                if (Worker.CancellationPending)
                {
                    break;
                }
                if (ListaAtrybutowToAdd[i].Feature != "" && ListaAtrybutowToAdd[i].Value != "")
                {
                    try
                    {
                        // A cached group with no name in Ustawienia.IdJezyka makes First() throw.
                        // The outer catch logs that for this pair.
                        product_option option = AtrybutyProduktow.Where(c => c.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value.ToLower() == ListaAtrybutowToAdd[i].Feature.ToLower()).FirstOrDefault();
                        if (option == null)
                        {
                            language p = new language();
                            p.id = Ustawienia.IdJezyka;
                            p.Value = ListaAtrybutowToAdd[i].Feature;
                            option = new product_option();
                            option.name.Add(p);
                            // The same language object goes into name and public_name, so both
                            // carry the text given in Feature.
                            option.public_name.Add(p);
                            option.group_type = "select";
                            if (AtrybutyProduktow.Count == 0)
                            {
                                option.position = 1;
                            }
                            try
                            {
                                option = atrFac.Add(option);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    // The fallback filters the shop's attribute groups by name. If
                                    // that search throws, option keeps no id and the warning below
                                    // is logged. If it finds nothing, option becomes null and the
                                    // pair ends in the outer catch.
                                    Dictionary<string, string> filters = new Dictionary<string, string> { { "name", ListaAtrybutowToAdd[i].Feature } };
                                    option = atrFac.GetByFilter(filters).FirstOrDefault();
                                }
                                catch (Exception)
                                {

                                }
                            }
                            if (option.id.HasValue)
                            {
                                AtrybutyProduktow.Add(option);
                            }
                            else
                            {
                                Worker.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać atrybutu " + ListaAtrybutowToAdd[i].Feature + " (API nie zwróciło szczegółów błędu)", ERodzajInfo.Ostrzezenie));
                            }
                        }
                        if (option != null)
                        {
                            // Values are matched inside the group through id_attribute_group, and
                            // by their name in Ustawienia.IdJezyka, case-insensitively.
                            var value = WartosciAtrybutowProduktow.Where(w => w.id_attribute_group == option.id && w.name.Where(v => v.id == Ustawienia.IdJezyka).First().Value.ToLower() == ListaAtrybutowToAdd[i].Value.ToLower()).FirstOrDefault();
                            if (value == null)
                            {
                                language p = new language();
                                p.id = Ustawienia.IdJezyka;
                                p.Value = ListaAtrybutowToAdd[i].Value;
                                value = new product_option_value();
                                value.id_attribute_group = option.id;
                                value.name.Add(p);
                                // A throwing value add is not caught here. It reaches the outer
                                // catch and is logged as an error naming both the attribute and
                                // the value.
                                value = atrValFac.Add(value);
                                if (value.id.HasValue)
                                {
                                    WartosciAtrybutowProduktow.Add(value);
                                }
                                else
                                {
                                    Worker.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać wartości " + ListaAtrybutowToAdd[i].Value + " do atrybutu " + ListaAtrybutowToAdd[i].Feature + " (API nie zwróciło szczegółów błędu)", ERodzajInfo.Ostrzezenie));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Worker.ReportProgress(1, new WiadomoscLoga("Błąd dodawania atrybutu: " + ListaAtrybutowToAdd[i].Feature + " i wartości: " + ListaAtrybutowToAdd[i].Value + " - " + ex.Message, ERodzajInfo.Blad));
                    }
                }
            }
        }
        #endregion

        #region Pobierania produktów ze sklepu
        /// <summary>
        /// Pobierz produkty ze sklepu (same podstawowe informacje, bez zdjęć i kombinacji i specyficznych cen)
        /// </summary>
        /// <param name="idCat">Numer ID categorii</param>
        /// <param name="limit">limit pobierania</param>
        public List<LinkerProductBase> PobierzProdukty_DanePodstawowe(int idCat, int limit)
        {
            // Lists products with only id, reference and name. Negative idCat and limit fetch all
            // products, and so does any other case without a positive idCat. A positive idCat
            // fetches the category and builds an id filter from its product associations. For a
            // category holding products 3, 7 and 12, the filter becomes "[3|7|12]"; a category
            // with no products leaves the result empty.
            OnPostepPrac(1, 1, $"Pobieranie produktów");
            List<product> produkty = new List<product>();
            if (idCat < 0 && limit < 0)
            {
                produkty = ProduktyManager.GetAllSimple();
            }
            else if (idCat > 0)
            {
                string PRODUCTS_FILTER = "";
                CategoryFactory cf = new CategoryFactory(url, user);
                category cat = cf.Get(idCat);
                for (int i = 0; i < cat.associations.products.Count; i++)
                {
                    // Here the step passed is i, starting at 0. The category must have a name in
                    // Ustawienia.IdJezyka, or First() throws.
                    OnPostepPrac(i, cat.associations.products.Count, $"Pobieranie produktów kategorii {cat.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value}");
                    AuxEntities.product p = cat.associations.products[i];
                    // The first id opens the bracket and later ids are joined with a pipe. The
                    // closing bracket is appended after the loop, only when at least one id was
                    // added.
                    if (PRODUCTS_FILTER == "")
                    {
                        PRODUCTS_FILTER += "[" + p.id.ToString();
                    }
                    else
                    {
                        PRODUCTS_FILTER += "|" + p.id.ToString();
                    }
                }
                if (PRODUCTS_FILTER != "")
                {
                    PRODUCTS_FILTER += "]";
                    Dictionary<string, string> filters = new Dictionary<string, string> { { "id", PRODUCTS_FILTER} };
                    produkty = ProduktyManager.GetFilteredSimple(filters);
                }
            }
            else
            {
                produkty = ProduktyManager.GetAllSimple();
            }
            List<LinkerProductBase> TwinProds = new List<LinkerProductBase>();
            for (int i = 0; i < produkty.Count; i++)
            {
                LinkerProductBase pBase = new LinkerProductBase();
                // Every returned product is expected to carry an id; the nullable value is cast to
                // int for the linker model.
                pBase.ShopID = (int)produkty[i].id.Value;
                pBase.Reference = produkty[i].reference;
                // PodajNazwePL throws if a product has no name in Ustawienia.IdJezyka, which
                // aborts the whole listing.
                pBase.Name = PodajNazwePL(produkty[i]);
                TwinProds.Add(pBase);
            }
            return TwinProds;
        }

        /// <summary>
        /// Pobiera produkt ze sklepu oraz wszystkie jego kombinacje
        /// </summary>
        /// <param name="prestaProduct">produkt Presta</param>
        /// <param name="tylkoPodstawoweDane">true - pomija pobieranie zdjęć i kombinacji</param>
        public LinkerProduct PobierzProdukt(product prestaProduct, bool tylkoPodstawoweDane = false)
        {
            // Converts one shop product into a LinkerProduct. Reference, name, barcode and prices
            // are always filled. Unless tylkoPodstawoweDane is true, it also fills descriptions,
            // manufacturer and supplier names, metadata, dates, flags, tax rate, dimensions,
            // features, combinations, images and the storefront link. Manufacturer, supplier and
            // tax names come only from caches that are already loaded. Features and attributes are
            // loaded on demand when their caches are empty.
            LinkerProduct linkTw = new LinkerProduct();
            ImageFactory imgFact = new ImageFactory(url, user);
            // Active is copied only when PrzenosZnacznik is set; otherwise it keeps the
            // LinkerProduct default.
            if (Ustawienia.PrzenosZnacznik)
            {
                linkTw.ProductData.Active = (prestaProduct.active > 0) ? true : false;
            }
            if (prestaProduct.ean13 != null && prestaProduct.ean13 != "")
            {
                linkTw.ProductData.BarCodes.Add(prestaProduct.ean13);
            }
            // A name in Ustawienia.IdJezyka is required; without it First() throws and no product
            // is returned.
            linkTw.ProductData.Name = prestaProduct.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
            if (prestaProduct.reference != null && prestaProduct.reference != "")
            {
                linkTw.ProductData.Reference = prestaProduct.reference;
            }
            else
            {
                // A product without a reference gets its shop id as text, so id 42 gives "42".
                // CzyIstnieje(LinkerProductBase) parses such a reference back into an id when a
                // reference search finds nothing.
                linkTw.ProductData.Reference = prestaProduct.id.Value.ToString();
            }
            linkTw.ProductData.PriceSell = prestaProduct.price;
            linkTw.ProductData.PriceBuy = prestaProduct.wholesale_price;
            if (!tylkoPodstawoweDane)
            {
                linkTw.ProductData.Condition = prestaProduct.condition;
                linkTw.ProductData.DescriptionHTML = prestaProduct.description.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
                linkTw.ProductData.DescriptionShort = prestaProduct.description_short.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
                if (prestaProduct.id_manufacturer != null)
                {
                    if (prestaProduct.id_manufacturer.Value > 0)
                    {
                        // Manufacturer and supplier names come from the caches as they stand. If
                        // PobierzProducentow or PobierzDostawcow has not run, the lookup finds
                        // nothing and the names stay unset.
                        manufacturer man = Producenci.Where(m => m.id == prestaProduct.id_manufacturer).FirstOrDefault();
                        if (man != null)
                        {
                            linkTw.ProductData.ManufacturerName = man.name;
                        }
                    }
                }
                if (prestaProduct.id_supplier != null)
                {
                    if (prestaProduct.id_supplier.Value > 0)
                    {
                        supplier sup = Dostawcy.Where(d => d.id == prestaProduct.id_supplier).FirstOrDefault();
                        if (sup != null)
                        {
                            linkTw.ProductData.SupplierName = sup.name;
                        }
                    }
                }
                linkTw.ProductData.MetaDescription = prestaProduct.meta_description.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
                linkTw.ProductData.MetaKeywords = prestaProduct.meta_keywords.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
                linkTw.ProductData.MetaTitle = prestaProduct.meta_title.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
                // minimal_quantity and id_category_default are cast to int. id_category_default
                // must have a value, or .Value throws.
                linkTw.ProductData.MinimalQuantity = (int)prestaProduct.minimal_quantity;
                linkTw.ProductData.ShopCategoryDefaultID = (int)prestaProduct.id_category_default.Value;
                // date_add must parse, or DateTime.Parse throws. date_upd is optional: when it
                // cannot be parsed, the update date stays equal to the added date.
                linkTw.ProductData.ShopDateAdded = DateTime.Parse(prestaProduct.date_add);
                linkTw.ProductData.ShopDateUpdated = linkTw.ProductData.ShopDateAdded;
                if (DateTime.TryParse(prestaProduct.date_upd, out DateTime dataAktualizacji))
                {
                    linkTw.ProductData.ShopDateUpdated = dataAktualizacji;
                }
                linkTw.ProductData.ShopID = (int)prestaProduct.id.Value;
                linkTw.ProductData.ShopIsVirtual = (prestaProduct.is_virtual > 0) ? true : false;
                linkTw.ProductData.ShopOnSale = (prestaProduct.on_sale > 0) ? true : false;
                linkTw.ProductData.ShopOnlineOnly = (prestaProduct.online_only > 0) ? true : false;
                linkTw.ProductData.ShopShowPrice = (prestaProduct.show_price > 0) ? true : false;
                linkTw.ProductData.SupplierReference = prestaProduct.supplier_reference;
                // 0.23 is the fallback rate. It is kept when the product has no tax group, the
                // group is not cached, or the group name holds no digits followed by a percent
                // sign. A group name containing "8%" gives 8 / 100 = 0.08.
                linkTw.ProductData.TaxRate = 0.23m;
                if (prestaProduct.id_tax_rules_group != null)
                {
                    if (prestaProduct.id_tax_rules_group.Value > 0)
                    {
                        tax_rule_group taxGrp = StawkiVat.Where(s => s.id == prestaProduct.id_tax_rules_group).FirstOrDefault();
                        if (taxGrp != null)
                        {
                            Regex reg = new Regex(@"\d+\%");
                            Match m = reg.Match(taxGrp.name);
                            if (m.Success)
                            {
                                linkTw.ProductData.TaxRate = decimal.Parse(m.Value.Replace("%", "")) / 100;
                            }
                        }
                    }
                }
                linkTw.ProductData.Unity = prestaProduct.unity;
                linkTw.ProductData.Weight = prestaProduct.weight;
                linkTw.ProductData.Width = prestaProduct.width;
                linkTw.ProductData.Depth = prestaProduct.depth;
                linkTw.ProductData.Height = prestaProduct.height;
                // Features are loaded on demand only when the product has some and the feature
                // cache is still empty.
                int cechyToGet = prestaProduct.associations.product_features.Count;
                if (cechyToGet > 0)
                {
                    if (CechyProduktow.Count == 0)
                    {
                        PobierzCechyProduktow();
                        PobierzWartosciCechProduktow();
                    }
                }
                for (int i = 0; i < cechyToGet; i++)
                {
                    OnPostepPrac(i + 1, cechyToGet, "Pobieranie cech");
                    var feature = CechyProduktow.Where(a => a.id == prestaProduct.associations.product_features[i].id).FirstOrDefault();
                    // The value must match both the feature id and the value id from the
                    // association. A pair missing from either cache is left out without a message.
                    var wartosc = WartosciCechProduktow.Where(w => w.id_feature == prestaProduct.associations.product_features[i].id && w.id == prestaProduct.associations.product_features[i].id_feature_value).FirstOrDefault();
                    if (feature != null && wartosc != null)
                    {
                        ProductFeatureForDescription cech = new ProductFeatureForDescription(feature.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value, wartosc.value.Where(n => n.id == Ustawienia.IdJezyka).First().Value, (int)feature.id.Value, (int)wartosc.id.Value);
                        linkTw.ProductData.FeaturesForDescription.Add(cech);
                    }
                }
                int kombToGet = prestaProduct.associations.combinations.Count;
                // With PobierajKombinacje off, the combination count is forced to 0 and no
                // combinations are fetched.
                if (!Ustawienia.PobierajKombinacje)
                {
                    kombToGet = 0;
                }
                if (kombToGet > 0)
                {
                    CombinationFactory cmbFact = new CombinationFactory(url, user);
                    for (int i = 0; i < kombToGet; i++)
                    {
                        OnPostepPrac(i + 1, kombToGet, "Pobieranie kombinacji");
                        if(Worker != null && Worker.CancellationPending)
                        {
                            break;
                        }
                        // Each combination is fetched with its own request and then converted by
                        // PobierzKombinacje, which also downloads its images.
                        combination combi = cmbFact.Get(prestaProduct.associations.combinations[i].id);
                        LinkerProductCombination comb = PobierzKombinacje(linkTw, prestaProduct, combi);
                        // Shop_BaseProductID ties the converted combination back to its parent
                        // product id.
                        comb.Shop_BaseProductID = (int)prestaProduct.id.Value;
                        linkTw.Combinations.Add(comb);
                    }
                }                
                PobierzZdjecia(linkTw, prestaProduct);
                // The link is built only when link_rewrite has an entry in Ustawienia.IdJezyka.
                if (prestaProduct.link_rewrite.Where(l => l.id == Ustawienia.IdJezyka).FirstOrDefault() != null)
                {
                    string sklepWWW = url.Replace("/api", "").Replace("/api/", "");
                    // With id 15 and rewrite "red-mug", the link is the shop base without "/api"
                    // followed by "/15-red-mug.html".
                    linkTw.ProductData.ShopWWW = sklepWWW + "/" + prestaProduct.id.Value.ToString() + "-" + prestaProduct.link_rewrite.Where(l => l.id == Ustawienia.IdJezyka).First().Value + ".html";
                }
                if (Worker != null)
                {
                    if (linkTw.Combinations.Count > 0)
                    {
                        // The summary is logged only when at least one combination was read. It
                        // names the product through the helper registered in
                        // PrestaHelper.Produkty.
                        Worker.ReportProgress(1, new WiadomoscLoga("Pobrano " + linkTw.Combinations.Count + " kombinacji produktu " + PrestaHelper.Produkty.PodajNazwePL(prestaProduct), ERodzajInfo.Sukces));
                    }
                }
            }
            return linkTw;
        }
        /// <summary>
        /// Metoda pobierająca kombinację ze sklepu
        /// </summary>
        /// <param name="linkTw">Towar w postaci LinkerProduct</param>
        /// <param name="prestaProduct">Produkt w postaci PrestaProduct</param>
        /// <param name="comb">Kombinacja w postaci PrestaProduct</param>
        /// <returns></returns>
        private LinkerProductCombination PobierzKombinacje(LinkerProduct linkTw, product prestaProduct, combination comb)
        {
            // Builds the LinkerProductBase for one combination. Descriptions, name, tax,
            // dimensions, manufacturer and supplier are copied from the parent or its converted
            // LinkerProduct. Reference, barcode, ids, prices, attribute pairs and images come from
            // the combination itself. The result shares the parent's FeaturesForDescription list.
            ImageFactory imgFact = new ImageFactory(url, user);
            LinkerProductBase pMain = new LinkerProductBase();
            pMain.DescriptionHTML = prestaProduct.description.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
            pMain.DescriptionShort = prestaProduct.description_short.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
            // Reference precedence is the combination's own reference, then the parent reference
            // plus "_" plus the combination id, then the parent id plus "_" plus the combination
            // id. For parent "ABC" and combination 7 with no own reference, this gives "ABC_7".
            // Kombinacja_Istnieje splits that underscore form when a reference search fails.
            if (comb.reference != "")
            {
                pMain.Reference = comb.reference;
            }
            else if(prestaProduct.reference != "")
            {
                pMain.Reference = prestaProduct.reference + "_" + comb.id.Value.ToString();
            }
            else
            {
                pMain.Reference = prestaProduct.id.Value.ToString() + "_" + comb.id.Value.ToString();
            }
            if (comb.ean13 != null && comb.ean13 != "")
            {
                pMain.BarCodes.Add(comb.ean13);
            }
            // Active, name, tax rate, dimensions, manufacturer and supplier are taken from the
            // converted parent, so they follow the same settings, such as PrzenosZnacznik.
            pMain.Active = linkTw.ProductData.Active;
            pMain.ShopID = (int)comb.id_product.Value;
            pMain.ShopAtributeID = (int)comb.id.Value;
            pMain.Name = linkTw.ProductData.Name;
            pMain.Unity = linkTw.ProductData.Unity;
            pMain.TaxRate = linkTw.ProductData.TaxRate;
            pMain.Height = linkTw.ProductData.Height;
            pMain.Width = linkTw.ProductData.Width;
            pMain.Weight = linkTw.ProductData.Weight;
            pMain.Depth = linkTw.ProductData.Depth;
            pMain.ManufacturerName = linkTw.ProductData.ManufacturerName;
            pMain.ManufacturerReference = linkTw.ProductData.ManufacturerReference;
            pMain.SupplierName = linkTw.ProductData.SupplierName;
            pMain.SupplierReference = linkTw.ProductData.SupplierReference;
            // The combination price is an impact on the parent price, so parent 100 with impact
            // -10 gives 90. When the impact is exactly zero, unit_price_impact is added instead.
            // When both are zero, the parent price is used.
            if (comb.price > 0 || comb.price < 0)
            {
                pMain.PriceSell = comb.price + prestaProduct.price;
            }
            else if (comb.unit_price_impact != 0)
            {
                pMain.PriceSell = prestaProduct.price + comb.unit_price_impact;
            }
            else
            {
                pMain.PriceSell = prestaProduct.price;
            }
            // A combination wholesale price of 0 falls back to the parent's when the parent's is
            // positive. Otherwise the combination's own value is used, even if it is 0.
            if (comb.wholesale_price == 0 && prestaProduct.wholesale_price > 0)
            {
                pMain.PriceBuy = prestaProduct.wholesale_price;
            }
            else
            {
                pMain.PriceBuy = comb.wholesale_price;
            }
            string ProductShopWWW = "";
            if (prestaProduct.link_rewrite.Where(l => l.id == Ustawienia.IdJezyka).FirstOrDefault() != null)
            {
                string sklepWWW = url.Replace("/api", "").Replace("/api/", "");
                ProductShopWWW = sklepWWW + "/" + prestaProduct.id.Value.ToString() + "-" + prestaProduct.link_rewrite.Where(l => l.id == Ustawienia.IdJezyka).First().Value + ".html";
            }
            // The attribute caches are loaded on demand, only when this combination has attribute
            // values and the group cache is empty.
            if (comb.associations.product_option_values.Count > 0)
            {
                if (AtrybutyProduktow.Count == 0)
                {
                    PobierzAtrybutyProduktow();
                    PobierzWartosciAtrybutowProduktow();
                }
            }
            for (int j = 0; j < comb.associations.product_option_values.Count; j++)
            {
                OnPostepPrac(j + 1, comb.associations.product_option_values.Count, "Pobieranie atrybutów kombinacji");
                if (Worker != null && Worker.CancellationPending)
                {
                    break;
                }
                // Each attribute value id from the association is resolved to a cached value, then
                // to its group through id_attribute_group. The two names in Ustawienia.IdJezyka
                // form one ProductFeatureForOrder pair.
                product_option_value pOptV = WartosciAtrybutowProduktow.Where(a => a.id == comb.associations.product_option_values[j].id).FirstOrDefault();
                if (pOptV != null)
                {
                    product_option pOpt = AtrybutyProduktow.Where(a => a.id == pOptV.id_attribute_group).FirstOrDefault();
                    if (pOptV != null)
                    {
                        if (pOpt != null)
                        {
                            string nazwaAtrybutu = pOpt.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
                            string wartAtrybutu = pOptV.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
                            ProductFeatureForOrder atrib = new ProductFeatureForOrder(nazwaAtrybutu, wartAtrybutu, (int)pOpt.id.Value, (int)pOptV.id.Value);
                            pMain.FeaturesForOrder.Add(atrib);
                        }
                    }
                }
                else
                {
                    // An id missing from the value cache is logged as a warning and that attribute
                    // is skipped. Worker must be set for this report.
                    Worker.ReportProgress(1, new WiadomoscLoga("Nie znaleziono wartości atrybutu o ID=" + comb.associations.product_option_values[j].id, ERodzajInfo.Ostrzezenie));
                }
                if(ProductShopWWW != "")
                {
                    pMain.ShopWWW = ProductShopWWW;
                }
            }
            // Images are capped by IlePobieracZdjec: with 5 images and a limit of 3, only the
            // first 3 are downloaded.
            int imgMax = comb.associations.images.Count;
            if (Ustawienia.IlePobieracZdjec < imgMax)
            {
                imgMax = Ustawienia.IlePobieracZdjec;
            }
            for (int i = 0; i < imgMax; i++)
            {
                if (Worker != null && Worker.CancellationPending)
                {
                    break;
                }
                try
                {
                    OnPostepPrac(i + 1, comb.associations.images.Count, "Pobieranie zdjęć kombinacji");
                    // Each image is downloaded through the parent product id. A failed download is
                    // logged and the loop moves on to the next image.
                    pMain.Images.Add(imgFact.GetProductImage(prestaProduct.id.Value, comb.associations.images[i].id));
                }
                catch (Exception ex)
                {
                    if (Worker != null)
                    {
                        Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas pobierania zdjęcia kombinacji: " + ex.Message, ERodzajInfo.Ostrzezenie));
                    }
                }
            }
            // This assignment shares the parent's list object, so a change made through one is
            // seen through the other.
            pMain.FeaturesForDescription = linkTw.ProductData.FeaturesForDescription;
            return new LinkerProductCombination(pMain);
        }
        /// <summary>
        /// Metoda pobierająca zdjęcia produktu
        /// </summary>
        /// <param name="linkTw">Produkt w postaci LinkerProduct</param>
        /// <param name="prestaProduct">Produkt w postaci PrestaProduct</param>
        private void PobierzZdjecia(LinkerProduct linkTw, product prestaProduct)
        {
            // Fills the default image and extra images of a LinkerProduct when IlePobieracZdjec is
            // above 0. The default image is downloaded only if none is set yet. The product's
            // image list is then read, and every image other than the default is added, within the
            // limit.
            ImageFactory imgFact = new ImageFactory(url, user);
            if (Ustawienia.IlePobieracZdjec > 0)
            {
                if(linkTw.ProductData.DefaultImage == null)
                {
                    //domyslny obrazek wez na poczatku
                    if(prestaProduct.id_default_image != null)
                    {
                        linkTw.ProductData.DefaultImage = imgFact.GetProductImage(prestaProduct.id.Value, prestaProduct.id_default_image.Value);
                    }
                }
                //pobierz kolejne zdjecia z tego produktu
                try
                {
                    List<declination> imgsPresta = imgFact.GetProductImages(prestaProduct.id.Value);
                    // A product with only one image is treated as having just its default image,
                    // so nothing more is downloaded.
                    if (imgsPresta != null && imgsPresta.Count > 1)
                    {
                        int imgCount = imgsPresta.Count;                        
                        // The limit counts positions in the shop list, the default one included.
                        // With images [default, a, b, c] and a limit of 3, the loop sees default,
                        // a and b, and keeps a and b.
                        for (int i = 0, maxZdjec = Ustawienia.IlePobieracZdjec; i < imgCount && i < maxZdjec; i++)
                        {
                            if (Worker != null && Worker.CancellationPending)
                            {
                                break;
                            }
                            OnPostepPrac(i + 1, imgCount, "Pobieranie zdjęć");
                            try
                            {
                                // id_default_image must have a value here. If it is null, the
                                // exception is caught per image and logged as a warning.
                                if (imgsPresta[i].id != prestaProduct.id_default_image.Value)
                                {
                                    linkTw.ProductData.Images.Add(imgFact.GetProductImage(prestaProduct.id.Value, imgsPresta[i].id));
                                }
                            }
                            catch (Exception ex)
                            {
                                Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas pobierania zdjęcia: " + ex.Message, ERodzajInfo.Ostrzezenie));
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        #endregion

        #region G E T
        /// <summary>
        /// Metoda pobiera nazwę produktu w języku ustawionym w Ustawienia.IdJezyka
        /// </summary>
        /// <param name="p">Produkt typu product</param>
        /// <returns></returns>
        public string PodajNazwePL(product p)
        {
            // First() throws InvalidOperationException when no name entry has the id
            // Ustawienia.IdJezyka. PobierzProdukty_DanePodstawowe and the combination log in
            // PobierzProdukt rely on this method.
            return p.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value;
        }
        #endregion

        #region Dodawanie i aktualizacja produktów
        /// <summary>
        /// Sprawdza czy produkt o podanym id istnieje w PrestaShop
        /// </summary>
        /// <param name="idProduct">Id produktu</param>
        /// <returns></returns>
        public product CzyIstnieje(int idProduct)
        {
            // Returns whatever the product factory returns for the id, with no filtering or
            // fallback.
            return ProduktyManager.Get(idProduct);
        }
        /// <summary>
        /// Sprawdza czy produkt o podanej referencji, EAN13 lub nazwie istnieje w PrestaShop
        /// </summary>
        /// <param name="linkTw">Produkt z którego pobierana jest wartość do wyszukania</param>
        /// <param name="klucz">0 - symbol, 1 - nazwa, 2 - EAN13</param>
        /// <returns></returns>
        public product CzyIstnieje(LinkerProductBase linkTw, int klucz = 0)
        {
            // Finds a product by reference (klucz 0), name (1) or first barcode (2). More than one
            // match throws, and exactly one match is returned. With no match, whatever the key, a
            // reference that parses as a positive integer is tried as a shop id. This finds
            // products exported by PobierzProdukt with their id as reference: Reference "42" leads
            // to Get(42). A failing Get gives null.
            if (klucz == 2 && linkTw.BarCodes.Count == 0)
            {
                // Matching by EAN needs at least one barcode; this check runs before any request
                // is sent.
                throw new Exception("Rozpoznawanie towarów ustawiono po kodzie EAN, natomiast towar " + linkTw.Reference + " go nie ma posiada.");
            }
            product prod = null;
            Dictionary<string, string> filters = new Dictionary<string, string>();
            switch (klucz)
            {
                case 0:
                    filters.Add("reference", linkTw.Reference);
                    break;
                case 1:
                    filters.Add("name", linkTw.Name);
                    break;
                case 2:
                    filters.Add("ean13", linkTw.BarCodes[0]);
                    break;
            }
            var list = ProduktyManager.GetByFilter(filters);
            if (list != null && list.Count > 0)
            {
                if (list.Count > 1)
                {
                    switch (klucz)
                    {
                        case 0:
                            throw new Exception("Istnieje kilka produktów w prestashop o takim symbolu(" + linkTw.Reference + ")");
                        case 1:
                            throw new Exception("Istnieje kilka produktów w prestashop o takiej nazwie(" + linkTw.Name + ")");
                        case 2:
                            throw new Exception("Istnieje kilka produktów w prestashop o takim kodzie EAN(" + linkTw.BarCodes[0] + ")");
                    }
                }
                else
                {
                    prod = list.FirstOrDefault();
                }
            }
            else
            {
                int pId = -1;
                // References such as "0", "-5" or "ABC" do not trigger the id lookup, so they give
                // null.
                if(int.TryParse(linkTw.Reference, out pId))
                {
                    if(pId > 0)
                    {
                        try
                        {
                            prod = ProduktyManager.Get(pId);
                        }
                        catch(Exception)
                        {
                            prod = null;
                        }
                    }
                }
            }
            return prod;
        }
        /// <summary>
        /// Sprawdza czy produkt o podanej referencji, ean13 lub nazwie istnieje w Prestashop
        /// </summary>
        /// <param name="wartosc">W zależności od wybranej opcji żeby rozpoznawać - wartość metody będzie porównywana w bazie PrestaShop (referencja(SKU), kod kreskowy EAN13 lub nazwa produktu)</param>
        /// <param name="RozpoznajWg">Parametr do którego porównywana będzie wartość z parametru <em>wartosc</em></param>
        /// <returns></returns>
        public product CzyIstnieje(string wartosc, ERozpoznawajWg RozpoznajWg = ERozpoznawajWg.KodProduktu)
        {
            // Searches by the enum with no id fallback. A null or empty result gives null. More
            // than one match throws with the count, so three products sharing a code put 3 into
            // the message.
            product prod = null;
            Dictionary<string, string> filters = new Dictionary<string, string>();
            if (RozpoznajWg == ERozpoznawajWg.KodProduktu)
            {
                filters.Add("reference", wartosc);
            }
            else if (RozpoznajWg == ERozpoznawajWg.KodEAN)
            {
                filters.Add("ean13", wartosc);
            }
            else if (RozpoznajWg == ERozpoznawajWg.Nazwa)
            {
                filters.Add("name", wartosc);
            }
            var list = ProduktyManager.GetByFilter(filters);
            if (list != null)
            {
                if (list.Count > 1)
                {
                    string nazwaTypu = "";
                    if (RozpoznajWg == ERozpoznawajWg.KodProduktu)
                    {
                        nazwaTypu = "takim kodzie produktu";
                    }
                    else if (RozpoznajWg == ERozpoznawajWg.KodEAN)
                    {
                        nazwaTypu = "takim kodzie EAN";
                    }
                    else if (RozpoznajWg == ERozpoznawajWg.Nazwa)
                    {
                        nazwaTypu = "takiej nazwie";
                    }
                    throw new Exception("Istnieje " + list.Count + " produktów w sklepie o " + nazwaTypu + " - " + wartosc);
                }
                else
                {
                    prod = list.FirstOrDefault();
                }
            }
            return prod;
        }
        /// <summary>
        /// Dodaje produkt na stronę
        /// </summary>
        /// <param name="linkTw">Produkt w postaci LinkerProduct</param>
        /// <returns></returns>
        public product Dodaj(LinkerProduct linkTw)
        {
            // Creates a product from a LinkerProduct in a fixed order. Basic data, categories,
            // manufacturer, supplier, prices and features are filled on an unsaved object. The
            // product is then saved, and images and specific prices follow, since they need the id
            // assigned by the save. Failures in basic data or the save throw; other steps log,
            // clear CzyWszystkieOperacjeOk and continue. Each step is skipped once Worker reports
            // cancellation, and Worker must not be null.
            CzyWszystkieOperacjeOk = true;
            // A fresh product has no id, which WczytajPodstawowe uses to make it active when
            // PrzenosZnacznik is off.
            product product = new product();
            if(!Worker.CancellationPending)
            {
                try
                {
                    WczytajPodstawowe(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    throw new Exception("Błąd podczas wczytywania podstawowych informacji: " + ex.Message);
                }
            }
            if(!Worker.CancellationPending)
            {
                try
                {
                    WczytajKategorie(product, linkTw.ProductData);
                }
                catch(Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania do kategorii: " + ex.Message, ERodzajInfo.Blad));
                }
            }
            if(!Worker.CancellationPending)
            {
                try
                {
                    WczytajProducenta(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania producenta: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if(!Worker.CancellationPending)
            {
                try
                {
                    WczytajDostawce(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania dostawcy: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if(!Worker.CancellationPending)
            {
                try
                {
                    WczytajCenyPodstawowe(product, linkTw.ProductData);
                }
                catch(Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas ustawiania ceny: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if (!Worker.CancellationPending)
            {
                try
                {
                    WczytajCechy(product, linkTw.ProductData.FeaturesForDescription);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania cech: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if (!Worker.CancellationPending)
            {
                try
                {
                    // Add returns the saved product, which replaces the local object so later
                    // steps see its id. The id is also written back into the LinkerProduct.
                    product = ProduktyManager.Add(product);
                    if (product.id.HasValue)
                    {
                        linkTw.ProductData.ShopID = (int)product.id.Value;
                    }
                    else
                    {
                        throw new Exception("Sklep nie zwrócił błędu podczas zapisu, ale nie udało się pobrać ID tego produktu");
                    }
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    throw new Exception("Błąd podczas zapisywania produktu: " + ex.Message);
                }
            }
            // Images are added only when IlePobieracZdjec is positive. DodajZdjecia saves the
            // product again on its own.
            if(!Worker.CancellationPending && Ustawienia.IlePobieracZdjec > 0)
            {
                try
                {
                    DodajZdjecia(product, linkTw);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania zdjęć: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if (!Worker.CancellationPending)
            {
                try
                {
                    DodajCenySpecjalne(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania cen specjalnych: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            // If cancellation happens before the save, the returned product has no id.
            return product;
        }
        /// <summary>
        /// Metoda aktualizuje istniejący produkt w sklepie
        /// </summary>
        /// <param name="product">Istniejący produkt</param>
        /// <param name="linkTw">Produkt w postaci LinkerProduct</param>
        /// <returns></returns>
        public bool Aktualizuj(product product, LinkerProduct linkTw)
        {
            // Updates an existing product in the same order as Dodaj, with two differences.
            // AktualizujTylkoCeny limits the run to the prices and the final update.
            // UsunZdjeciaPrestashop deletes the shop images before new ones are added. Basic data
            // and the final update throw on failure; the other steps log and clear
            // CzyWszystkieOperacjeOk.
            CzyWszystkieOperacjeOk = true;
            if (!Worker.CancellationPending && !Ustawienia.AktualizujTylkoCeny)
            {
                try
                {
                    WczytajPodstawowe(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    throw new Exception("Błąd podczas wczytywania podstawowych informacji: " + ex.Message);
                }
            }
            if (!Worker.CancellationPending && !Ustawienia.AktualizujTylkoCeny)
            {
                try
                {
                    WczytajKategorie(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania do kategorii: " + ex.Message, ERodzajInfo.Blad));
                }
            }
            if (!Worker.CancellationPending && !Ustawienia.AktualizujTylkoCeny)
            {
                try
                {
                    WczytajProducenta(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania producenta: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if (!Worker.CancellationPending && !Ustawienia.AktualizujTylkoCeny)
            {
                try
                {
                    WczytajDostawce(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania dostawcy: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if (!Worker.CancellationPending)
            {
                try
                {
                    WczytajCenyPodstawowe(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas ustawiania ceny: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if (!Worker.CancellationPending && !Ustawienia.AktualizujTylkoCeny)
            {
                try
                {
                    WczytajCechy(product, linkTw.ProductData.FeaturesForDescription);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania cech: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            // The images in the product's associations are deleted before DodajZdjecia reads the
            // shop list. Those images therefore cannot be matched, and their content is uploaded
            // again.
            if (!Worker.CancellationPending && !Ustawienia.AktualizujTylkoCeny && Ustawienia.UsunZdjeciaPrestashop)
            {
                try
                {
                    WyczyscZdjecia(product);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas czyszczenia zdjęć: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if (!Worker.CancellationPending && !Ustawienia.AktualizujTylkoCeny)
            {
                try
                {
                    // DodajZdjecia ends with its own ProduktyManager.Update, so the product is
                    // written there and again at the end of this method.
                    DodajZdjecia(product, linkTw);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania zdjęć: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            if (!Worker.CancellationPending && !Ustawienia.AktualizujTylkoCeny)
            {
                try
                {
                    DodajCenySpecjalne(product, linkTw.ProductData);
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania cen specjalnych: " + ex.Message, ERodzajInfo.Ostrzezenie));
                }
            }
            bool ret = false;
            if (!Worker.CancellationPending)
            {
                try
                {
                    ProduktyManager.Update(product);
                    // date_upd is set on the local object only after the update has been sent, as
                    // a current-culture string of local time, so it is not part of what was saved.
                    product.date_upd = DateTime.Now.ToString();
                    ret = true;
                }
                catch (Exception ex)
                {
                    CzyWszystkieOperacjeOk = false;
                    throw new Exception("Błąd podczas aktualizacji produktu: " + ex.Message);
                }
            }
            // Returns false only when cancellation stopped the run before the update; errors throw
            // instead.
            return ret;
        }
        /// <summary>
        /// Zapisuje produkt w PrestaShop
        /// </summary>
        /// <param name="product">Produkt</param>        
        /// <returns></returns>
        public int Zapisz(product product)
        {
            // Sends the product as it is and returns its id. The product must already have an id,
            // or .Value throws.
            ProduktyManager.Update(product);
            return (int)product.id.Value;
        }
        /// <summary>
        /// Metoda wczytuje podstawowe dane towaru ERP do produktu PrestaShop
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości). Metoda nie tworzy produktu automatycznie!!! Należy podać czysty produkt lub już zapisywany/aktualizowany</param>
        /// <param name="linkTw">Produkt w postaci LinkerProduct</param>
        public void WczytajPodstawowe(product product, LinkerProductBase linkTw)
        {
            // Copies the basic fields of a linker product onto a shop product without saving. With
            // PrzenosZnacznik, the active flag follows the linker. Otherwise only a product
            // without an id is made active, and an existing product keeps its flag. The tax group
            // must be found, or the method throws. Texts are written for Ustawienia.IdJezyka, and
            // empty linker texts leave the existing ones untouched.
            if (Ustawienia.PrzenosZnacznik)
            {
                product.active = linkTw.Active ? 1 : 0;
            }
            else
            {
                if (!product.id.HasValue && !Ustawienia.PrzenosZnacznik)
                {
                    product.active = 1;
                }
            }
            // Every product passing through here becomes available for order and shows its price,
            // whatever the shop held before.
            product.available_for_order = 1;
            product.show_price = 1;
            // An empty reference keeps the existing one. supplier_reference is copied even when
            // empty, and the first barcode becomes ean13 only when there is one.
            if (linkTw.Reference != "")
            {
                product.reference = linkTw.Reference;
            }
            product.supplier_reference = linkTw.SupplierReference;
            if (linkTw.BarCodes.Count > 0)
            {
                product.ean13 = linkTw.BarCodes[0];
            }
            //vat
            product.id_tax_rules_group = 1;
            // The VAT cache is loaded on demand before a group is chosen by the phrase built
            // below.
            if (StawkiVat == null || (StawkiVat != null && StawkiVat.Count == 0))
            {
                PobierzStawkiVAT();
            }
            // A rate stored as a fraction (0.23) is taken as percent (23) first; the cast to int
            // then drops any fraction, so the Replace calls never see a separator, and the match
            // below is a substring search of the phrase in the group names.
            string szukanaFrazaVat = ((int)(linkTw.TaxRate < 1 ? linkTw.TaxRate * 100 : linkTw.TaxRate)).ToString().Replace(".", ",").Replace(",0000", "").Replace(",000", "").Replace(",00", "").Replace(",0", "");
            // Only active, non-deleted groups count, and the first one in cache order whose name
            // contains the phrase wins. With none found the method throws, which Dodaj and
            // Aktualizuj turn into a fatal error.
            tax_rule_group vatToUpdate = StawkiVat.Where(s => s.name.Contains(szukanaFrazaVat) && s.active > 0 && s.deleted == 0).FirstOrDefault();
            if (vatToUpdate != null)
            {
                product.id_tax_rules_group = vatToUpdate.id.Value;
            }
            else
            {
                throw new Exception("Brak stawki " + linkTw.TaxRate + " VAT w Sklepie");
            }
            //nazwa
            if (linkTw.Name != "")
            {
                // Names are handled in two layers. If the product already has names, the entry for
                // Ustawienia.IdJezyka must exist (First() throws otherwise), and it is overwritten
                // together with its link_rewrite. If that entry's value is null, or the product
                // has no names, new name and link_rewrite entries are added.
                if (product.name.Count > 0)
                {
                    if(product.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value != null)
                    {
                        product.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value = linkTw.Name;
                        try
                        {
                            // A missing link_rewrite entry in this language is ignored, so the
                            // name is still updated.
                            product.link_rewrite.Where(n => n.id == Ustawienia.IdJezyka).First().Value = Functions.GetLinkRewrite(linkTw.Name);
                        }
                        catch { }
                    }
                    else
                    {
                        //dodaj nazwę w języku
                        language lang = new language();
                        lang.id = Ustawienia.IdJezyka;
                        lang.Value = linkTw.Name;
                        language linkRewLang = new language();
                        linkRewLang.id = Ustawienia.IdJezyka;
                        linkRewLang.Value = Functions.GetLinkRewrite(linkTw.Name);
                        product.AddName(lang);
                        product.link_rewrite.Add(linkRewLang);
                    }
                }
                else
                {
                    //dodaj nazwę w języku
                    language lang = new language();
                    lang.id = Ustawienia.IdJezyka;
                    lang.Value = linkTw.Name;
                    language linkRewLang = new language();
                    linkRewLang.id = Ustawienia.IdJezyka;
                    linkRewLang.Value = Functions.GetLinkRewrite(linkTw.Name);
                    product.AddName(lang);
                    product.link_rewrite.Add(linkRewLang);
                }
            }
            //description_short
            if (linkTw.DescriptionShort != "")
            {
                if (product.description_short.Count > 0)
                {
                    if (product.description_short.Where(n => n.id == Ustawienia.IdJezyka).First().Value != null)
                    {
                        // Short descriptions longer than 800 characters are cut: a 1000-character
                        // text keeps its first 800.
                        product.description_short.Where(n => n.id == Ustawienia.IdJezyka).First().Value = linkTw.DescriptionShort.Length > 800 ? linkTw.DescriptionShort.Substring(0, 800) : linkTw.DescriptionShort;
                    }
                    else
                    {
                        //dodaj opis krótki w języku
                        language lang = new language();
                        lang.id = Ustawienia.IdJezyka;
                        lang.Value = linkTw.DescriptionShort.Length > 800 ? linkTw.DescriptionShort.Substring(0, 800) : linkTw.DescriptionShort;
                        product.description_short.Add(lang);
                    }
                }
                else
                {
                    //dodaj opis krótki w języku
                    language lang = new language();
                    lang.id = Ustawienia.IdJezyka;
                    lang.Value = linkTw.DescriptionShort.Length > 800 ? linkTw.DescriptionShort.Substring(0, 800) : linkTw.DescriptionShort;
                    product.description_short.Add(lang);
                }
            }
            //description
            if (linkTw.DescriptionHTML != "")
            {
                // The description, meta title and meta description follow the name's pattern. The
                // entry in Ustawienia.IdJezyka is overwritten when it has a value, otherwise a new
                // entry is added, and nothing changes when the linker text is empty.
                if (product.description.Count > 0)
                {
                    if (product.description.Where(n => n.id == Ustawienia.IdJezyka).First().Value != null)
                    {
                        product.description.Where(n => n.id == Ustawienia.IdJezyka).First().Value = linkTw.DescriptionHTML;
                    }
                    else
                    {
                        //dodaj opis  w języku
                        language lang = new language();
                        lang.id = Ustawienia.IdJezyka;
                        lang.Value = linkTw.DescriptionHTML;
                        product.description.Add(lang);
                    }
                }
                else
                {
                    //dodaj opis w języku
                    language lang = new language();
                    lang.id = Ustawienia.IdJezyka;
                    lang.Value = linkTw.DescriptionHTML;
                    product.description.Add(lang);
                }
            }
            //meta title
            if (linkTw.MetaTitle != "")
            {
                if (product.meta_title.Count > 0)
                {
                    if (product.meta_title.Where(n => n.id == Ustawienia.IdJezyka).First().Value != null)
                    {
                        product.meta_title.Where(n => n.id == Ustawienia.IdJezyka).First().Value = linkTw.MetaTitle;
                    }
                    else
                    {
                        //dodaj meta title w języku
                        language lang = new language();
                        lang.id = Ustawienia.IdJezyka;
                        lang.Value = linkTw.MetaTitle;
                        product.meta_title.Add(lang);
                    }
                }
                else
                {
                    //dodaj meta title w języku
                    language lang = new language();
                    lang.id = Ustawienia.IdJezyka;
                    lang.Value = linkTw.MetaTitle;
                    product.meta_title.Add(lang);
                }
            }
            //meta_description
            if (linkTw.MetaDescription != "")
            {
                if (product.meta_description.Count > 0)
                {
                    if (product.meta_description.Where(n => n.id == Ustawienia.IdJezyka).First().Value != null)
                    {
                        product.meta_description.Where(n => n.id == Ustawienia.IdJezyka).First().Value = linkTw.MetaDescription;
                    }
                    else
                    {
                        //dodaj meta description w języku
                        language lang = new language();
                        lang.id = Ustawienia.IdJezyka;
                        lang.Value = linkTw.MetaDescription;
                        product.meta_description.Add(lang);
                    }
                }
                else
                {
                    //dodaj meta description w języku
                    language lang = new language();
                    lang.id = Ustawienia.IdJezyka;
                    lang.Value = linkTw.MetaDescription;
                    product.meta_description.Add(lang);
                }
            }
            // unity is copied even when empty. The dimension assignments are wrapped, so a failure
            // there keeps the fields already set and does not stop the method.
            product.unity = linkTw.Unity;
            try
            {
                product.height = linkTw.Height;
                product.weight = linkTw.Weight;
                product.width = linkTw.Width;
                product.depth = linkTw.Depth;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Wczytuje producenta do produktu produktu PrestaShop
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości). Metoda nie tworzy produktu automatycznie!!! Należy podać czysty produkt lub już zapisywany/aktualizowany</param>
        /// <param name="linkTw">Produkt w postaci LinkerProduct</param>
        public void WczytajProducenta(product product, LinkerProductBase linkTw)
        {
            // Loads manufacturers on demand, then matches the name case-insensitively. With no
            // match, id_manufacturer keeps its previous value, so an update does not clear the
            // manufacturer. A null ManufacturerName throws, which Dodaj and Aktualizuj log as a
            // warning.
            if (Producenci == null || (Producenci != null && Producenci.Count == 0))
            {
                PobierzProducentow();
            }
            manufacturer man = Producenci.Where(m => m.name.ToLower() == linkTw.ManufacturerName.ToLower()).FirstOrDefault();
            if (man != null)
            {
                product.id_manufacturer = man.id;
            }
        }
        /// <summary>
        /// Wczytuje dostawcę do produktu produktu PrestaShop
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości). Metoda nie tworzy produktu automatycznie!!! Należy podać czysty produkt lub już zapisywany/aktualizowany</param>
        /// <param name="linkTw">Produkt w postaci LinkerProduct</param>
        public void WczytajDostawce(product product, LinkerProductBase linkTw)
        {
            // Suppliers work like manufacturers. supplier_reference is overwritten here only when
            // a supplier matched and the linker reference is non-empty. WczytajPodstawowe has
            // already copied it unconditionally earlier in Dodaj and Aktualizuj.
            if (Dostawcy == null || (Dostawcy != null && Dostawcy.Count == 0))
            {
                PobierzDostawcow();
            }
            supplier sup = Dostawcy.Where(m => m.name.ToLower() == linkTw.SupplierName.ToLower()).FirstOrDefault();
            if (sup != null)
            {
                product.id_supplier = sup.id;
                if (linkTw.SupplierReference != null && linkTw.SupplierReference != "")
                {
                    product.supplier_reference = linkTw.SupplierReference;
                }
            }
        }
        /// <summary>
        /// Wczytuje ceny podstawowe do produktu PrestaShop
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości). Metoda nie tworzy produktu automatycznie!!! Należy podać czysty produkt lub już zapisywany/aktualizowany</param>
        /// <param name="linkTw">Produkt w postaci LinkerProduct</param>
        public void WczytajCenyPodstawowe(product product, LinkerProductBase linkTw)
        {
            // Both prices are rounded to two decimals. Math.Round without a rounding mode sends
            // midpoint values to the even neighbour.
            product.wholesale_price = Math.Round(linkTw.PriceBuy, 2);
            product.price = Math.Round(linkTw.PriceSell, 2);
        }
        /// <summary>
        /// Wczytuje kategorie do produktu produktu PrestaShop
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości). Metoda nie tworzy produktu automatycznie!!! Należy podać czysty produkt lub już zapisywany/aktualizowany</param>
        /// <param name="linkTw">Produkt w postaci LinkerProduct</param>
        public void WczytajKategorie(product product, LinkerProductBase linkTw)
        {
            // Replaces the product's categories. When the linker lists categories, all existing
            // associations are removed first; with an empty list, the existing ones stay. Each
            // listed id is added with its ancestors from the cache, stopping at a category whose
            // parent is 0 or whose id is 1. For the chain 12 → 5 → 2 → 1, the product gets 12, 5,
            // 2 and 1.
            int i = 0;
            if (linkTw.ShopCategoriesID.Count > 0)
            {
                while (product.associations.categories.Count > 0)
                {
                    if (Worker.CancellationPending)
                    {
                        break;
                    }
                    product.associations.categories.RemoveAt(0);
                    OnPostepPrac(i + 1, product.associations.categories.Count, "Czyszczenie starych kategorii");
                    i++;
                }
            }
            try
            {
                if (Kategorie == null || (Kategorie != null && Kategorie.Count == 0))
                {
                    PobierzKategorie();
                }
                // A default category id of -1 leaves id_category_default unchanged.
                if (linkTw.ShopCategoryDefaultID > -1)
                {
                    product.id_category_default = linkTw.ShopCategoryDefaultID;
                }
                for (i = 0; i < linkTw.ShopCategoriesID.Count; i++)
                {
                    if (Worker.CancellationPending)
                    {
                        break;
                    }
                    OnPostepPrac(i + 1, linkTw.ShopCategoriesID.Count, "Ustawianie kategorii");
                    // Negative ids in the list are skipped.
                    if (linkTw.ShopCategoriesID[i] > -1)
                    {
                        category bottomTwCat = null;
                        try
                        {
                            // First() throws when the id is not cached. bottomTwCat is then still
                            // null, so the error names the missing id.
                            bottomTwCat = Kategorie.Where(k => k.id == linkTw.ShopCategoriesID[i]).First();
                            AuxEntities.category catTwin = new AuxEntities.category();
                            catTwin.id = bottomTwCat.id.Value;
                            product.associations.categories.Add(catTwin);

                            while (bottomTwCat != null && bottomTwCat.id_parent.HasValue && bottomTwCat.id_parent != 0 && bottomTwCat.id != 1)
                            {
                                bottomTwCat = Kategorie.Where(k => k.id == bottomTwCat.id_parent.Value).First();
                                AuxEntities.category upperCat = new AuxEntities.category();
                                upperCat.id = bottomTwCat.id.Value;
                                // Ancestors already present are not added twice, so categories
                                // that share a parent yield one entry for it.
                                if (!product.associations.categories.Any(c => c.id == upperCat.id))
                                {
                                    product.associations.categories.Add(upperCat);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (bottomTwCat == null)
                            {
                                throw new Exception("Nie znaleziono w sklepie kategorii o ID=" + linkTw.ShopCategoriesID[i]);
                            }
                            else
                            {
                                // An error raised after the category was found, such as a missing
                                // ancestor in the cache, is passed on.
                                throw ex;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every error is rewrapped with the product name. Dodaj and Aktualizuj log it and
                // carry on.
                throw new Exception("Błąd przy ustawianiu kategorii dla " + linkTw.Name + ": " + ex.Message);
            }
        }
        /// <summary>
        /// Wczytuje cechy podane jako słownik opisów do produktu PrestaShop
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości). Metoda nie tworzy produktu automatycznie!!! Należy podać czysty produkt lub już zapisywany/aktualizowany</param>
        /// <param name="cechy">Linia opisu</param>
        public void WczytajCechy(product product, List<ProductFeatureForDescription> cechy)
        {
            // Rebuilds the product's feature associations from the linker list. Both the feature
            // associations and the attribute value associations are emptied first, so the product
            // keeps only the features that succeed below. The caches are used as they are and are
            // not refreshed here.
            product.associations.product_features.Clear();
            product.associations.product_option_values.Clear();
            ProductFeatureFactory featFac = new ProductFeatureFactory(url, user);
            ProductFeatureValueFactory featValFac = new ProductFeatureValueFactory(url, user);
            for (int i = 0; i < cechy.Count; i++)
            {
                OnPostepPrac(i + 1, cechy.Count, "Ustawianie cech");
                if (Worker.CancellationPending)
                {
                    break;
                }
                if (cechy[i].Feature != "" && cechy[i].Value != "")
                {
                    try
                    {
                        // Any feature not found in CechyProduktow by its name in
                        // Ustawienia.IdJezyka is created in the shop.
                        product_feature feature = CechyProduktow.Where(f => f.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value.ToLower() == cechy[i].Feature.ToLower()).FirstOrDefault();                        
                        product_feature_value wartosc = null;
                        if (feature == null)
                        {
                            language nazwaCechy = new language();
                            nazwaCechy.id = Ustawienia.IdJezyka;
                            nazwaCechy.Value = cechy[i].Feature;
                            feature = new product_feature();
                            feature.name.Add(nazwaCechy);
                            // New features and values are created on the fly, matched by name in
                            // the configured language, case-insensitively, and cached for the
                            // next product.
                            feature = featFac.Add(feature);
                            CechyProduktow.Add(feature);
                        }
                        if(feature != null)
                        {
                            wartosc = WartosciCechProduktow.Where(w => w.id_feature == feature.id && w.value.Where(v => v.id == Ustawienia.IdJezyka).First().Value.ToLower() == cechy[i].Value.ToLower()).FirstOrDefault();
                        }
                        if (wartosc == null)
                        {
                            language nazwaWartosci = new language();
                            nazwaWartosci.id = Ustawienia.IdJezyka;
                            nazwaWartosci.Value = cechy[i].Value;
                            wartosc = new product_feature_value();
                            wartosc.id_feature = feature.id;
                            wartosc.value.Add(nazwaWartosci);
                            // Add failures here are not caught per step. They end this pair in the
                            // catch, which logs it and moves to the next pair, and the pair gets
                            // no association.
                            wartosc = featValFac.Add(wartosc);
                            WartosciCechProduktow.Add(wartosc);
                        }
                        // An association needs both ids; the product is then linked to the feature
                        // and its chosen value.
                        if(feature != null && wartosc != null)
                        {
                            AuxEntities.product_feature nowaCechaProduktu = new AuxEntities.product_feature();
                            nowaCechaProduktu.id = feature.id.Value;
                            nowaCechaProduktu.id_feature_value = wartosc.id.Value;
                            product.associations.product_features.Add(nowaCechaProduktu);
                        }
                    }
                    catch (Exception ex)
                    {
                        Worker.ReportProgress(1, new WiadomoscLoga("Błąd dodawania cechy: " + cechy[i].Feature + " i wartości: " + cechy[i].Value + " - " + ex.Message, ERodzajInfo.Blad));
                    }
                }
            }
        }
        /// <summary>
        /// Dodaje zdjęcia do produktu PrestaShop
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości). Metoda nie tworzy produktu automatycznie!!! Należy podać czysty produkt lub już zapisywany/aktualizowany</param>
        /// <param name="linkTw">Towar w postaci LinkerProduct</param>
        public void DodajZdjecia(product product, LinkerProduct linkTw)
        {
            // Uploads linker images that the shop lacks and sets the default image. Existing shop
            // images are downloaded and compared byte by byte with each linker image. Matches are
            // not uploaded, and a match with DefaultImage supplies the default id. Each new upload
            // is recorded with the newest shop image id. The product must already be saved when
            // there is anything to upload, and the method saves it at the end.
            if (linkTw.ProductData.DefaultImage != null || linkTw.ProductData.Images.Count > 0)
            {
                if (!product.id.HasValue)
                {
                    throw new Exception("Metoda może być używana tylko podczas aktualizacji produktu");
                }
            }
            ImageFactory imgFac = new ImageFactory(url, user);
            // Every existing image is downloaded for the comparison, so the cost grows with the
            // number and size of the shop's images.
            List<LinkerImage> ImgStore = PobierzZdjeciaProduktu(product);
            bool zdjecieIstnieje = false;
            int idDomyslnegoZdjecia =  -1;
            if(linkTw.ProductData.DefaultImage != null)
            {
                // The default image is appended to the caller's Images list. As the last entry, it
                // is processed only when fewer images than IlePobieracZdjec come before it.
                // Calling the method again appends it once more.
                linkTw.ProductData.Images.Add(linkTw.ProductData.DefaultImage);
            }
            for (int i = 0; i < linkTw.ProductData.Images.Count && i < Ustawienia.IlePobieracZdjec; i++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }
                zdjecieIstnieje = false;
                OnPostepPrac(i + 1, linkTw.ProductData.Images.Count, "Dodawanie zdjęć");
                foreach (LinkerImage imgLocal in ImgStore)
                {
                    if (Worker.CancellationPending)
                    {
                        break;
                    }
                    //jezeli zdjecie w tescie moze byc juz dodane(porownanie obrazkow)
                    if (LinkFunctions.UnsafeCompare(imgLocal.Image, linkTw.ProductData.Images[i]))
                    {
                        // A match means the image is already in the shop, so it is neither
                        // uploaded nor added to ImgStore again.
                        zdjecieIstnieje = true;
                        //jezeli to to domyslne
                        if (LinkFunctions.UnsafeCompare(imgLocal.Image, linkTw.ProductData.DefaultImage))
                        {
                            // Only a default image already present in the shop sets this id; a
                            // freshly uploaded default is handled after the loop.
                            idDomyslnegoZdjecia = imgLocal.ImageId;
                        }
                        break;
                    }
                }
                if (!zdjecieIstnieje)
                {
                    try
                    {
                        imgFac.AddProductImage(product.id.Value, linkTw.ProductData.Images[i]);
                        List<declination> prestaImgs = imgFac.GetProductImages(product.id.Value);
                        // The new image's id is taken as the last entry of the product's image
                        // list, on the premise that the shop lists the newest upload last.
                        ImgStore.Add(new LinkerImage((int)product.id.Value, (int)prestaImgs.Last().id, linkTw.ProductData.Images[i]));                        
                    }
                    catch (Exception ex)
                    {
                        Worker?.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania zdjęcia: " + ex.Message, ERodzajInfo.Blad));
                    }
                }
            }
            if (!Worker.CancellationPending)
            {
                if(idDomyslnegoZdjecia > 0)
                {
                    // A matched default image id wins. Otherwise the last image in the shop list
                    // becomes the default, which is the default image itself when it was uploaded
                    // last in the loop.
                    product.id_default_image = idDomyslnegoZdjecia;
                }
                else
                {
                    try
                    {
                        List<declination> prestaImgs = imgFac.GetProductImages(product.id.Value);
                        if (prestaImgs != null && prestaImgs.Count > 0)
                        {
                            product.id_default_image = prestaImgs[prestaImgs.Count - 1].id;
                        }
                    }
                    catch (Exception) { }
                }
                // ExistingImages receives every shop image with its id and bytes, including the
                // ones just uploaded. This is the LinkerImage form that Kombinacje_Dodaj takes as
                // addedImages.
                linkTw.ExistingImages = ImgStore;
                ProduktyManager.Update(product);
            }
        }
        /// <summary>
        /// Metoda dodaje specyficzne ceny do produktu tylko(nie kombinacji) ze sklepu PrestaShop
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości). Metoda nie tworzy produktu automatycznie!!! Należy podać czysty produkt lub już zapisywany/aktualizowany</param>
        /// <param name="linkTw">Towar w postaci LinkerProduct</param>
        public void DodajCenySpecjalne(product product, LinkerProductBase linkTw)
        {
            // Replaces the product's specific prices. All ids found for the product are deleted,
            // then one price is added per linker entry. The reduction is an amount equal to the
            // base sell price minus the special sell price, so base 100 and special 80 give a
            // reduction of 20. An empty SpecificPrices list leaves the shop prices untouched.
            if (linkTw.SpecificPrices.Count > 0)
            {
                if (!product.id.HasValue)
                {
                    throw new Exception("Metoda może być używana tylko podczas aktualizacji produktu");
                }
                else
                {
                    SpecificPriceFactory sFac = new SpecificPriceFactory(url, user);
                    Dictionary<string, string> filters = new Dictionary<string, string>();
                    filters.Add("id_product", product.id.ToString());
                    var oldSpc = sFac.GetIdsByFilter(filters);
                    // Each deletion failure is logged on its own, and the remaining deletions
                    // continue.
                    foreach (var spci in oldSpc)
                    {
                        if (Worker.CancellationPending)
                        {
                            break;
                        }
                        try
                        {
                            sFac.Delete(spci);
                        }
                        catch (Exception ex)
                        {
                            Worker.ReportProgress(1, new WiadomoscLoga("Usuwanie specyficznej ceny nie powiodło się: " + ex.Message, ERodzajInfo.Ostrzezenie));
                        }
                    }
                    for (int i = 0; i < linkTw.SpecificPrices.Count; i++)
                    {
                        if (Worker.CancellationPending)
                        {
                            break;
                        }
                        try
                        {
                            specific_price sp = new specific_price();
                            // Dates are formatted with the invariant culture as year-month-day
                            // hours:minutes:seconds, so the machine's locale does not change the
                            // text.
                            sp.from = linkTw.SpecificPrices[i].DateFrom.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                            sp.to = linkTw.SpecificPrices[i].DateTo.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                            sp.from_quantity = linkTw.SpecificPrices[i].PriceFromQuantity;
                            sp.price = linkTw.SpecificPrices[i].PriceBuy;
                            sp.reduction = linkTw.PriceSell - linkTw.SpecificPrices[i].PriceSell;
                            sp.id_product = product.id.Value;
                            sp.reduction_type = "amount";
                            sp.id_product_attribute = 0;
                            sp.id_cart = 0;
                            // Zero ids leave the price unrestricted by cart, country, currency,
                            // customer, group and shop. id_product_attribute 0 ties it to the
                            // product rather than to a combination.
                            sp.id_country = 0;
                            sp.id_currency = 0;
                            sp.id_customer = 0;
                            sp.id_group = 0;
                            sp.id_product_attribute = 0;
                            sp.id_shop = 0;
                            sp.id_shop_group = 0;
                            sp.id_specific_price_rule = 0;
                            // reduction_tax 0 makes the amount a tax-excluded reduction.
                            sp.reduction_tax = 0;
                            sFac.Add(sp);
                        }
                        catch (Exception ex)
                        {
                            Worker.ReportProgress(1, new WiadomoscLoga("Dodawanie specyficznej ceny nie powiodło się:" + ex.Message, ERodzajInfo.Ostrzezenie));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Czyszczenie zdjęć
        /// </summary>
        /// <param name="product">Istniejący produkt (jego właściwości)</param>
        public void WyczyscZdjecia(product product)
        {
            // Deletes every image listed in the product's associations as passed in, without
            // refreshing them from the shop. The associations list itself is left unchanged, and a
            // failing delete throws and ends the loop.
            if (!product.id.HasValue)
            {
                throw new Exception("Metoda może być używana tylko podczas aktualizacji produktu");
            }
            //wyczysc zdjecia 
            ImageFactory imgFac = new ImageFactory(url, user);
            for (int i = 0; i < product.associations.images.Count; i++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }
                OnPostepPrac(i + 1, product.associations.images.Count, "Czyszczenie zdjęć");
                imgFac.DeleteProductImage(product.id.Value, product.associations.images[i].id);
            }
        }
        /// <summary>
        /// Metoda zwraca zdjęcia produktu ze sklepu
        /// </summary>
        /// <param name="p">Produkt</param>
        /// <returns></returns>
        private List<LinkerImage> PobierzZdjeciaProduktu(product p)
        {
            // Returns every shop image of the product with its id and bytes. A failure to list the
            // images yields an empty list, while a failure downloading one image throws to the
            // caller.
            ImageFactory imgFact = new ImageFactory(url, user);
            List<LinkerImage> StoreImgs = new List<LinkerImage>();
            List<declination> PrestaImgs = new List<declination>();
            try
            {
                PrestaImgs = imgFact.GetProductImages(p.id.Value);
            }
            catch (Exception) { }
            for (int i = 0; i < PrestaImgs.Count; i++)
            {
                if (Worker != null && Worker.CancellationPending)
                {
                    break;
                }
                OnPostepPrac(i + 1, p.associations.images.Count, "Analiza zdjęć");
                LinkerImage img = new LinkerImage();
                img.ProductId = (int)p.id.Value;
                img.ImageId = (int)PrestaImgs[i].id;
                img.Image = imgFact.GetProductImage(p.id.Value, PrestaImgs[i].id);                
                StoreImgs.Add(img);
            }
            return StoreImgs;
        }
        #endregion

        #region Dodawanie i aktualizacja kombinacji
        /// <summary>
        /// Sprawdza czy kombinacja o podanej referencji, istnieje w PrestaShop
        /// </summary>
        /// <param name="linkComb">Pobrana kombinacja w postaci LinkerProductBase</param>        
        /// <returns></returns>
        public combination Kombinacja_Istnieje(LinkerProductBase linkComb)
        {
            // Finds the combination for a linker reference. A reference search that returns
            // exactly one combination wins. Otherwise, when the reference contains "_", Functions
            // splits it into a product reference and a combination id. The product is then looked
            // up by that reference, and the combination is queried by product id and its own id.
            // More than one final match throws; none gives null.
            ProductOptionFactory atrFac = new ProductOptionFactory(url, user);
            ProductOptionValueFactory atrValFac = new ProductOptionValueFactory(url, user);
            CombinationFactory combFact = new CombinationFactory(url, user);
            Dictionary<string, string> filters = new Dictionary<string, string>
            {
                {"reference", linkComb.Reference }
            };
            var combiList = combFact.GetByFilter(filters);
            if (combiList == null || (combiList != null && combiList.Count > 1 || (combiList != null && combiList.Count == 0)))
            {
                if(linkComb.Reference.Contains("_"))
                {
                    string kodProduktu = Functions.Pobierz_IdProduktu(linkComb.Reference);
                    // CzyIstnieje throws when several products share the derived reference, and
                    // that exception is not caught here.
                    var prest = CzyIstnieje(kodProduktu, ERozpoznawajWg.KodProduktu);
                    if(prest != null)
                    {
                        int IdProduktu = (int)prest.id.Value;
                        string tekstIdKombinacji = Functions.Pobierz_IdKombinacji(linkComb.Reference);
                        int IdKombinacji = -1;
                        // int.TryParse writes 0 on failure, replacing the -1. An unparsable part
                        // therefore fails the positive check below, and no second query is made.
                        int.TryParse(tekstIdKombinacji, out IdKombinacji);
                        if (IdProduktu > 0 && IdKombinacji > 0)
                        {
                            filters = new Dictionary<string, string> { { "id_product", IdProduktu.ToString() }, { "id", IdKombinacji.ToString() } };
                            try
                            {
                                // A failing second query is ignored and the first result stays, so
                                // the list may still be empty or hold several combinations.
                                combiList = combFact.GetByFilter(filters);
                            }
                            catch(Exception)
                            {

                            }
                        }
                    }
                }
            }
            if (combiList != null && combiList.Count > 0)
            {
                if (combiList.Count > 1)
                {
                    throw new Exception("Istnieje " + combiList.Count + " kombinacji o takim indeksie (" + linkComb.Reference + ")");
                }
                else
                {
                    return combiList.First();
                }
            }
            return null;
        }
        /// <summary>
        /// Metoda aktualizuje kombinację
        /// </summary>
        /// <param name="combination">Aktualna kombinacja</param>
        /// <param name="linkComb">Towar ERP</param>
        /// <param name="product">Produkt w postaci product</param>
        public void Kombinacja_Aktualizuj(combination combination, LinkerProductBase linkComb, product product)
        {
            // Updates a combination. Its data changes only when AktualizujTylkoCeny is off, its
            // price impact always changes, and then it is sent to the shop. Specific prices and
            // images are not touched here.
            if (combination == null)
            {
                throw new Exception("Błąd przy aktualizowani kombinacji produktu w Prestashop - nie podano kombinacji.");
            }
            if (linkComb == null)
            {
                throw new Exception("Błąd przy aktualizowani kombinacji produktu w Prestashop - kominacja z ERP jest pusta.");
            }
            CombinationFactory combFac = new CombinationFactory(url, user);
            if(!Ustawienia.AktualizujTylkoCeny)
            {
                Kombinacja_WczytajDane(combination, linkComb, product);
            }
            Kombinacja_WczytajCenyPodstawowe(combination, linkComb, product);
            combFac.Update(combination);
        }
        /// <summary>
        /// Metoda dodaje kombinację
        /// </summary>
        /// <param name="product">Produkt w postaci product</param>
        /// <param name="linkComb">Towar ERP</param>
        /// <param name="addedImages">Lista zdjęć do dodania.</param>
        /// <param name="isDefalut">Domyślny atrybut do produktu. Jeżeli ustawione na TRUE, trzeba podać atrybuty!</param>
        /// <returns></returns>
        public int Kombinacje_Dodaj(product product, LinkerProductBase linkComb, List<LinkerImage> addedImages, bool isDefalut = false)
        {
            // Adds a combination to a saved product, which needs at least one attribute pair. Once
            // the combination is saved, its id is appended to the product's in-memory
            // associations. Specific prices and images are then set, each logging its own errors.
            // Returns the new combination id.
            if (product == null)
            {
                throw new Exception("Błąd przy dodawaniu kombinacji produktu w Prestashop - nie podano produktu.");
            }
            if (linkComb.FeaturesForOrder.Count == 0)
            {
                throw new Exception("Błąd przy dodawaniu kombinacji produktu w Prestashop - towar z ERP nie posiada atrybutów kombinacji.");
            }
            CombinationFactory combFac = new CombinationFactory(url, user);
            combination Kombinacja = new combination();
            Kombinacja.id_product = product.id;
            if (!product.id_default_combination.HasValue)
            {
                // default_on is set only when the product has no default combination yet;
                // otherwise it is left unset.
                Kombinacja.default_on = isDefalut ? 1 : 0;
            }
            Kombinacja_WczytajDane(Kombinacja, linkComb, product);
            Kombinacja_WczytajCenyPodstawowe(Kombinacja, linkComb, product);
            Kombinacja = combFac.Add(Kombinacja);
            AuxEntities.combinations nowaKombinacjaProduktu = new AuxEntities.combinations();
            nowaKombinacjaProduktu.id = Kombinacja.id.Value;
            // Only the in-memory product gains this association; the product itself is not saved
            // here.
            product.associations.combinations.Add(nowaKombinacjaProduktu);
            try
            {
                Kombinacja_DodajCenySpecjalne(Kombinacja, linkComb, product);
            }
            catch(Exception ex)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Błąd dodawania cen specjalnych: " + ex.Message, ERodzajInfo.Ostrzezenie));
            }
            try
            {
                // addedImages supplies shop image ids for byte matching, in the form DodajZdjecia
                // stores in ExistingImages. A null list throws, and the error is logged here as a
                // warning.
                Kombinacja_UstawZdjecia(Kombinacja, linkComb, product, addedImages);
            }
            catch(Exception ex)
            {
                Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania zdjęć: " + ex.Message, ERodzajInfo.Ostrzezenie));
            }
            return (int)Kombinacja.id.Value;
        }
        /// <summary>
        /// Metoda czyszczenia kombinacji
        /// </summary>
        /// <param name="product">Produkt</param>
        public void Kombinacje_Wyczysc(product product)
        {
            // Deletes each combination listed in the product's associations by its id. The list is
            // not cleared, and a failing delete throws.
            CombinationFactory combFac = new CombinationFactory(url, user);
            for (int i = 0; i < product.associations.combinations.Count; i++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }
                OnPostepPrac(i + 1, product.associations.combinations.Count, "Czyszczenie kombinacji");
                combFac.Delete(product.associations.combinations[i].id);
            }
        }
        /// <summary>
        /// Metoda wczytuje podstawowe dane towaru ERP do kombinacji PrestaShop
        /// </summary>
        /// <param name="combination">Istniejąca kombinacja (jej właściwości). Metoda nie tworzy kombinacji automatycznie!!! Należy podać czystą kombinacje lub już zapisywaną/aktualizowaną</param>
        /// <param name="linkComb">Towar w postaci LinkerProductBase</param>
        /// <param name="product">Produkt PrestaShop (przydatne podczas aktualizacji, jeżeli kombinacja istnieje i można uzupełnić atrybuty)</param>
        private void Kombinacja_WczytajDane(combination combination, LinkerProductBase linkComb, product product)
        {
            // Fills the reference, barcode, supplier reference, minimal quantity and attribute
            // values of a combination. Missing groups and values are created in the shop and
            // cached. Values are only ever added, so attribute values already on the combination
            // stay.
            ProductOptionFactory optFac = new ProductOptionFactory(url, user);
            ProductOptionValueFactory optValFac = new ProductOptionValueFactory(url, user);
            CombinationFactory combiFac = new CombinationFactory(url, user);
            // The setting is checked here too, so with AktualizujTylkoCeny on, Kombinacje_Dodaj
            // sends a combination without these fields or attribute values.
            if (!Ustawienia.AktualizujTylkoCeny)
            {
                // Without barcodes, ean13 is set to an empty string, replacing any earlier value.
                combination.ean13 = linkComb.BarCodes.Count > 0 ? linkComb.BarCodes[0] : "";
                combination.reference = linkComb.Reference;
                if (linkComb.SupplierReference != "")
                {
                    combination.supplier_reference = linkComb.SupplierReference;
                }
                combination.minimal_quantity = linkComb.MinimalQuantity;
                for (int i = 0; i < linkComb.FeaturesForOrder.Count; i++)
                {
                    if (Worker.CancellationPending)
                    {
                        break;
                    }
                    OnPostepPrac(i + 1, linkComb.FeaturesForOrder.Count, "Dodawanie atrybutów");
                    try
                    {
                        // Groups are matched by name in Ustawienia.IdJezyka, case-insensitively.
                        // DodajAtrybut throws when the shop returns no id, and the catch logs that
                        // pair.
                        var option = AtrybutyProduktow.Where(a => a.name.Where(n => n.id == Ustawienia.IdJezyka).First().Value.ToLower() == linkComb.FeaturesForOrder[i].Feature.ToLower()).FirstOrDefault();
                        if (option == null)
                        {
                            option = DodajAtrybut(linkComb.FeaturesForOrder[i].Feature);
                            AtrybutyProduktow.Add(option);
                        }
                        if (option != null)
                        {
                            // Values are searched within the matched group, and a value created by
                            // DodajWartoscAtrybutu is cached for the following pairs.
                            var value = WartosciAtrybutowProduktow.Where(w => w.id_attribute_group == option.id && w.name.Where(v => v.id == Ustawienia.IdJezyka).First().Value.ToLower() == linkComb.FeaturesForOrder[i].Value.ToLower()).FirstOrDefault();
                            if (value == null)
                            {
                                value = DodajWartoscAtrybutu((int)option.id.Value, linkComb.FeaturesForOrder[i].Value);
                                WartosciAtrybutowProduktow.Add(value);
                            }
                            AuxEntities.product_option_value combiOpt = new AuxEntities.product_option_value();
                            combiOpt.id = value.id.Value;
                            if (!combination.associations.product_option_values.Any(v => v.id == combiOpt.id))
                            {
                                combination.associations.product_option_values.Add(combiOpt);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Worker.ReportProgress(1, new WiadomoscLoga("Błąd dodawania atrybutu: " + linkComb.FeaturesForOrder[i].Feature + " wartości: " + linkComb.FeaturesForOrder[i].Value + " - " + ex.Message, ERodzajInfo.Blad));
                    }
                }
            }
        }
        /// <summary>
        /// Metoda wczytuje ceny podstawowe towaru ERP do kombinacji PrestaShop
        /// </summary>
        /// <param name="combination">Istniejąca kombinacja (jej właściwości). Metoda nie tworzy kombinacji automatycznie!!! Należy podać czystą kombinacje lub już zapisywaną/aktualizowaną</param>
        /// <param name="linkComb">Towar w postaci LinkerProductBase</param>
        /// <param name="product">Produkt PrestaShop (przydatne podczas aktualizacji, jeżeli kombinacja istnieje i można uzupełnić atrybuty)</param>
        private void Kombinacja_WczytajCenyPodstawowe(combination combination, LinkerProductBase linkComb, product product)
        {
            // The wholesale price is absolute, but price is stored as an impact on the product
            // price. Product 100 and combination 120 give +20, and combination 90 gives -10. Both
            // branches come to PriceSell minus product.price.
            combination.wholesale_price = linkComb.PriceBuy;
            if(product.price > linkComb.PriceSell)
            {
                combination.price = -(product.price - linkComb.PriceSell);
            }
            else
            {
                combination.price = (linkComb.PriceSell - product.price);
            }
        }
        /// <summary>
        /// Metoda dodaje specyficzne ceny towaru ERP do kombinacji PrestaShop
        /// </summary>
        /// <param name="combination">Istniejąca kombinacja (jej właściwości). Metoda nie tworzy kombinacji automatycznie!!! Należy podać czystą kombinacje lub już zapisywaną/aktualizowaną</param>
        /// <param name="linkComb">Towar w postaci LinkerProductBase</param>
        /// <param name="product">Produkt PrestaShop (przydatne podczas aktualizacji, jeżeli kombinacja istnieje i można uzupełnić atrybuty)</param>
        private void Kombinacja_DodajCenySpecjalne(combination combination, LinkerProductBase linkComb, product product)
        {
            // Replaces a saved combination's specific prices the way DodajCenySpecjalne does for
            // products. It filters by id_product_attribute and sets that id on each new price. One
            // catch surrounds the deletion loop, so the first failed deletion stops the rest.
            if (linkComb.SpecificPrices.Count > 0)
            {
                if (!combination.id.HasValue)
                {
                    throw new Exception("Metoda może być używana tylko podczas aktualizacji");
                }
                if (!product.id.HasValue)
                {
                    throw new Exception("ID produktu nie może być puste");
                }
                else
                {
                    SpecificPriceFactory sFac = new SpecificPriceFactory(url, user);
                    try
                    {
                        Dictionary<string, string> filters = new Dictionary<string, string>();
                        filters.Add("id_product_attribute", combination.id.ToString());
                        var oldSpc = sFac.GetIdsByFilter(filters);
                        foreach (var spci in oldSpc)
                        {
                            if (Worker.CancellationPending)
                            {
                                break;
                            }
                            sFac.Delete(spci);
                        }
                    }
                    catch (Exception ex)
                    {
                        Worker.ReportProgress(1, new WiadomoscLoga("Usuwanie specyficznej ceny nie powiodło się: " + ex.Message, ERodzajInfo.Ostrzezenie));
                    }
                    for (int i = 0; i < linkComb.SpecificPrices.Count; i++)
                    {
                        if (Worker.CancellationPending)
                        {
                            break;
                        }
                        try
                        {
                            specific_price sp = new specific_price();
                            sp.from = linkComb.SpecificPrices[i].DateFrom.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                            sp.to = linkComb.SpecificPrices[i].DateTo.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                            sp.from_quantity = linkComb.SpecificPrices[i].PriceFromQuantity;
                            sp.price = linkComb.SpecificPrices[i].PriceBuy;
                            // The reduction uses the combination's own sell price, so combination
                            // 120 and special 100 give 20.
                            sp.reduction = linkComb.PriceSell - linkComb.SpecificPrices[i].PriceSell;
                            sp.id_product = product.id.Value;
                            sp.reduction_type = "amount";
                            sp.id_product_attribute = combination.id.Value;
                            sp.id_cart = 0;
                            sp.id_country = 0;
                            sp.id_currency = 0;
                            sp.id_customer = 0;
                            sp.id_group = 0;
                            sp.id_shop = 0;
                            sp.id_shop_group = 0;
                            sp.id_specific_price_rule = 0;
                            sp.reduction_tax = 0;
                            sFac.Add(sp);
                        }
                        catch (Exception ex)
                        {
                            Worker.ReportProgress(1, new WiadomoscLoga("Dodawanie specyficznej ceny nie powiodło się: " + ex.Message, ERodzajInfo.Ostrzezenie));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Metoda wczytuje aktualne zdjęcia towaru ERP do kombinacji PrestaShop
        /// </summary>
        /// <param name="combination">Istniejąca kombinacja (jej właściwości). Metoda nie tworzy kombinacji automatycznie!!! Należy podać czystą kombinacje lub już zapisywaną/aktualizowaną</param>
        /// <param name="linkComb">Towar w postaci LinkerProductBase</param>
        /// <param name="product">Produkt PrestaShop (przydatne podczas aktualizacji, jeżeli kombinacja istnieje i można uzupełnić atrybuty)</param>
        private void Kombinacja_UstawZdjecia(combination combination, LinkerProductBase linkComb, product product, List<LinkerImage> addedImages)
        {
            // Links a combination to product images that are already uploaded. Each linker image,
            // plus DefaultImage appended to the list, is compared byte by byte with addedImages.
            // Every matching shop image id is attached once. The combination is then sent unless
            // cancelled.
            if (addedImages == null)
            {
                throw new Exception("Należy podać aktualnie dodane zdjęcia");
            }
            CombinationFactory combFac = new CombinationFactory(url, user);
            ImageFactory imgFac = new ImageFactory(url, user);
            // DefaultImage is appended even when it is null, and the append changes the linker
            // object the caller passed.
            linkComb.Images.Add(linkComb.DefaultImage);
            for (int i = 0; i < linkComb.Images.Count; i++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }
                OnPostepPrac(i + 1, linkComb.Images.Count, "Ustawianie zdjęć kombinacji");
                foreach (LinkerImage imgLocal in addedImages)
                {
                    if (Worker.CancellationPending)
                    {
                        break;
                    }
                    //jezeli zdjecie w tescie moze byc juz dodane(porownanie obrazkow)
                    if (LinkFunctions.UnsafeCompare(imgLocal.Image, linkComb.Images[i]))
                    {
                        AuxEntities.image img = new AuxEntities.image();
                        img.id = imgLocal.ImageId;
                        // An image already linked to the combination is not added twice.
                        if (!combination.associations.images.Any(cimg => cimg.id == img.id))
                        {
                            combination.associations.images.Add(img);
                        }
                    }
                }
            }
            if (!Worker.CancellationPending)
            {
                combFac.Update(combination);
            }
        }
        /// <summary>
        /// Dodaje nowy atrybut do PrestaShop
        /// </summary>
        /// <param name="nazwaAtrybutu">Podaj nazwę atrybutu. Pola <em>Public Name</em> i <em>Name</em> dostaną taką samą wartość</param>
        /// <returns></returns>
        private product_option DodajAtrybut(string nazwaAtrybutu)
        {
            // Creates an attribute group named nazwaAtrybutu in Ustawienia.IdJezyka, using it as
            // both name and public name, with the select type. A result without an id throws.
            ProductOptionFactory optFac = new ProductOptionFactory(url, user);
            product_option newOption = new product_option();
            language lang = new language();
            lang.id = Ustawienia.IdJezyka;
            lang.Value = nazwaAtrybutu;
            newOption.name.Add(lang);
            newOption.public_name.Add(lang);
            newOption.group_type = "select";
            newOption = optFac.Add(newOption);
            if(!newOption.id.HasValue)
            {
                throw new Exception("API sklepu nie zwróciło błędu podczas dodawania atrybutu " + nazwaAtrybutu + ", ale nie można pobrać jego ID");
            }
            return newOption;
        }
        /// <summary>
        /// Dodaje wartość do tablicy atrybutów w PrestaShop
        /// </summary>
        /// <param name="idAtrybutu">ID atrybutu do którego należy dodać wartość</param>
        /// <param name="wartosc">Wartość do dodania</param>
        /// <returns></returns>
        private product_option_value DodajWartoscAtrybutu(int idAtrybutu, string wartosc)
        {
            // Creates a value in group idAtrybutu. A purely numeric value such as "42" is added
            // and then always looked up by group and name. An add error is therefore ignored
            // whenever the value can be found, and the captured message is thrown only when
            // nothing is found. A non-numeric value such as "XL" is added directly, and its errors
            // propagate.
            ProductOptionValueFactory optValFac = new ProductOptionValueFactory(url, user);
            product_option_value newValue = new product_option_value();
            language lang = new language();
            lang.Value = wartosc;
            lang.id = Ustawienia.IdJezyka;
            newValue.name.Add(lang);
            newValue.id_attribute_group = idAtrybutu;
            // color is set to an empty string on every new value.
            newValue.color = "";
            int test;
            if (int.TryParse(wartosc, out test))
            {
                string prestaErr = "";
                try
                {
                    newValue = optValFac.Add(newValue);
                }
                catch (Exception ex)
                {
                    prestaErr = ex.Message;
                }
                Dictionary<string, string> filters = new Dictionary<string, string>
                {
                    { "id_attribute_group", idAtrybutu.ToString() },
                    { "name", wartosc}
                };
                newValue = optValFac.GetByFilter(filters, null, "1").FirstOrDefault();
                if (newValue == null)
                {
                    // prestaErr is empty when the add succeeded but the lookup still found
                    // nothing.
                    throw new Exception(prestaErr);
                }
            }
            else
            {
                newValue = optValFac.Add(newValue);
            }
            // Both paths end with this id check, so a returned value without an id throws with the
            // group id in the message.
            if (!newValue.id.HasValue)
            {
                throw new Exception("API sklepu nie zwróciło błędu podczas dodawania wartości " + wartosc + " do atrybutu o ID=" + idAtrybutu.ToString() + ", ale nie można pobrać ID tej wartości");
            }
            return newValue;
        }
        #endregion
    }
}
