/*
 * Finds or creates Sfera assortment properties and features, collects distinct names and feature
 * lists from imported LinkerProduct items and their combinations, and reads assortment names, Id
 * lists and modification dates. Uzupelnij_Wlasciwosc resolves a property by name, then resolves a
 * feature by value and links the two, saving through the editable objects and disposing them. The
 * collecting methods walk each product and then each of its combinations, stop at the next product
 * once Worker.CancellationPending is set, and report progress after each product.
 * PobierzWszystkieCechy fills the shared ListaWszystkichCech field instead of returning a list.
 * The LinkerProductBase date lookup tries the model first and then the single assortment.
 */
using ERPnexo.eLinkerSupport;
using InsERT.Mox.DatabaseAccess;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using LinkerObjects;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace ERPnexo
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Returns the Wlasciwosc row named by NazwaWlasciwosci, creating it if absent, after
        /// making sure the feature named by WartoscWlasciwosci exists and is linked to that
        /// property. Names are matched case-insensitively by lowering both sides, so "Kolor" finds
        /// "kolor". Either block is skipped when its text is empty.
        /// </summary>
        private Wlasciwosc Uzupelnij_Wlasciwosc(ArtoWlasciwosc preWlasciwosc)
        {
            var wlasciwosci = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IWlasciwosci>();
            InsERT.Moria.Asortymenty.IWlasciwosc Wl = null;

            //Nazwa wlasciwości
            if (preWlasciwosc.NazwaWlasciwosci != "")
            {
                // All properties are scanned, and when several names differ only in case the first
                // one returned wins.
                var wlszukana = wlasciwosci.Dane.Wszystkie().Where(w => w.Nazwa.ToLower() == preWlasciwosc.NazwaWlasciwosci.ToLower()).FirstOrDefault();

                if (wlszukana != null) // jest taka właściwość
                {
                    // Znajdz opens an editable object for the existing row, so the link below goes
                    // through the same kind of object as a newly created property.
                    Wl = wlasciwosci.Znajdz(wlszukana);
                }
                else
                {// nie ma takiej właściwości
                    // A new property gets the same text as both its Symbol and its Nazwa.
                    Wl = wlasciwosci.Utworz();
                    Wl.Dane.Symbol = preWlasciwosc.NazwaWlasciwosci;
                    Wl.Dane.Nazwa = preWlasciwosc.NazwaWlasciwosci;

                    // A failed save prints the errors, releases the object and throws with the
                    // text from Rozszerzenia.getBledy(), so no feature is touched.
                    if (!Wl.Zapisz())
                    {
                        Wl.WypiszBledy();
                        Wl.Dispose();
                        throw new Exception("Błąd podczas dodawania właściwości modelu " + preWlasciwosc.NazwaWlasciwosci + ": " + Rozszerzenia.getBledy());
                    }
                }
            }

            //Wartosc wlasciwosci
            if (preWlasciwosc.WartoscWlasciwosci != "")
            {
                var Cechy = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.ICechyAsortymentu>();
                // The feature is searched among all features, not only among those already linked
                // to this property.
                var szukanaCecha = Cechy.Dane.Wszystkie().Where(c => c.Nazwa.ToLower() == preWlasciwosc.WartoscWlasciwosci.ToLower()).FirstOrDefault();
                InsERT.Moria.Asortymenty.ICechaAsortymentu Cecha = null;
                if (szukanaCecha == null)  //nie ma takiej cechy
                {
                    // Any failure in this block, including the one thrown after a failed save, is
                    // rethrown with a "Dodawanie cechy" prefix and only the inner message, without
                    // the inner exception.
                    try
                    {
                        // The created feature stays open for the link below and is disposed after
                        // it, as a found one is.
                        Cecha = Cechy.Utworz();
                        Cecha.Dane.Nazwa = preWlasciwosc.WartoscWlasciwosci;
                        if (Cecha.Zapisz())
                        {
                            // szukanaCecha now holds the saved row, so the Id comparison below
                            // works for a new feature as well as a found one.
                            szukanaCecha = Cecha.Dane;
                        }
                        else
                        {
                            Cecha.WypiszBledy();
                            Cecha.Dispose();
                            throw new Exception(Rozszerzenia.getBledy());
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Dodawanie cechy niepowiodło się: " + ex.Message);
                    }
                }
                else
                {
                    Cecha = Cechy.Znajdz(szukanaCecha);
                }

                // The link is added only when the property does not already list this feature by
                // Id, so a second call with the same pair saves nothing.
                if (!Wl.Dane.CechyAsortymentu.Any(c => c.Id == szukanaCecha.Id))
                {
                    try
                    {
                        // The link is made from the feature side, which is why the feature and not
                        // the property is saved next.
                        Cecha.Dane.Wlasciwosci.Add(Wl.Dane);
                    }
                    catch (Exception ex)
                    {
                        // Both editable objects are released before throwing, since the normal
                        // disposal further down is skipped.
                        Cecha.Dispose();
                        Wl.Dispose();
                        throw new Exception("Błąd podczas dodawania cechy do właściwości " + preWlasciwosc.WartoscWlasciwosci + ": " + ex.Message);
                    }

                    if (!Cecha.Zapisz())
                    {
                        Cecha.WypiszBledy();
                        Cecha.Dispose();
                        Wl.Dispose();
                        throw new Exception("Błąd podczas zapisywania właściwości modelu " + preWlasciwosc.WartoscWlasciwosci + ": " + Rozszerzenia.getBledy());
                    }
                }

                if (Cecha != null)
                {
                    Cecha.Dispose();
                }
            }

            // The property row is read again by Id from the data set before Wl is disposed, and
            // that row is what the caller gets.
            var wlasciwosc = wlasciwosci.Dane.Wszystkie().Where(w => w.Id == Wl.Dane.Id).FirstOrDefault();

            if (Wl != null)
            {
                Wl.Dispose();
            }

            return wlasciwosc;
        }

        #region Pobieranie nazw głównych

        /// <summary>
        /// Collects manufacturer names from each product and each of its combinations, keeping the
        /// first spelling of every case-insensitive name and skipping empty ones. For "Acme",
        /// "ACME" and "" the result is ["Acme"]. Each new name is checked against the whole list,
        /// so the work grows with the square of the number of names.
        /// </summary>
        public List<string> PobierzWszystkichProducentow(List<LinkerProduct> listaTw)
        {
            List<string> Lista = new List<string>();
            for (int x = 0; x < listaTw.Count; x++)
            {
                // Cancellation is checked once per product; the names gathered so far are still
                // returned.
                if (Worker.CancellationPending)
                {
                    break;
                }

                LinkerProduct linkTw = listaTw[x];
                // FirstOrDefault yields null only when no listed name matches, which marks the
                // name as new.
                if (Lista.Where(p => p.ToLower() == linkTw.ProductData.ManufacturerName.ToLower()).FirstOrDefault() == null)
                {
                    if (listaTw[x].ProductData.ManufacturerName != "")
                    {
                        Lista.Add(listaTw[x].ProductData.ManufacturerName);
                    }
                }

                for (int c = 0; c < listaTw[x].Combinations.Count; c++)
                {
                    LinkerProductCombination linkComb = listaTw[x].Combinations[c];
                    if (Lista.Where(p => p.ToLower() == linkComb.ProductData.ManufacturerName.ToLower()).FirstOrDefault() == null)
                    {
                        if (listaTw[x].Combinations[c].ProductData.ManufacturerName != "")
                        {
                            Lista.Add(listaTw[x].Combinations[c].ProductData.ManufacturerName);
                        }
                    }
                }

                // Progress is reported after each product as its position and the total, for
                // example 3 of 10.
                OnPostepPracZOpisem(x + 1, listaTw.Count, "Pobieranie producentów");
            }

            return Lista;
        }

        /// <summary>
        /// Same collection as for manufacturers, over ProductData.Unity. linkTw and linkComb are
        /// declared outside the loop, but each Where is run at once, so its lambda reads the
        /// current item.
        /// </summary>
        public List<string> PobierzWszystkieNazwyJM(List<LinkerProduct> listaTw)
        {
            List<string> Lista = new List<string>();
            LinkerProduct linkTw = null;
            LinkerProductCombination linkComb = null;
            for (int x = 0; x < listaTw.Count; x++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }

                linkTw = listaTw[x];
                if (Lista.Where(p => p.ToLower() == linkTw.ProductData.Unity.ToLower()).FirstOrDefault() == null)
                {
                    if (listaTw[x].ProductData.Unity != "")
                    {
                        Lista.Add(listaTw[x].ProductData.Unity);
                    }
                }

                for (int c = 0; c < listaTw[x].Combinations.Count; c++)
                {
                    linkComb = listaTw[x].Combinations[c];
                    if (Lista.Where(p => p.ToLower() == linkComb.ProductData.Unity.ToLower()).FirstOrDefault() == null)
                    {
                        if (listaTw[x].Combinations[c].ProductData.Unity != "")
                        {
                            Lista.Add(listaTw[x].Combinations[c].ProductData.Unity);
                        }
                    }
                }

                // The null-conditional call skips reporting when no handler is attached.
                OnPostepPracZOpisem?.Invoke(x + 1, listaTw.Count, "Pobieranie jednostek miar");
            }

            return Lista;
        }

        /// <summary>
        /// Same collection as for manufacturers, over ProductData.SupplierName.
        /// </summary>
        public List<string> PobierzWszystkichDostawcow(List<LinkerProduct> listaTw)
        {
            List<string> Lista = new List<string>();
            for (int x = 0; x < listaTw.Count; x++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }

                LinkerProduct linkTw = listaTw[x];
                if (Lista.Where(p => p.ToLower() == linkTw.ProductData.SupplierName.ToLower()).FirstOrDefault() == null)
                {
                    if (listaTw[x].ProductData.SupplierName != "")
                    {
                        Lista.Add(listaTw[x].ProductData.SupplierName);
                    }
                }

                for (int c = 0; c < listaTw[x].Combinations.Count; c++)
                {
                    LinkerProductCombination linkComb = listaTw[x].Combinations[c];
                    if (Lista.Where(p => p.ToLower() == linkComb.ProductData.SupplierName.ToLower()).FirstOrDefault() == null)
                    {
                        if (listaTw[x].Combinations[c].ProductData.SupplierName != "")
                        {
                            Lista.Add(listaTw[x].Combinations[c].ProductData.SupplierName);
                        }
                    }
                }

                OnPostepPracZOpisem(x + 1, listaTw.Count, "Pobieranie dostawców");
            }

            return Lista;
        }

        /// <summary>
        /// Rebuilds ListaWszystkichCech from scratch on each call, merging the description features
        /// of every product and combination. Union drops duplicates by the type's own equality and
        /// keeps first-seen order, and ToList copies the list at each step.
        /// </summary>
        public void PobierzWszystkieCechy(List<LinkerProduct> listaTw)
        {
            ListaWszystkichCech = null;
            ListaWszystkichCech = new List<ProductFeatureForDescription>();
            for (int x = 0; x < listaTw.Count; x++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }

                // The product's own features are merged before those of its combinations.
                ListaWszystkichCech = ListaWszystkichCech.Union(listaTw[x].ProductData.FeaturesForDescription).ToList();

                for (int c = 0; c < listaTw[x].Combinations.Count; c++)
                {
                    ListaWszystkichCech = ListaWszystkichCech.Union(listaTw[x].Combinations[c].ProductData.FeaturesForDescription).ToList();
                }

                OnPostepPracZOpisem(x + 1, listaTw.Count, "Pobieranie cech");
            }
        }

        /// <summary>
        /// Same merge as PobierzWszystkieCechy over FeaturesForOrder, but the result is returned
        /// rather than stored in a field.
        /// </summary>
        public List<ProductFeatureForOrder> PobierzWszystkieAtrybuty(List<LinkerProduct> listaTw)
        {
            List<ProductFeatureForOrder> ListaWszystkichAtrybutow = new List<ProductFeatureForOrder>();
            for (int x = 0; x < listaTw.Count; x++)
            {
                if (Worker.CancellationPending)
                {
                    break;
                }

                ListaWszystkichAtrybutow = ListaWszystkichAtrybutow.Union(listaTw[x].ProductData.FeaturesForOrder).ToList();

                for (int c = 0; c < listaTw[x].Combinations.Count; c++)
                {
                    ListaWszystkichAtrybutow = ListaWszystkichAtrybutow.Union(listaTw[x].Combinations[c].ProductData.FeaturesForOrder).ToList();
                }

                OnPostepPracZOpisem(x + 1, listaTw.Count, "Pobieranie atrybutów");
            }
            
            return ListaWszystkichAtrybutow;
        }

        /// <summary>
        /// Pobranie nazwy asortymentu
        /// </summary>
        /// <param name="idAsortymentu"> Identyfikator asortymentu </param>
        public string PobierzNazwe(int idAsortymentu)
        {
            // An unknown Id gives an empty string rather than null.
            var asortymenty = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
            var asor = asortymenty.Dane.Wszystkie().Where(a => a.Id == idAsortymentu).FirstOrDefault();
            if (asor != null)
            {
                return asor.Nazwa;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the Ids of assortments carrying feature idCechy, or an empty list when the
        /// feature is unknown. With listaPrzeslana it keeps only Ids also in that list, in the
        /// feature's order: a feature holding 2 and 5 with [1, 2, 3] passed gives [2].
        /// </summary>
        public List<int> PobierzZCecha(int idCechy, List<int> listaPrzeslana = null)
        {
            var cechy = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.ICechyAsortymentu>();
            var cecha = cechy.Dane.Wszystkie().Where(ca => ca.Id == idCechy).FirstOrDefault();

            List<int> listaAsor = new List<int>();
            if (cecha != null)
            {
                var asortymenty = cecha.Asortymenty;
                if (listaPrzeslana == null)
                {
                    listaAsor = asortymenty.Select(t => t.Id).ToList();
                }
                else
                {
                    listaAsor = asortymenty.Where(asor => listaPrzeslana.Contains(asor.Id)).Select(t => t.Id).ToList();
                }
            }
            return listaAsor;
        }
        /// <summary>
        /// Same as PobierzZCecha, but the assortments come from group idGrupy.
        /// </summary>
        public List<int> PobierzZGrupa(int idGrupy, List<int> listaPrzeslana = null)
        {
            var grupy = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IGrupyAsortymentu>();
            var grupa = grupy.Dane.Wszystkie().Where(g => g.Id == idGrupy).FirstOrDefault();

            List<int> listaAsor = new List<int>();
            if (grupa != null)
            {
                var asortymenty = grupa.Asortymenty;
                if (listaPrzeslana == null)
                {
                    listaAsor = asortymenty.Select(t => t.Id).ToList();
                }
                else
                {
                    listaAsor = asortymenty.Where(asor => listaPrzeslana.Contains(asor.Id)).Select(t => t.Id).ToList();
                }
            }
            return listaAsor;
        }


        /// <summary>
        /// Pobranie daty najstarszej modyfikacji asortymentu.
        /// </summary>
        public DateTime NajstarszaDataModyfikacji(List<int> idsTw)
        {
            // DateTime.Now stays the result when the query throws.
            DateTime Data = DateTime.Now;

            // The connection comes from Sfera's factory, so the SQL runs against the same database
            // as the Sfera objects.
            using (DbConnection DBConn = Sfera.PodajObiektTypu<InsERT.Mox.DatabaseAccess.IDbConnectionFactory>().CreateConnection(DbConnectionFlags.DontProfile | DbConnectionFlags.UseSfera))
            {
                // Rows are sorted oldest first and only the first is read, so the result is the
                // earliest modification among the Ids. An empty list produces "IN ()", which the
                // server rejects; the catch then leaves DateTime.Now.
                string SqlQuery = "SELECT Naglowek_Zmieniono FROM ModelDanychContainer.Asortymenty WHERE ID IN (" + String.Join(",", idsTw) + ") ORDER BY Naglowek_Zmieniono ASC;";
                try
                {
                    using (DbCommand SqlCmd = DBConn.CreateCommand())
                    {
                        SqlCmd.CommandText = SqlQuery;
                        DBConn.Open();

                        using (DbDataReader reader = SqlCmd.ExecuteReader())
                        {
                            // With no matching rows the NajstarszaData field is returned instead.
                            if (reader.HasRows)
                            {
                                // The loop reads one row and leaves; that row is the earliest
                                // because of the ascending sort.
                                while (reader.Read())
                                {
                                    Data = (DateTime)reader[0];
                                    break;
                                }
                            }
                            else
                            {
                                Data = NajstarszaData;
                            }
                        }
                    }
                    return Data;
                }
                catch (Exception e)
                {
                    // Errors are printed to the console and not rethrown, so the caller only sees
                    // the fallback date.
                    Console.WriteLine("Wystąpił problem:\n{0}", e.Message);
                }
            }

            return Data;
        }

        /// <summary>
        /// Returns DateTime.MinValue for an Id of zero or below or one not found.
        /// Zmieniono.DateTime takes the stored clock time without converting zones, unlike the
        /// LocalDateTime used by the Reference-based lookups.
        /// </summary>
        public DateTime NajstarszaDataModyfikacji(int idAsor)
        {
            DateTime NaszaData = DateTime.MinValue;
            if (idAsor > 0)
            {
                var asortymenty = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
                var asor = asortymenty.Dane.Wszystkie().Where(a => a.Id == idAsor).FirstOrDefault();
                if (asor != null)
                {
                    NaszaData = asor.Naglowek.Zmieniono.DateTime;
                }
            }
            return NaszaData;
        }

        /// <summary>
        /// Pobranie najstarszej modyfikacji asortymentu na podstawie wybranego towaru LinkerProduct.
        /// </summary>
        /// <param name="linkTw">Wybrany towar.</param>
        public DateTime NajstarszaDataModyfikacjiAsor(LinkerProductBase linkTw)
        {
            DateTime NaszaData = DateTime.MinValue;
            InsERT.Moria.Asortymenty.IAsortymenty asortymenty = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();
            Asortyment asor = null;
            // Active assortments are matched on Symbol ignoring case; inactive ones only on the
            // exact case of Reference.
            asor = asortymenty.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == linkTw.Reference.ToLower()).FirstOrDefault();
            if (asor == null)
            {
                asor = asortymenty.Dane.Nieaktywne().Where(a => a.Symbol == linkTw.Reference).FirstOrDefault();
            }
            if (asor != null)
            {
                // LocalDateTime converts the stored offset time to the machine's time zone.
                NaszaData = asor.Naglowek.Zmieniono.LocalDateTime;
            }

            return NaszaData;
        }

        /// <summary>
        /// Pobranie najstarszej modyfikacji asortymentów modelu na podstawie wybranego towaru LinkerProduct.
        /// </summary>
        /// <param name="linkTw">Wybrany towar.</param>
        public DateTime NajstarszaDataModyfikacjiWariantuModelu(LinkerProductBase linkTw)
        {
            DateTime NaszaData = DateTime.MinValue;
            var modele = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IModele>();
            // The model is matched on its full signature against Reference, active first and
            // inactive second, as for single assortments.
            Model model = modele.Dane.Wszystkie().Where(a => a.Sygnatura.PelnaSygnatura.ToLower() == linkTw.Reference.ToLower()).FirstOrDefault();
            if (model == null)
            {
                model = modele.Dane.Nieaktywne().Where(a => a.Sygnatura.PelnaSygnatura == linkTw.Reference).FirstOrDefault();
            }
            if (model != null)
            {
                // Sorting ascending and taking the first gives the oldest change among the model's
                // assortments; First throws when the model has none.
                NaszaData = model.Asortymenty.OrderBy(a => a.Naglowek.Zmieniono).First().Naglowek.Zmieniono.LocalDateTime;
            }
            return NaszaData;
        }

        /// <summary>
        /// Tries the model date first and, when that yields DateTime.MinValue because no model
        /// matched, tries the single assortment by Symbol. Exceptions from either lookup are
        /// swallowed. When neither matches the result is DateTime.MinValue.
        /// </summary>
        public DateTime NajstarszaDataModyfikacji(LinkerProductBase linkTw)
        {
            DateTime Data = DateTime.Now;
            try
            {
                Data = NajstarszaDataModyfikacjiWariantuModelu(linkTw);
            }
            catch(Exception) { }
            if (Data == DateTime.MinValue)
            {
                try
                {
                    Data = NajstarszaDataModyfikacjiAsor(linkTw);
                }
                catch (Exception) { }
            }
            return Data;
        }
        #endregion
    }
}
