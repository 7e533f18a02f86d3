/*
 * Reads products from the IAsortymenty service obtained through Sfera and turns them into the
 * shapes the linker side uses. AktualizujDateModyfikacji and the public Konwertuj look an id up
 * first in Wszystkie and then in Nieaktywne. Konwertuj hands the found row to the private
 * overload, which calls PobierzWymiary and PobierzCene while filling a LinkerProductBase.
 * PobierzStan and PobierzStanSumaryczny compute stock levels, and the two CzyIstnieje overloads
 * map a shop value back to a product id, using -1 for "not found". The shared erroryOperacji field
 * collects error messages, and ResetujWarningiErrory is called first in AktualizujDateModyfikacji
 * and in the public Konwertuj.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Sfera;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Asortymenty;
using LinkerObjects;

namespace ERPnexo
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Returns true only when the product is found and Zapisz succeeds. It returns false when
        /// the id matches nothing, when saving fails (the error text is appended to
        /// erroryOperacji), or when any exception is thrown (its Message is appended). It does not
        /// throw to the caller.
        /// </summary>
        public bool AktualizujDateModyfikacji(int idTw, DateTime dataModyfikacji)
        {
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            // Runs on every entry, before anything below appends to erroryOperacji.
            this.ResetujWarningiErrory();
            try
            {
                Asortyment asor = asortymenty.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (asor == null)
                {
                    // An id with no match in Wszystkie is searched again in Nieaktywne, so a
                    // product found in either set gets its date updated.
                    asor = asortymenty.Dane.Nieaktywne().Where(a => a.Id == idTw).FirstOrDefault();
                }
                if (asor != null)
                {
                    // Znajdz yields the object that carries Dane and Zapisz for this row. That
                    // object is disposed on both the failure path and the success path.
                    var asortyment = asortymenty.Znajdz(asor);
                    asortyment.Dane.Naglowek.Zmieniono = dataModyfikacji;
                    if (asortyment.Zapisz() == false)
                    {
                        asortyment.WypiszBledy();
                        // getBledy is read right after WypiszBledy, and its text plus a newline is
                        // appended, so several failed calls leave one message per line.
                        erroryOperacji += Rozszerzenia.getBledy() + "\n";
                        asortyment.Dispose();
                        return false;
                    }
                    asortyment.Dispose();
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                erroryOperacji += ex.Message + "\n";
                return false;
            }
        }
        /// <summary>
        /// Uses the same Wszystkie-then-Nieaktywne lookup as AktualizujDateModyfikacji and returns
        /// null when neither set has the id. Exceptions from the private overload are not caught
        /// here.
        /// </summary>
        public LinkerObjects.LinkerProductBase Konwertuj(int idTw, bool pobierzZdjecia = true)
        {
            this.ResetujWarningiErrory();
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment asor = asortymenty.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
            if (asor == null)
            {
                asor = asortymenty.Dane.Nieaktywne().Where(a => a.Id == idTw).FirstOrDefault();
            }
            if (asor != null)
            {
                return this.Konwertuj(asor, pobierzZdjecia);
            }
            else return null;
        }
        /// <summary>
        /// Fills a new LinkerProductBase field by field. Exceptions raised while reading
        /// dimensions, images, features or prices are rethrown as a new Exception whose message
        /// names the stage and carries the inner Message. Fields set before PobierzWymiary are not
        /// wrapped this way.
        /// </summary>
        private LinkerObjects.LinkerProductBase Konwertuj(Asortyment asor, bool pobierzZdjecia = true)
        {
            if (asor != null)
            {
                LinkerObjects.LinkerProductBase linkTw = new LinkerObjects.LinkerProductBase();
                // When this setting is off, Active is never assigned and keeps the default that
                // LinkerProductBase gives it.
                if (NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu == true)
                {
                    linkTw.Active = !asor.IsInRecycleBin;
                }
                linkTw.ErpID = asor.Id;
                // Rates below 1 are scaled to percent, so 0.23 becomes 23. A rate of 23 stays 23,
                // and 0 stays 0.
                linkTw.TaxRate = asor.StawkaVatSprzedaz.Stawka < 1 ? asor.StawkaVatSprzedaz.Stawka * 100 : asor.StawkaVatSprzedaz.Stawka;
                linkTw.Unity = asor.JednostkaSprzedazy.JednostkaMiary.Symbol;
                // A barcode is added only when it is neither null nor empty. The EAN attribute
                // read further down can replace it.
                if (asor.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy != null &&
                    asor.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod != null &&
                    asor.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod != "")
                {
                    linkTw.BarCodes.Add(asor.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod);
                }
                linkTw.Reference = asor.Symbol;
                linkTw.Name = asor.Nazwa;
                // With the setting on, each CRLF becomes an HTML break, so "a\r\nb" becomes "a<br
                // />b". A bare LF is left unchanged.
                if (NexoUstawienia.Towary_ZnacznikNowejLinii == true) { linkTw.DescriptionShort = asor.Opis.Replace("\r\n", "<br />"); }
                else { linkTw.DescriptionShort = asor.Opis; }
                // LocalDateTime converts the stored offset time into the local time of the machine
                // running this code.
                linkTw.ErpDateEdited = asor.Naglowek.Zmieniono.LocalDateTime;
                var dostawca = asor.DostawcaPodstawowy();
                // A DostawcaPodstawowy is used only when its Rola equals 2. SupplierReference
                // stays unset when the supplier's Symbol is null or empty.
                if (dostawca != null && dostawca.Rola == 2)
                {
                    linkTw.SupplierName = dostawca.Podmiot.NazwaSkrocona;
                    if (dostawca.Symbol != null && dostawca.Symbol != "")
                    {
                        linkTw.SupplierReference = dostawca.Symbol;
                    }
                }
                var producent = asor.Producent();
                if (producent != null)
                {
                    linkTw.ManufacturerName = producent.Podmiot.NazwaSkrocona;
                    if (producent.Symbol != null && producent.Symbol != "")
                    {
                        linkTw.ManufacturerReference = producent.Symbol;
                    }
                }
                // These attributes are read after Producent, so a present attribute overrides
                // ManufacturerName and ManufacturerReference set above, even when its Wartosc is
                // empty.
                AtrybutPorownywarekInternetowych atrybutProducent = asor.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == TypAtrybutuPorownywarekInternetowych.Producent).FirstOrDefault();
                if (atrybutProducent != null)
                {
                    linkTw.ManufacturerName = atrybutProducent.Wartosc;
                }
                AtrybutPorownywarekInternetowych atrybutKodProducenta = asor.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == TypAtrybutuPorownywarekInternetowych.KodProducenta).FirstOrDefault();
                if (atrybutKodProducenta != null)
                {
                    linkTw.ManufacturerReference = atrybutKodProducenta.Wartosc;
                }
                // A present EAN attribute clears the list first, so BarCodes ends up holding
                // exactly that one value.
                AtrybutPorownywarekInternetowych atrybutEAN = asor.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == TypAtrybutuPorownywarekInternetowych.EAN).FirstOrDefault();
                if (atrybutEAN != null)
                {
                    linkTw.BarCodes.Clear();
                    linkTw.BarCodes.Add(atrybutEAN.Wartosc);
                }
                // DescriptionHTML stays unset when PelnaCharakterystyka is null. Otherwise it gets
                // the same CRLF replacement as the short description, applied here whatever
                // Towary_ZnacznikNowejLinii is set to.
                if (asor.PelnaCharakterystyka != null)
                {
                    linkTw.DescriptionHTML = asor.PelnaCharakterystyka.Replace("\r\n", "<br />");
                }
                linkTw.Notes = asor.Uwagi;
                linkTw.PW1 = asor.PolaWlasne.PoleWlasne1;
                linkTw.PW2 = asor.PolaWlasne.PoleWlasne2;
                linkTw.PW3 = asor.PolaWlasne.PoleWlasne3;
                linkTw.PW4 = asor.PolaWlasne.PoleWlasne4;
                linkTw.PW5 = asor.PolaWlasne.PoleWlasne5;
                linkTw.PW6 = asor.PolaWlasne.PoleWlasne6;
                linkTw.PW7 = asor.PolaWlasne.PoleWlasne7;
                linkTw.PW8 = asor.PolaWlasne.PoleWlasne8;
                try
                {
                    PobierzWymiary(linkTw, asor);
                }
                catch (System.Exception ex)
                {
                    throw new Exception("Błąd podczas pobierania wymiarów: " + ex.Message);
                }
                if (pobierzZdjecia == true)
                {
                    try
                    {
                        // At most Towary_ZDJECIA_MAX entries are looked at, for example the first
                        // 5 of 8 media when the limit is 5. Entries without data are skipped but
                        // still count toward the limit. If several entries are marked
                        // ZdjecieGlowne, the last one becomes DefaultImage. A main image is never
                        // added to Images as well.
                        for (int i = 0; i < NexoUstawienia.Towary_ZDJECIA_MAX && i < asor.MediaDokumenty.Count; i++)
                        {
                            var media = asor.MediaDokumenty.ElementAt(i);
                            if (media.MediaDokument?.DokumentZawartosc?.Dane != null)
                            {
                                if (media.ZdjecieGlowne == true)
                                {
                                    linkTw.DefaultImage = media.MediaDokument.DokumentZawartosc.Dane;
                                }
                                else
                                {
                                    linkTw.Images.Add(media.MediaDokument.DokumentZawartosc.Dane);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas pobierania zdjęć: " + ex.Message);
                    }
                }
                try
                {
                    // Each Nazwa is split twice: with Towary_SeparatorCech into a
                    // FeaturesForDescription entry, and with Towary_SeparatorAtrybutow into a
                    // FeaturesForOrder entry. Each entry is added only when its name or value part
                    // is non-empty.
                    foreach (var c in asor.Cechy)
                    {
                        string cecha = c.Nazwa;
                        string nazwaCechy = Funkcje.PobierzNazwePrzedSeparatorem(cecha, NexoUstawienia.Towary_SeparatorCech);
                        string wartoscCechy = Funkcje.PobierzNazwePoSeparatorze(cecha, NexoUstawienia.Towary_SeparatorCech);
                        if (nazwaCechy != "" || wartoscCechy != "") { linkTw.FeaturesForDescription.Add(new ProductFeatureForDescription(nazwaCechy, wartoscCechy, -1, -1)); }
                        string nazwaAtrybutu = Funkcje.PobierzNazwePrzedSeparatorem(cecha, NexoUstawienia.Towary_SeparatorAtrybutow);
                        string wartoscAtrybutu = Funkcje.PobierzNazwePoSeparatorze(cecha, NexoUstawienia.Towary_SeparatorAtrybutow);
                        if (nazwaAtrybutu != "" || wartoscAtrybutu != "") { linkTw.FeaturesForOrder.Add(new ProductFeatureForOrder(nazwaAtrybutu, wartoscAtrybutu, -1, -1)); }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas pobierania cech: " + ex.Message);
                }
                try
                {
                    // A configured level whose ID is 999 takes CenaEwidencyjna as its price. These
                    // values are set before the loop below, which overwrites them when a Cennik
                    // Tytul matches that level's Nazwa.
                    if (NexoUstawienia.PoziomCenZakupu != null && NexoUstawienia.PoziomCenZakupu.ID == 999)
                    {
                        linkTw.PriceBuy = asor.CenaEwidencyjna;
                    }
                    if (NexoUstawienia.PoziomCenSprzedazy != null && NexoUstawienia.PoziomCenSprzedazy.ID == 999)
                    {
                        linkTw.PriceSell = asor.CenaEwidencyjna;
                    }
                    if (NexoUstawienia.PoziomCenHurt1 != null && NexoUstawienia.PoziomCenHurt1.ID == 999)
                    {
                        linkTw.PriceSell2 = asor.CenaEwidencyjna;
                    }
                    if (NexoUstawienia.PoziomCenHurt2 != null && NexoUstawienia.PoziomCenHurt2.ID == 999)
                    {
                        linkTw.PriceSell3 = asor.CenaEwidencyjna;
                    }
                    // Positions are matched to a configured level by Cennik.Tytul equal to the
                    // level's Nazwa. When several positions match the same level, the last one
                    // that gives a price wins, so the order of PozycjeCennika decides the result.
                    foreach (var cena in asor.PozycjeCennika)
                    {
                        if (NexoUstawienia.PoziomCenSprzedazy != null && cena.Cennik.Tytul == NexoUstawienia.PoziomCenSprzedazy.Nazwa)
                        {
                            // A null from PobierzCene leaves PriceSell as it was, whether that
                            // came from the ID 999 branch or from an earlier position.
                            var cenakonw = PobierzCene(cena, linkTw, asor);
                            if(cenakonw != null) { linkTw.PriceSell = cenakonw.Value; }
                            // Only positions with a minimum quantity above 0 become specific
                            // prices. Such a position in a base Cennik gives null from
                            // PobierzCene, so it adds a tiered price without changing PriceSell.
                            // The (int) cast truncates, so 2.5 becomes 2. A missing DataZamkniecia
                            // leaves the price open-ended at DateTime.MaxValue.
                            if (cena.IloscMinAsortymentu > 0)
                            {
                                LinkerProductSpecificPrice sp = new LinkerProductSpecificPrice();
                                sp.DateFrom = cena.Cennik.DataZatwierdzenia.HasValue ? cena.Cennik.DataZatwierdzenia.Value : cena.Cennik.DataUtworzenia;
                                sp.DateTo = cena.Cennik.DataZamkniecia.HasValue ? cena.Cennik.DataZamkniecia.Value : DateTime.MaxValue;
                                sp.PriceBuy = cena.CenaKalkulacyjna;
                                sp.PriceFromQuantity = (int)cena.IloscMinAsortymentu;
                                sp.PriceSell = cena.CenaNetto;
                                linkTw.SpecificPrices.Add(sp);
                            }
                        }
                        if (NexoUstawienia.PoziomCenHurt1 != null && cena.Cennik.Tytul == NexoUstawienia.PoziomCenHurt1.Nazwa)
                        {
                            // PobierzCene's fallback checks linkTw.PriceSell, not PriceSell2, so
                            // what it returns here depends on whether PriceSell was already
                            // filled.
                            var cenakonw = PobierzCene(cena, linkTw, asor);
                            if (cenakonw != null) { linkTw.PriceSell2 = cenakonw.Value; }
                        }
                        if (NexoUstawienia.PoziomCenHurt2 != null && cena.Cennik.Tytul == NexoUstawienia.PoziomCenHurt2.Nazwa)
                        {
                            var cenakonw = PobierzCene(cena, linkTw, asor);
                            if (cenakonw != null) { linkTw.PriceSell3 = cenakonw.Value; }
                        }
                        if (NexoUstawienia.PoziomCenZakupu != null && cena.Cennik.Tytul == NexoUstawienia.PoziomCenZakupu.Nazwa)
                        {
                            // The purchase price takes CenaNetto directly, without PobierzCene,
                            // and without a minimum-quantity check.
                            linkTw.PriceBuy = cena.CenaNetto;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Błąd podczas pobierania cen: " + ex.Message);
                }
                return linkTw;
            }
            else return null;
        }
        /// <summary>
        /// A base Cennik position with minimum quantity 0 yields its own CenaNetto. A non-base
        /// position, while PriceSell is still 0, yields the CenaNetto of the first base position in
        /// the same PoziomCen, or null if none exists. Every other case yields null. Example: a
        /// non-base position read while PriceSell is 0, with a base position of 10.00 in the same
        /// level, returns 10.00.
        /// </summary>
        private decimal? PobierzCene(PozycjaCennika cena, LinkerProductBase linkTw, Asortyment asor)
        {
            if (cena.Cennik.Bazowy && cena.IloscMinAsortymentu == 0)
            {
                return cena.CenaNetto;
            }
            else if (cena.Cennik.Bazowy == false && linkTw.PriceSell == 0)
            {
                var bazowy = asor.PozycjeCennika.Where(pc => pc.Cennik.PoziomCen.Id == cena.Cennik.PoziomCen.Id && pc.Cennik.Bazowy == true).FirstOrDefault();
                if (bazowy != null) return bazowy.CenaNetto;
            }
            else return null;
            return null;
        }
        /// <summary>
        /// Each dimension is written only when its value is non-null, so missing ones keep their
        /// defaults. Values given in "m" are multiplied by 100, so 1.2 becomes 120. Any other size
        /// unit is copied as is.
        /// </summary>
        private void PobierzWymiary(LinkerProductBase linkTw, Asortyment asor)
        {
            if (asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarWysokosc != null)
            {
                if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryRozmiaru.Symbol == "m")
                {
                    linkTw.Height = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarWysokosc.Value * 100;
                }
                else
                {
                    linkTw.Height = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarWysokosc.Value;
                }
            }
            if (asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarSzerokosc != null)
            {
                if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryRozmiaru.Symbol == "m")
                {
                    linkTw.Width = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarSzerokosc.Value * 100;
                }
                else
                {
                    linkTw.Width = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarSzerokosc.Value;
                }
            }
            if (asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarDlugosc != null)
            {
                if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryRozmiaru.Symbol == "m")
                {
                    linkTw.Depth = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarDlugosc.Value * 100;
                }
                else
                {
                    linkTw.Depth = asor.PodstawowaJednostkaMiaryAsortymentu.RozmiarDlugosc.Value;
                }
            }
            // "g" divides by 1000, so 500 becomes 0.5. "t" multiplies by 1000, so 2 becomes 2000.
            // Any other mass unit is copied unchanged.
            if (asor.PodstawowaJednostkaMiaryAsortymentu.Masa != null)
            {
                if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryMasy.Symbol == "g")
                {
                    linkTw.Weight = asor.PodstawowaJednostkaMiaryAsortymentu.Masa.Value / 1000;
                }
                else if (asor.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiaryMasy.Symbol == "t")
                {
                    linkTw.Weight = asor.PodstawowaJednostkaMiaryAsortymentu.Masa.Value * 1000;
                }
                else
                {
                    linkTw.Weight = asor.PodstawowaJednostkaMiaryAsortymentu.Masa.Value;
                }
            }
        }
        /// <summary>
        /// Adds up stock over the listed warehouse symbols and sets nazwa to "Nazwa (Symbol)". A
        /// service gives -1 with an empty nazwa. An id missing from Wszystkie throws
        /// Excpetions.BrakTowaru, and inactive products are not searched. A symbol without a stock
        /// row adds nothing. A symbol listed twice is counted twice.
        /// </summary>
        public decimal PobierzStanSumaryczny(int idTw, List<string> symboleMagazynu, out string nazwa)
        {
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            try
            {
                Asortyment asor = asortymenty.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (asor != null)
                {
                    if (asor.Rodzaj.CzyUsluga() == false)
                    {
                        nazwa = asor.Nazwa + " (" + asor.Symbol + ")";
                        // A product with no stock rows at all returns 0, with nazwa already set.
                        if (asor.StanyMagazynowe.Count() > 0)
                        {
                            decimal ilosc = 0;
                            for (int i = 0; i < symboleMagazynu.Count; i++)
                            {
                                string symbolMag = symboleMagazynu[i];
                                var stanMag = asor.StanyMagazynowe.Where(s => s.Magazyn.Symbol == symbolMag).FirstOrDefault();
                                if (stanMag != null)
                                {
                                    if(NexoUstawienia.Stany_UwzgledniajRezerwacje == true)
                                    {
                                        // With reservations counted, a warehouse adds its
                                        // available quantity minus both reservations, floored at
                                        // 0. For example, 10 − 3 − 2 adds 5, while 10 − 8 − 4 adds
                                        // 0, not −2.
                                        if(stanMag.IloscDostepna - stanMag.IloscZarezerwowanaIlosciowo - stanMag.IloscZarezerwowanaDostawowo>=0)
                                        {
                                            ilosc += (stanMag.IloscDostepna - stanMag.IloscZarezerwowanaIlosciowo - stanMag.IloscZarezerwowanaDostawowo);
                                        }
                                        else
                                        {
                                            ilosc += 0;
                                        }                                      
                                    }
                                    else
                                    {
                                        ilosc += stanMag.IloscDostepna;
                                    }                                  
                                }
                            }
                            return ilosc;
                        }
                        else return 0;
                    }
                    else
                    {
                        nazwa = "";
                        return -1;
                    }
                }
                else
                {
                    throw Excpetions.BrakTowaru;
                }
            }
            catch (Exception ex)
            {
                // Every exception, BrakTowaru included, is passed on to the caller.
                throw ex;
            }
        }
        /// <summary>
        /// Same rules as PobierzStanSumaryczny, but for one warehouse and with nazwa holding just
        /// Nazwa. It returns 0 when the product has no stock row for that symbol.
        /// </summary>
        public decimal PobierzStan(int idTw, string symbolMagazynu, out string nazwa)
        {
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            try
            {
                Asortyment asor = asortymenty.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
                if (asor != null)
                {
                    if (asor.Rodzaj.CzyUsluga() == false)
                    {
                        nazwa = asor.Nazwa;
                        if (asor.StanyMagazynowe.Count() > 0)
                        {
                            var stanMag = asor.StanyMagazynowe.Where(s => s.Magazyn.Symbol == symbolMagazynu).FirstOrDefault();
                            if (stanMag != null)
                            {
                                if (NexoUstawienia.Stany_UwzgledniajRezerwacje == true)
                                {
                                    if (stanMag.IloscDostepna - stanMag.IloscZarezerwowanaIlosciowo - stanMag.IloscZarezerwowanaDostawowo >= 0)
                                    {
                                        return (stanMag.IloscDostepna - stanMag.IloscZarezerwowanaIlosciowo - stanMag.IloscZarezerwowanaDostawowo);
                                    }
                                    else
                                    {
                                        return 0;
                                    }
                                }
                                else
                                {
                                    return stanMag.IloscDostepna;
                                }
                            }
                            else return 0;
                        }
                        else return 0;
                    }
                    else
                    {
                        nazwa = "";
                        return -1;
                    }
                }
                else
                {
                    throw Excpetions.BrakTowaru;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Compares Symbol to the order line's Reference case-insensitively through ToLower.
        /// Products in the recycle bin are skipped. The result is the first match's Id, or -1 when
        /// nothing matches.
        /// </summary>
        public int CzyIstnieje(LinkerObjects.LinkerProductOnOrder orderProduct)
        {
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment tw = null;
            string wartoscZeSklepu = orderProduct.Reference;
            tw = asortymenty.Dane.Wszystkie().Where(a => a.Symbol.ToLower() == wartoscZeSklepu.ToLower() && a.IsInRecycleBin == false).FirstOrDefault();
            if (tw != null) return tw.Id;
            else return -1;

        }
        /// <summary>
        /// Looks the value up by the chosen criterion, which defaults to Symbol. The Nazwa search
        /// is an exact match and does not exclude recycle-bin items. The barcode search excludes
        /// them and compares only the base unit's main barcode. An enum value with no case leaves
        /// tw null, so the method returns -1.
        /// </summary>
        public int CzyIstnieje(String wartosc, ERozpozaj_TowaryWg rozpoznawajWnexoPo = ERozpozaj_TowaryWg.Symbol)
        {
            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment tw = null;
            switch (rozpoznawajWnexoPo)
            {
                case ERozpozaj_TowaryWg.Symbol:
                    tw = asortymenty.Dane.WyszukajPoSymbolu(wartosc);
                    break;
                case ERozpozaj_TowaryWg.Nazwa:
                    tw = asortymenty.Dane.Wszystkie().Where(a => a.Nazwa == wartosc).FirstOrDefault();
                    break;
                case ERozpozaj_TowaryWg.KodKreskowy:
                    tw = asortymenty.Dane.Wszystkie().Where(a => a.PodstawowaJednostkaMiaryAsortymentu.PodstawowyKodKreskowy.Kod == wartosc && a.IsInRecycleBin == false).FirstOrDefault();
                    break;

            }
            if (tw != null) return tw.Id;
            else return -1;

        }
    }
}
