/*
 * Keeps in-memory copies of a shop's stock rows, products and combinations fetched through the
 * factories. It matches linked items against them and queues the stock rows whose quantity
 * changes, then sends the queue in one list update. The constructor registers the instance as
 * PrestaHelper.Stany, and DodajDoWyslania does its lookups through that registered instance. Each
 * lookup loads its list on first use, when the list is null or empty. The usual order is
 * DodajDoWyslania for each item, then WyslijStany, then CzyscPamiec; loading the stock rows again
 * empties the queue.
 */
using LinkerObjects;
using PrestaAPI.Entities;
using PrestaAPI.Factories;
using PrestaAPI.Lib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PrestaAPI
{
    public class StanyHelper
    {
        private String url, user;
        /// <summary>
        /// Progress callback taking a step index, a total and a description. The fetch methods call
        /// it with no null check, so it must be set before any of them runs.
        /// </summary>
        public delegate void PostepPrac(int idx, int suma, String opisPrac = "");
        public PostepPrac OnPostepPrac;

        /// <summary>
        /// Optional; log messages are only reported while it is set.
        /// </summary>
        public BackgroundWorker Worker;

        /// <summary>
        /// Each factory gets the shop address and the API key, with an empty third argument.
        /// </summary>
        public ProductFactory ProduktyManager;
        public StockAvailableFactory StanyManager;
        public CombinationFactory KombinacjeManager;

        List<stock_available> Stany = new List<stock_available>();
        List<product> ProduktyProste = new List<product>();
        List<combination> KombinacjeProste = new List<combination>();

        /// <summary>
        /// Queue read by WyslijStany. It holds the same objects as Stany, so a quantity set through
        /// either list shows in both.
        /// </summary>
        List<stock_available> StanyDoZmiany = new List<stock_available>();

        public StanyHelper(string adresWww, String apiKlucz)
        {
            url = adresWww; user = apiKlucz;
            PrestaHelper.Stany = this;
            ProduktyManager = new ProductFactory(url, user, "");
            StanyManager = new StockAvailableFactory(url, user, "");
            KombinacjeManager = new CombinationFactory(url, user, "");
        }

        /// <summary>
        /// Replaces the stock cache with every row from the shop and starts a new, empty queue, so
        /// anything queued earlier is dropped.
        /// </summary>
        public List<stock_available> PobierzStany()
        {
            Stany = null;
            OnPostepPrac(1, 1, "Pobieranie stanów ze sklepu");

            Stany = new List<stock_available>();
            StanyDoZmiany = new List<stock_available>();
            Stany = StanyManager.GetAll();

            if (Worker != null)
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano aktualne stany ze sklepu (" + Stany.Count.ToString() + ")", ERodzajInfo.Informacja));

            return Stany;
        }

        public List<product> PobierzProdukty()
        {
            ProduktyProste = null;
            OnPostepPrac(1, 1, "Pobieranie produktów ze sklepu do mapowania stanów");

            ProduktyProste = new List<product>();

            ProduktyProste = ProduktyManager.GetAllSimple(null);
            if (Worker != null)
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano produkty ze sklepu", ERodzajInfo.Informacja));

            return ProduktyProste;
        }

        public List<combination> PobierzKombinacje()
        {
            KombinacjeProste = null;
            OnPostepPrac(1, 1, "Pobieranie kombinacji ze sklepu do mapowania stanów");

            KombinacjeProste = new List<combination>();
            KombinacjeProste = KombinacjeManager.GetAllSimple();
            if (Worker != null)
                Worker.ReportProgress(1, new WiadomoscLoga("Pobrano kombinacje ze sklepu", ERodzajInfo.Informacja));

            return KombinacjeProste;
        }

        /// <summary>
        /// Matches by reference first, ignoring case. If that fails, it takes an ID out of the
        /// reference, and both that ID and the product name in language Ustawienia.IdJezyka must
        /// match, ignoring case. First throws for a product that has that ID but no name in that
        /// language.
        /// </summary>
        product ZnajdzProdukt(LinkerProductBase linkTw)
        {
            if (ProduktyProste == null || (ProduktyProste != null && ProduktyProste.Count == 0))
                PobierzProdukty();

            product pr = ProduktyProste.Where(p => p.reference.ToLower() == linkTw.Reference.ToLower()).FirstOrDefault();

            if (pr == null)
            {
                var idZReferencji = Functions.Pobierz_IdProduktu(linkTw.Reference);

                int idParsed = -1;

                if (int.TryParse(idZReferencji, out idParsed))
                    pr = ProduktyProste.Where(p => ( p.id == idParsed && p.name.Where(l => l.id == Ustawienia.IdJezyka).First().Value.ToLower() == linkTw.Name.ToLower())).FirstOrDefault();
            }

            return pr;
        }

        /// <summary>
        /// Uses the same reference match as ZnajdzProdukt, but its fallback compares only the ID
        /// taken from the reference, with no name check.
        /// </summary>
        combination ZnajdzKombinacje(LinkerProductBase linkTw)
        {
            if (KombinacjeProste == null || (KombinacjeProste != null && KombinacjeProste.Count == 0))
                PobierzKombinacje();

            combination cb = KombinacjeProste.Where(p => p.reference.ToLower() == linkTw.Reference.ToLower()).FirstOrDefault();

            if (cb == null)
            {
                var idZReferencji = Functions.Pobierz_IdKombinacji(linkTw.Reference);
                
                int idParsed = -1;

                if (int.TryParse(idZReferencji, out idParsed))
                    cb = KombinacjeProste.Where(p => p.id == idParsed).FirstOrDefault();
            }

            return cb;
        }

        public stock_available ZnajdzStan(int idProduct, int idComb = -1)
        {
            if (Stany == null || (Stany != null && Stany.Count == 0))
                PobierzStany();

            stock_available sa = null;

            // Without a combination ID this returns the product's own stock row
            // (id_product_attribute 0).
            if (idComb > 0)
                sa = Stany.Where(s => s.id_product == idProduct && s.id_product_attribute == idComb).FirstOrDefault();
            else
                sa = Stany.Where(s => s.id_product == idProduct && s.id_product_attribute == 0).FirstOrDefault();

            return sa;
        }

        /// <summary>
        /// Sets the cached stock row to the new quantity in place and queues it when the quantity
        /// differs; an equal quantity queues nothing.
        /// </summary>
        public void DodajDoWyslania(Decimal stanNowy, LinkerProductBase linkTw, LinkerProductBase linkComb = null)
        {
            combination cb = null;

            if (linkComb != null)
            {
                cb = PrestaHelper.Stany.ZnajdzKombinacje(linkComb);


                if (cb != null)
                {
                    var stan = PrestaHelper.Stany.ZnajdzStan((int)cb.id_product.Value, (int)cb.id.Value);

                    if (stan != null && stan.quantity != stanNowy)
                    {
                        stan.quantity = stanNowy;
                        StanyDoZmiany.Add(stan);
                    }
                }
            }


            // The product path runs when no combination link was given or the combination was not
            // found. If a combination was found but its stock row is missing or already equal, the
            // method stops here without trying the product.
            if (cb == null)
            {
                product pr = PrestaHelper.Stany.ZnajdzProdukt(linkTw);

                if (pr != null)
                {
                    var stan = PrestaHelper.Stany.ZnajdzStan((int)pr.id.Value);

                    if (stan != null && stan.quantity != stanNowy)
                    {
                        // If the same stock record is already queued, the new quantity replaces the
                        // queued one. For example, 3 queued and then 5 gives 5.
                        if (StanyDoZmiany.Where(s => s.id == stan.id).FirstOrDefault() != null)
                            stan.quantity = stanNowy;
                        else
                        {
                            stan.quantity = stanNowy;
                            StanyDoZmiany.Add(stan);
                        }
                    }

                    if (pr != null)
                    {
                        GC.SuppressFinalize(pr);
                        pr = null;
                    }
                }
            }
        }

        /// <summary>
        /// Empties and drops the queue, the stock cache and the product cache; the combination
        /// cache stays. Any exception is swallowed, so if a list is already null the steps after it
        /// are skipped. Afterwards WyslijStany returns 0, and the next ZnajdzStan reloads the stock
        /// rows, which also creates a new queue.
        /// </summary>
        public void CzyscPamiec()
        {
            try
            {
                for (int i = 0; i < StanyDoZmiany.Count; i++)
                {
                    stock_available st = StanyDoZmiany[i];

                    if (st != null)
                    {
                        GC.SuppressFinalize(st);
                        st = null;
                    }
                }

                StanyDoZmiany.Clear();
                StanyDoZmiany = null;
                Stany.Clear();
                Stany = null;
                ProduktyProste.Clear();
                ProduktyProste = null;
            }
            catch(Exception)
            { }
        }

        /// <summary>
        /// Returns the count of rows the list update returns, -1 when the update returns null, and
        /// 0 when nothing is queued.
        /// </summary>
        public int WyslijStany(Boolean demo = false)
        {

            if(StanyDoZmiany != null && StanyDoZmiany.Count > 0)
            {
                // The parent row (id_product_attribute 0) of each queued combination is set in the
                // cached list to the sum of its combination rows there. For example, a parent at 2
                // and combinations at 4 and 6 become 10. The parent is only sent if it is in the
                // queue itself.
                for (int i = 0; i < StanyDoZmiany.Count; i++)
                {
                    if (StanyDoZmiany[i].id_product_attribute > 0)
                    {
                        var parent = Stany.Where(s => s.id_product == StanyDoZmiany[i].id_product && s.id_product_attribute == 0).FirstOrDefault();

                        parent.quantity = Stany.Where(s => s.id_product == parent.id_product && s.id_product_attribute > 0).Sum(s => s.quantity);
                    }
                }


                // In demo mode only the first 10 queued rows are sent; for example, 25 queued rows
                // give 10 sent.
                if (demo && StanyDoZmiany.Count > 10)
                {
                    StanyDoZmiany = StanyDoZmiany.Take(10).ToList();
                    if (Worker != null)
                        Worker.ReportProgress(1, new WiadomoscLoga("Wersja demo, więc ograniczono ilość pozycji do 10", ERodzajInfo.Ostrzezenie));
                }

                var wynik = StanyManager.UpdateList(StanyDoZmiany);

                if (wynik != null)
                    return wynik.Count;
                else
                    return -1;
            }
            else
            {
                if (Worker != null)
                    Worker.ReportProgress(1, new WiadomoscLoga("Nie wykryto stanów wymagających edycji", ERodzajInfo.Informacja));



                return 0;
            }
        }

        /// <summary>
        /// Wylicza stan główny na podstawie kombinacji
        /// </summary>
        public void Stan_AktualizujGlownyWgKombinacji(int productId)
        {
            var prod = PrestaHelper.Produkty.CzyIstnieje(productId);

            if (prod != null && prod.associations.stock_availables.Count > 1)
            {
                Decimal suma = 0;

                // Starts at index 1, so the first association is taken as the main row and left
                // out; for example, associations main, 4 and 6 give 10. Each row is fetched from
                // the shop, not from the cache.
                for(int i =1; i < prod.associations.stock_availables.Count; i++)
                {
                    var st = StanyManager.Get(prod.associations.stock_availables[i].id);
                    suma += st.quantity;
                }

                Dictionary<String, String> dict = new Dictionary<string, string>();
                dict.Add("id_product", productId.ToString());
                dict.Add("id_product_attribute", "0");

                // Filtering by id_product and id_product_attribute 0 gives the main row.
                var stanGlowny = StanyManager.GetByFilter(dict, null, null).FirstOrDefault();

                stanGlowny.quantity = suma;
                StanyManager.Update(stanGlowny);
            }
        }
    }
}
