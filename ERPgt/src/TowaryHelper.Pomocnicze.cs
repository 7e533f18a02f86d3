/*
 * Moves product data between the ERP's goods records (InsERT.Towar, read mostly through SQL
 * queries on SubConn) and the LinkerProductBase and LinkerProduct objects. Konwertuj builds a
 * LinkerProductBase from an open item: it loads the supplier and manufacturer contractors by id,
 * then calls PobierzWymiary, PobierzCechyTowaru and PobierzAtrybutyTowaru. DodajZdjecia and
 * PrzygotujDoZapisu work the other way and prepare data for an item that is about to be saved. The
 * other methods are single-query lookups or inserts on the goods, feature, model and parameter
 * tables. They share the SubConn connection, and several of them log failures through Worker when
 * it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT;
using LinkerObjects;
using ERPgt.eLinkerSupport;

namespace ERPgt
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Przepisuje otwarty towar Subiekta do LinkerProductBase (odwrotność WczytajDaneTowaru);
        /// zdjęcia tylko na życzenie. Zwraca null dla braku towaru.
        /// </summary>
        private LinkerProductBase Konwertuj(InsERT.Towar tw, bool pobierzZdjecia)
        {
            // A null item gives null instead of an empty product, so callers must check the
            // result.
            if (tw == null)
                return null;

            LinkerProductBase preTowar = new LinkerProductBase();
            preTowar.ErpID = tw.Identyfikator;
            preTowar.Reference = tw.Symbol;
            preTowar.Name = tw.Nazwa;
            preTowar.DescriptionShort = tw.Opis;
            preTowar.DescriptionHTML = tw.Charakterystyka;
            preTowar.Notes = tw.Uwagi;
            preTowar.ShopWWW = tw.WWW;
            preTowar.SupplierReference = tw.SymbolUDostawcy;
            // Only the base unit of measure is copied.
            preTowar.Unity = tw.Miary.Podstawowa;
            // Active is the inverse of the blocked flag, so a blocked item becomes an inactive
            // product.
            preTowar.Active = !tw.Zablokowany;
            // Only the primary barcode is added, and only when Funkcje.CzyPusty does not report it
            // empty. Add is called on BarCodes without creating the list, so a new
            // LinkerProductBase must already hold it.
            if (!Funkcje.CzyPusty(tw.KodyKreskowe.Podstawowy))
                preTowar.BarCodes.Add(tw.KodyKreskowe.Podstawowy);

            // Maps the item's sales VAT id to a rate by scanning SGTHelper.StawkiVAT(). When no
            // rate has that id, TaxRate keeps its default.
            StawkaVAT stawka = SGTHelper.StawkiVAT().Where(s => s.ID == tw.SprzedazVatId).FirstOrDefault();
            if (stawka != null)
                preTowar.TaxRate = stawka.Stawka;

            preTowar.PriceBuy = tw.CenaKartotekowa;
            // The sell price is read only when the configured price level number is above zero.
            // That number indexes tw.Ceny directly, so level 2 gives Ceny[2].Netto.
            if (SGTHelper.Ustawienia.PoziomCenSprzedazy.Numer > 0)
                preTowar.PriceSell = tw.Ceny[SGTHelper.Ustawienia.PoziomCenSprzedazy.Numer].Netto;

            // An id of 0 or less means there is no supplier. Otherwise the contractor is loaded
            // only to read its name and is closed right after.
            if (tw.DostawcaId > 0)
            {
                Kontrahent dost = SGTHelper.Klienci.KhManager.Wczytaj(tw.DostawcaId);
                preTowar.SupplierName = dost.Nazwa;
                dost.Zamknij();
            }
            // Uses the same pattern for the manufacturer: the contractor is loaded by id, its name
            // is copied and the object is closed.
            if (tw.ProducentId > 0)
            {
                Kontrahent prod = SGTHelper.Klienci.KhManager.Wczytaj(tw.ProducentId);
                preTowar.ManufacturerName = prod.Nazwa;
                prod.Zamknij();
            }

            PobierzWymiary(preTowar, tw);
            // Both lists come from the same feature rows of the item, split with different
            // separators. A single feature can therefore land in both lists when its name contains
            // both separators.
            preTowar.FeaturesForDescription = PobierzCechyTowaru(tw);
            preTowar.FeaturesForOrder = PobierzAtrybutyTowaru(tw);

            if (pobierzZdjecia)
            {
                // A main image always becomes DefaultImage, and a later main image replaces an
                // earlier one. Other images fill Images up to Towary_ZDJECIA_MAX and the rest are
                // skipped. The main image does not count toward that limit here.
                foreach (TwZdjecie zdjecie in tw.Zdjecia)
                {
                    if (zdjecie.Glowne)
                        preTowar.DefaultImage = zdjecie.Zdjecie;
                    else if (preTowar.Images.Count < SGTHelper.Ustawienia.Towary_ZDJECIA_MAX)
                        preTowar.Images.Add(zdjecie.Zdjecie);
                }
            }

            return preTowar;
        }

        /// <summary>
        /// Reads tw_DataMod of one item. It gives DateTime.MinValue when no row is found or the
        /// value is not a DateTime, such as a database NULL.
        /// </summary>
        private DateTime OstatniaZmianaTowaru(int idTw)
        {
            List<object[]> wynik = Funkcje.Zapytanie(SubConn, "SELECT tw_DataMod FROM tw__Towar WHERE tw_Id = ?", new[] { "tw_DataMod" }, idTw);
            return wynik.Count > 0 && wynik[0][0] is DateTime data ? data : DateTime.MinValue;
        }

        private DateTime OstatniaZmianaTowarow(List<int> idTowarow)
        {
            // Runs one query per id. DefaultIfEmpty turns an empty id list into DateTime.MinValue,
            // because Max would throw on an empty sequence. Missing items contribute MinValue, so
            // they never win the maximum.
            return idTowarow.Select(id => OstatniaZmianaTowaru(id)).DefaultIfEmpty(DateTime.MinValue).Max();
        }

        private List<ArtoModel> PobierzSlownikModeli()
        {
            // Each sl_Model row becomes an ArtoModel with only IdModeluGT and Nazwa filled.
            // Symbol, Opis and Warianty keep their defaults.
            return Funkcje.Zapytanie(SubConn, "SELECT mod_Id, mod_Nazwa FROM sl_Model", new[] { "mod_Id", "mod_Nazwa" })
                .Select(w => new ArtoModel { IdModeluGT = (int)w[0], Nazwa = w[1].ToString() }).ToList();
        }

        private List<int> PobierzTowaryModelu(int idModelu)
        {
            // Ordering by tw_Id returns the items of a model in a stable order, lowest id first.
            return Funkcje.Zapytanie(SubConn, "SELECT tw_Id FROM tw__Towar WHERE tw_IdModel = ? ORDER BY tw_Id", new[] { "tw_Id" }, idModelu)
                .Select(w => (int)w[0]).ToList();
        }

        /// <summary>
        /// Wymiary w Subiekcie są w metrach, a w sklepie w centymetrach; masa bez zmian.
        /// </summary>
        private void PobierzWymiary(LinkerProductBase preTowar, InsERT.Towar tw)
        {
            // Multiplies by 100, so a height of 0.25 m becomes 25 cm.
            preTowar.Height = tw.Wysokosc * 100;
            preTowar.Width = tw.Szerokosc * 100;
            preTowar.Depth = tw.Glebokosc * 100;
            preTowar.Weight = tw.Masa;
        }

        /// <summary>
        /// Cechy towaru w postaci "Nazwa[separator atrybutów]Wartość".
        /// </summary>
        private List<ProductFeatureForOrder> PobierzAtrybutyTowaru(InsERT.Towar tw)
        {
            List<ProductFeatureForOrder> atrybuty = new List<ProductFeatureForOrder>();
            string separator = SGTHelper.Ustawienia.Towary_SeparatorAtrybutow;
            // Splits each feature name at the attribute separator. A row is kept only when the
            // parts both before and after the separator are non-empty.
            foreach (object[] w in Funkcje.Zapytanie(SubConn, "SELECT ctw_Nazwa FROM tw_CechaTw INNER JOIN sl_CechaTw ON cht_IdCecha = ctw_Id WHERE cht_IdTowar = ?", new[] { "ctw_Nazwa" }, tw.Identyfikator))
            {
                string nazwa = Funkcje.PobierzNazwePrzedSeparatorem(w[0].ToString(), separator);
                string wartosc = Funkcje.PobierzNazwePoSeparatorze(w[0].ToString(), separator);
                if (nazwa != "" && wartosc != "")
                    atrybuty.Add(new ProductFeatureForOrder(nazwa, wartosc, -1, -1));
            }
            return atrybuty;
        }

        /// <summary>
        /// Cechy towaru w postaci "Nazwa[separator cech]Wartość".
        /// </summary>
        private List<ProductFeatureForDescription> PobierzCechyTowaru(InsERT.Towar tw)
        {
            List<ProductFeatureForDescription> cechy = new List<ProductFeatureForDescription>();
            string separator = SGTHelper.Ustawienia.Towary_SeparatorCech;
            // Runs the same query as PobierzAtrybutyTowaru; only the separator
            // (Towary_SeparatorCech) and the result type differ.
            foreach (object[] w in Funkcje.Zapytanie(SubConn, "SELECT ctw_Nazwa FROM tw_CechaTw INNER JOIN sl_CechaTw ON cht_IdCecha = ctw_Id WHERE cht_IdTowar = ?", new[] { "ctw_Nazwa" }, tw.Identyfikator))
            {
                string nazwa = Funkcje.PobierzNazwePrzedSeparatorem(w[0].ToString(), separator);
                string wartosc = Funkcje.PobierzNazwePoSeparatorze(w[0].ToString(), separator);
                if (nazwa != "" && wartosc != "")
                    cechy.Add(new ProductFeatureForDescription(nazwa, wartosc, -1, -1));
            }
            return cechy;
        }

        /// <summary>
        /// Builds one list of distinct images for the whole model. It first takes the product's
        /// images, with its default image appended to them, then each combination's images, with
        /// their default images appended. Every byte array not already present is kept, and the
        /// result finally replaces ProductData.Images. A null model is ignored.
        /// </summary>
        private void UporzadkujZdjecia(LinkerProduct preModel)
        {
            if (preModel != null)
            {
                List<byte[]> obrazki = new List<byte[]>();
                if (preModel.ProductData.DefaultImage != null) { preModel.ProductData.Images.Add(preModel.ProductData.DefaultImage); }
                if (preModel.ProductData.Images.Count > 0 || preModel.Combinations.Count > 0)
                {
                    // Seeding the list with the first image makes the loop find that image already
                    // present. The first image therefore stays first and is not duplicated.
                    if (preModel.ProductData.Images.Count > 0) { obrazki.Add(preModel.ProductData.Images.First()); }
                    for (int i = 0; i < preModel.ProductData.Images.Count; i++)
                    {
                        OnPostepPracZOpisem(i + 1, preModel.ProductData.Images.Count, "Analiza zdjęć");
                        bool istniejeObraz = false;
                        foreach (byte[] obr in obrazki)
                        {
                            // LinkFunctions.UnsafeCompare decides whether two byte arrays are
                            // equal, and the first match stops the search. Each check scans the
                            // whole list, so the pass grows quadratically with the number of
                            // images.
                            if (LinkFunctions.UnsafeCompare(obr, preModel.ProductData.Images[i]))
                            {
                                istniejeObraz = true;
                                break;
                            }
                        }
                        if (!istniejeObraz) { obrazki.Add(preModel.ProductData.Images[i]); }
                    }
                    for (int j = 0; j < preModel.Combinations.Count; j++)
                    {
                        // Combination images are merged into the model's list. After this call the
                        // model holds the images of all its combinations, each of them once.
                        if (preModel.Combinations[j].ProductData.DefaultImage != null) { preModel.Combinations[j].ProductData.Images.Add(preModel.Combinations[j].ProductData.DefaultImage); }
                        for (int i = 0; i < preModel.Combinations[j].ProductData.Images.Count; i++)
                        {
                            OnPostepPracZOpisem(i + 1, preModel.Combinations[j].ProductData.Images.Count, "Analiza zdjęć");
                            bool istniejeObraz = false;
                            foreach (byte[] obr in obrazki)
                            {
                                if (LinkFunctions.UnsafeCompare(obr, preModel.Combinations[j].ProductData.Images[i]))
                                {
                                    istniejeObraz = true;
                                    break;
                                }
                            }
                            if (!istniejeObraz) { obrazki.Add(preModel.Combinations[j].ProductData.Images[i]); }
                        }
                    }
                }
                // When there are neither images nor combinations, this sets an empty list.
                preModel.ProductData.Images = obrazki;
            }
        }

        /// <summary>
        /// Dołącza zdjęcie główne i galerię do towaru przed jego zapisem; gdy nie ma zdjęcia
        /// głównego, staje się nim pierwsze zdjęcie galerii. Limit obejmuje wszystkie zdjęcia towaru.
        /// </summary>
        private void DodajZdjecia(InsERT.Towar tw, LinkerProductBase preTowar)
        {
            // The main image is added first and flagged Glowne.
            if (preTowar.DefaultImage != null)
                tw.Zdjecia.Dodaj(preTowar.DefaultImage).Glowne = true;

            // The limit is checked against tw.Zdjecia.Liczba, which already counts the main image
            // and any images the item had. For example, a limit of 5 with a main image allows 4
            // gallery images.
            for (int k = 0; k < preTowar.Images.Count && tw.Zdjecia.Liczba < SGTHelper.Ustawienia.Towary_ZDJECIA_MAX; k++)
            {
                TwZdjecie zdjecie = tw.Zdjecia.Dodaj(preTowar.Images[k]);
                if (preTowar.DefaultImage == null && k == 0)
                    zdjecie.Glowne = true;
            }
        }

        /// <summary>
        /// Cuts text fields to the lengths the goods columns accept, in place.
        /// </summary>
        private void PrzygotujDoZapisu(LinkerProductBase preTowar)
        {
            // Limits are Reference 20, Name 50, DescriptionShort 255, SupplierReference 20 and
            // Unity 10 characters; a 60-character name keeps its first 50. Each field must be
            // non-null, because Length is read directly.
            if (preTowar.Reference.Length > 20) preTowar.Reference = preTowar.Reference.Substring(0, 20);
            if (preTowar.Name.Length > 50) preTowar.Name = preTowar.Name.Substring(0, 50);
            if (preTowar.DescriptionShort.Length > 255) preTowar.DescriptionShort = preTowar.DescriptionShort.Substring(0, 255);
            if (preTowar.SupplierReference.Length > 20) preTowar.SupplierReference = preTowar.SupplierReference.Substring(0, 20);
            if (preTowar.Unity.Length > 10) preTowar.Unity = preTowar.Unity.Substring(0, 10);
        }

        /// <summary>
        /// Returns the value from the last row of tw_Parametr. Returns false when the table is
        /// empty or the read fails, and in the failure case the error is logged.
        /// </summary>
        public bool CzyWlaczonyAutoSymbol()
        {
            // Stays false when the query returns no rows or throws.
            bool wlaczony = false;

            try
            {
                ADODB.Recordset tmpRs = new ADODB.Recordset();
                string sSQL = "SELECT twp_SymbolAuto FROM tw_Parametr";
                tmpRs.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                tmpRs.Open(sSQL, SubConn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                while (!tmpRs.EOF)
                {
                    // The cast needs a non-null boolean value. Anything else throws and is handled
                    // by the catch below.
                    wlaczony = (bool)tmpRs.Fields["twp_SymbolAuto"].Value;
                    tmpRs.MoveNext();
                }
                tmpRs.Close();
            }
            catch (Exception ex)
            {
                // The error is logged only when a Worker is attached, and it is reported with
                // progress -1.
                if (Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Błąd podczas pobierania parametru automatycznego nadawania symboli dla towarów: " + ex.Message, ERodzajInfo.Blad));
            }
            return wlaczony;
        }

        /// <summary>
        /// Id cechy "Nazwa[separator]Wartość" ze słownika cech Subiekta, -1 gdy jej nie ma.
        /// </summary>
        private int PobierzIdCechy(string nazwaCechy)
        {
            // Matches the full feature name exactly. Only the first returned row is used.
            List<object[]> wynik = Funkcje.Zapytanie(SubConn, "SELECT ctw_Id FROM sl_CechaTw WHERE ctw_Nazwa = ?", new[] { "ctw_Id" }, nazwaCechy);
            return wynik.Count > 0 ? (int)wynik[0][0] : -1;
        }

        /// <summary>
        /// Inserts the name into the feature dictionary, and returns false and logs through Worker,
        /// if set, on any exception. Nothing here looks for an existing name, so inserting a
        /// duplicate depends on the table's constraints.
        /// </summary>
        private bool DodajCeche(string nazwaCechy)
        {
            try
            {
                Funkcje.Zapytanie(SubConn, "INSERT INTO sl_CechaTw (ctw_Nazwa) VALUES (?)", null, nazwaCechy);
                return true;
            }
            catch (Exception ex)
            {
                Worker?.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania Cechy \"" + nazwaCechy + "\": " + ex.Message, ERodzajInfo.Blad));
                return false;
            }
        }

        /// <summary>
        /// Does the reverse of the lookup in Konwertuj: it finds the VAT id for a rate. When no
        /// rate matches, it throws instead of returning a default.
        /// </summary>
        private int PobierzIdVAT(int stawka)
        {
            StawkaVAT stawkaVAT = SGTHelper.StawkiVAT().Where(s => s.Stawka == stawka).FirstOrDefault();
            if (stawkaVAT == null)
                throw new Exception("Nie znaleziono w Subiekcie stawki VAT: " + stawka);
            return stawkaVAT.ID;
        }

        /// <summary>
        /// Otwiera pierwszy towar o podanym symbolu, nazwie, kodzie kreskowym, symbolu u dostawcy
        /// lub opisie; null gdy nie ma takiego.
        /// </summary>
        public InsERT.Towar Znajdz(string wartosc, ERozpoznajTowarWg klucz)
        {
            // tw_Symbol is used for any key that has no case below.
            string kolumna = "tw_Symbol";
            switch (klucz)
            {
                case ERozpoznajTowarWg.NazwaTowaru: kolumna = "tw_Nazwa"; break;
                case ERozpoznajTowarWg.KodKreskowy: kolumna = "tw_PodstKodKresk"; break;
                case ERozpoznajTowarWg.SymbolDostawcy: kolumna = "tw_DostSymbol"; break;
                case ERozpoznajTowarWg.Opis: kolumna = "tw_Opis"; break;
            }

            // Only a column name chosen by the switch is concatenated into the SQL, and the value
            // is passed as a parameter. Ordering by tw_Id means the lowest id wins when several
            // items match.
            List<object[]> wynik = Funkcje.Zapytanie(SubConn, "SELECT tw_Id FROM tw__Towar WHERE " + kolumna + " = ? ORDER BY tw_Id", new[] { "tw_Id" }, wartosc);
            if (wynik.Count == 0)
                return null;
            return TwManager.Wczytaj((int)wynik[0][0]);
        }

        /// <summary>
        /// Follows the same insert-and-log pattern as DodajCeche, but for the model dictionary.
        /// </summary>
        private bool UtworzModel(string nazwa)
        {
            try
            {
                Funkcje.Zapytanie(SubConn, "INSERT INTO sl_Model (mod_Nazwa) VALUES (?)", null, nazwa);
                return true;
            }
            catch (Exception ex)
            {
                Worker?.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania modelu " + nazwa + ": " + ex.Message, ERodzajInfo.Blad));
                return false;
            }
        }

        private List<int> PobierzIdProducentow()
        {
            // Returns the distinct producer ids that any item uses. Ids of 0 or less, which mean
            // no producer, are excluded.
            return Funkcje.Zapytanie(SubConn, "SELECT DISTINCT tw_IdProducenta FROM tw__Towar WHERE tw_IdProducenta > 0", new[] { "tw_IdProducenta" })
                .Select(w => (int)w[0]).ToList();
        }

        private List<int> PobierzIdDostawcow()
        {
            // Does the same as PobierzIdProducentow for the base supplier column.
            return Funkcje.Zapytanie(SubConn, "SELECT DISTINCT tw_IdPodstDostawca FROM tw__Towar WHERE tw_IdPodstDostawca > 0", new[] { "tw_IdPodstDostawca" })
                .Select(w => (int)w[0]).ToList();
        }
    }
}
