/*
 * Copies one incoming product (LinkerProductBase) onto a Nexo assortment item: base unit with
 * weight and size, VAT rate, images, price list positions and record price, plus name trimming.
 * Dictionaries such as units and VAT rates come from Sfera.PodajObiektTypu, and entries are
 * created when a symbol is not found. Problems don't stop the item. They go into warningiOperacji,
 * some appended and some replacing it, and failed saves print their errors and then clear
 * Rozszerzenia.bledy. The image scans stop early when Worker reports a pending cancellation.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using InsERT;


using InsERT.Moria.Asortymenty;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe;

using ERPnexo.eLinkerSupport;

namespace ERPnexo
{
    public partial class TowaryHelper
    {
        /// <summary>
        /// Progress callback receiving the current index and the total count.
        /// </summary>
        public delegate void PostepPrac(int idx, int suma);
        public delegate void PostepPracZOpisem(int idx, int suma, string opisOperacji = null);

        /// <summary>
        /// Sets the item's base unit from preTowar.Unity, treating an empty value as "szt". A found
        /// unit is swapped in when its Id differs from the current base unit, or added when the
        /// item has none. An unknown symbol is created as a new unit, falling back to the default
        /// piece unit if saving fails. Every branch ends by applying weight and size to the
        /// resulting base unit.
        /// </summary>
        private void DodajZmienJM(IAsortyment tw, LinkerObjects.LinkerProductBase preTowar)
        {
            string jmStr = preTowar.Unity;
            if (jmStr == "")
            {
                jmStr = "szt";
            }

            var jms = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IJednostkiMiar>();

            var jm = jms.Znajdz(jmStr);
            if (jm != null)
            {
                var jmAsor = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                if (jmAsor != null)
                {
                    var old = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary().JednostkaMiary;
                    // Comparing Ids avoids setting the same unit again, and both branches reload
                    // the base unit before DodajWymiary.
                    if (jm.Dane.Id != old.Id)
                    {
                        tw.JednostkiMiary.UstawPodstawowaJednostkeMiary(jm.Dane);
                        jmAsor = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        DodajWymiary(jmAsor, preTowar);
                    }
                    else
                    {
                        jmAsor = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        DodajWymiary(jmAsor, preTowar);
                    }
                }
                else
                {
                    tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jm.Dane);
                    jmAsor = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    DodajWymiary(jmAsor, preTowar);
                }
            }
            else
            {
                using (InsERT.Moria.Asortymenty.IJednostkaMiary jmn = jms.Utworz())
                {
                    jmn.Dane.Symbol = jmStr;
                    jmn.Dane.Nazwa = jmStr;
                    jmn.Dane.Precyzja = 0;

                    if (jmn.Zapisz())
                    {
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmn.Dane);
                        var jmAsor = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        DodajWymiary(jmAsor, preTowar);
                    }
                    else
                    {
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jms.DaneDomyslne.Sztuka);
                        var jmAsor = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                        DodajWymiary(jmAsor, preTowar);
                        // Errors are printed after the fallback unit is attached, then the shared
                        // error text is reset so it is not reported again later.
                        jmn.WypiszBledy();
                        Rozszerzenia.bledy = null;
                    }

                    jmn.Dispose();
                } //disposed
            }

            // jm came from Znajdz and is disposed here, while a newly created unit is disposed by
            // its using block.
            if (jm != null)
            {
                jm.Dispose();
            }
        }

        /// <summary>
        /// Weight is set in kilograms and rounded to that unit's precision away from zero. If
        /// precision were 3, 1.2345 becomes 1.235, while 0.0004 rounds to 0 and the mass stays
        /// unset. Sizes are written in centimetres as given, and only when height, width and depth
        /// are all positive, so one missing dimension leaves all three unchanged.
        /// </summary>
        private void DodajWymiary(JednostkaMiaryAsortymentu jm, LinkerObjects.LinkerProductBase preTowar)
        {
            var jms = Sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IJednostkiMiar>();

            if (preTowar.Weight > 0)
            {
                jm.JednostkaMiaryMasy = jms.DaneDomyslne.Kilogram;
                decimal waga = decimal.Round(preTowar.Weight, jms.DaneDomyslne.Kilogram.Precyzja, MidpointRounding.AwayFromZero);

                if (waga > 0)
                {
                    jm.Masa = waga;
                }
            }

            if (preTowar.Height > 0 && preTowar.Width > 0 && preTowar.Depth > 0)
            {
                jm.JednostkaMiaryRozmiaru = jms.DaneDomyslne.Centymetr;
                jm.RozmiarWysokosc = preTowar.Height;
                jm.RozmiarSzerokosc = preTowar.Width;
                jm.RozmiarDlugosc = preTowar.Depth;
            }
        }

        /// <summary>
        /// Values below 1 are read as fractions, so 0.23 becomes 23.00. The symbol is built from
        /// the number: 23.00 prints as "23.00" or "23,00" by culture, the dot becomes a comma and
        /// ",00" is removed, giving "23", while 8.5 gives "8,5". A found rate is set for both sale
        /// and purchase, but a newly created one only for sale.
        /// </summary>
        private void DodajZmienVAT(IAsortyment tw, decimal vat)
        {
            if (vat < 1.0m)
            {
                vat = vat * 100;
            }

            string symbolStawki = vat.ToString();
            symbolStawki = symbolStawki.Replace(".", ",");
            symbolStawki = symbolStawki.Replace(",00", "");

            var stawkiVat = Sfera.PodajObiektTypu<InsERT.Moria.Slowniki.IStawkiVat>();


            using (InsERT.Moria.Slowniki.IStawkaVat stawka = stawkiVat.Znajdz(symbolStawki))
            {
                if (stawka != null)
                {
                    tw.Dane.StawkaVatSprzedaz = stawka.Dane;
                    tw.Dane.StawkaVatKupno = stawka.Dane;
                }
                else
                {
                    try
                    {
                        using (InsERT.Moria.Slowniki.IStawkaVat nowaStawka = stawkiVat.Utworz())
                        {
                            nowaStawka.Dane.Symbol = symbolStawki;
                            nowaStawka.Dane.Nazwa = "Stawka VAT " + symbolStawki + "%";
                            // The stored rate is a fraction again: 23 / 100 = 0.23.
                            nowaStawka.Dane.Stawka = vat / 100.0m;
                            if (nowaStawka.Zapisz())
                                tw.Dane.StawkaVatSprzedaz = nowaStawka.Dane;
                            else
                            {
                                nowaStawka.WypiszBledy();
                                // Uses = so this replaces any earlier warning text for the
                                // operation.
                                warningiOperacji = "Błąd przy tworzeniu Stawka Vat Sprzedaży (" + symbolStawki + ") - " + Rozszerzenia.getBledy();
                                Rozszerzenia.bledy = null;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while creating the rate falls back to
                        // DaneDomyslne.Stawka23 for sale only.
                        tw.Dane.StawkaVatSprzedaz = stawkiVat.DaneDomyslne.Stawka23;
                        warningiOperacji = "Nie udało się odczytać poprawnie wartości stawki VAT " + symbolStawki + ", ustawiono domyślną.\n";
                    }
                }
            } //disposed
        }

        /// <summary>
        /// The default image is matched by bytes against existing media and reused, or else
        /// imported, and either way made the main image, with failures only adding a warning. List
        /// images are imported unless identical bytes already exist, stopping when the item's media
        /// count reaches Towary_ZDJECIA_MAX.
        /// </summary>
        private void DodajZdjecia(IAsortyment tw, LinkerObjects.LinkerProductBase preTowar)
        {
            bool dodano = false;

            #region zdjecie glowne
            try
            {
                if (preTowar.DefaultImage != null)
                {
                    var zdjecie = PobierzZdjecie(tw.Dane, preTowar.DefaultImage);
                    if (zdjecie != null)
                    {
                        tw.MediaDokumenty().UstawZdjecieGlowne(zdjecie);
                    }
                    else
                    {
                        var media = tw.MediaDokumenty().ImportujMediaDokument(preTowar.DefaultImage, "Zdjęcie główne", "Zdjęcie");
                        tw.MediaDokumenty().UstawZdjecieGlowne(media.Dane);
                    }
                    dodano = true;
                }
            }
            catch (Exception ext)
            {
                warningiOperacji += "Nie dodano zdjęcia głównego: " + ext.Message + "\n";
            }
            #endregion

            #region zdjecia
            for (int k = 0; k < preTowar.Images.Count; k++)
            {
                if (tw.Dane.MediaDokumenty.Count >= NexoUstawienia.Towary_ZDJECIA_MAX)
                {
                    break;
                }

                try
                {
                    if (!CzyAsortymentMaTakieZdjecie(tw.Dane, (preTowar.Images[k])))
                    {
                        var media = tw.MediaDokumenty().ImportujMediaDokument(preTowar.Images[k], "Zdjęcie " + (k + 1).ToString(), "Zdjęcie");
                        // Only the first list image can become main, and only when no default
                        // image was set. If that image was already present, no main image is
                        // chosen here.
                        if (dodano == false && k == 0)       //dodaj pierwsze jako domyslne jesli nie bylo wczesniej
                        {
                            tw.MediaDokumenty().UstawZdjecieGlowne(media.Dane);
                        }
                    }
                }
                catch (Exception ext)
                {
                    warningiOperacji += "Nie dodano zdjęcia: " + ext.Message + "\n";
                }
            }
            #endregion
        }

        /// <summary>
        /// Each price list position is loaded and its price list title compared with the four
        /// configured levels. Every match writes the net price rounded to the base currency
        /// precision and saves. Titles are checked independently: with the default settings all
        /// three sale levels share "Netto Detaliczna", so a position there is written three times,
        /// ending with PriceSell3.
        /// </summary>
        private void DodajZmienCeny(List<PozycjaCennika> pozycjeCennika, LinkerObjects.LinkerProductBase preTowar, bool import = true)
        {
            var pozCen = Sfera.PodajObiektTypu<InsERT.Moria.CennikiICeny.IPozycjeCennika>();

            foreach (var pozycja in pozycjeCennika)
            {
                using (InsERT.Moria.CennikiICeny.IPozycjaCennika poz = pozCen.Znajdz(pozycja))
                {
                    if (NexoUstawienia.PoziomCenSprzedazy != null && poz.Dane.Cennik.Tytul == NexoUstawienia.PoziomCenSprzedazy.Nazwa)
                    {
                        byte prec = poz.Dane.WalutaCenyBazowej.Precyzja;
                        poz.Dane.CenaNetto = decimal.Round(preTowar.PriceSell, prec, MidpointRounding.AwayFromZero);
                        poz.Zapisz();
                    }
                    if (NexoUstawienia.PoziomCenHurt1 != null && poz.Dane.Cennik.Tytul == NexoUstawienia.PoziomCenHurt1.Nazwa)
                    {
                        byte prec = poz.Dane.WalutaCenyBazowej.Precyzja;
                        poz.Dane.CenaNetto = decimal.Round(preTowar.PriceSell2, prec, MidpointRounding.AwayFromZero);
                        poz.Zapisz();
                    }
                    if (NexoUstawienia.PoziomCenHurt2 != null && poz.Dane.Cennik.Tytul == NexoUstawienia.PoziomCenHurt2.Nazwa)
                    {
                        byte prec = poz.Dane.WalutaCenyBazowej.Precyzja;
                        poz.Dane.CenaNetto = decimal.Round(preTowar.PriceSell3, prec, MidpointRounding.AwayFromZero);
                        poz.Zapisz();
                    }
                    if (NexoUstawienia.PoziomCenZakupu != null && poz.Dane.Cennik.Tytul == NexoUstawienia.PoziomCenZakupu.Nazwa)
                    {
                        byte prec = poz.Dane.WalutaCenyBazowej.Precyzja;
                        poz.Dane.CenaNetto = decimal.Round(preTowar.PriceBuy, prec, MidpointRounding.AwayFromZero);
                        poz.Zapisz();
                    }
                } //disposed
            }
        }

        /// <summary>
        /// A level whose ID is 999 supplies CenaEwidencyjna. The checks run purchase, sale,
        /// wholesale 1, wholesale 2, so the last match wins. A purchase level ID of -1 then forces
        /// 0, so with the default settings the record price ends up 0.
        /// </summary>
        private void DodajZmienCeneZakupu(IAsortyment tw, LinkerObjects.LinkerProductBase preTowar, bool import = true)
        {
            if (NexoUstawienia.PoziomCenZakupu != null && NexoUstawienia.PoziomCenZakupu.ID == 999)
            {
                tw.Dane.CenaEwidencyjna = preTowar.PriceBuy;
            }
            if (NexoUstawienia.PoziomCenSprzedazy != null && NexoUstawienia.PoziomCenSprzedazy.ID == 999)
            {
                tw.Dane.CenaEwidencyjna = preTowar.PriceSell;
            }
            if (NexoUstawienia.PoziomCenHurt1 != null && NexoUstawienia.PoziomCenHurt1.ID == 999)
            {
                tw.Dane.CenaEwidencyjna = preTowar.PriceSell2;
            }
            if (NexoUstawienia.PoziomCenHurt2 != null && NexoUstawienia.PoziomCenHurt2.ID == 999)
            {
                tw.Dane.CenaEwidencyjna = preTowar.PriceSell3;
            }
            if (NexoUstawienia.PoziomCenZakupu != null && NexoUstawienia.PoziomCenZakupu.ID == -1)
            {
                tw.Dane.CenaEwidencyjna = 0;
            }
        }

        /// <summary>
        /// Compares the bytes of each existing media document with the given image, skipping
        /// entries without content. A pending cancellation ends the scan with false, the same
        /// result as no match.
        /// </summary>
        private bool CzyAsortymentMaTakieZdjecie(Asortyment asor, byte[] zdjecie)
        {
            bool ma = false;

            for (int k = 0; k < asor.MediaDokumenty.Count; k++)
            {
                if (Worker != null && Worker.CancellationPending)
                {
                    break;
                }
                if (asor.MediaDokumenty.ElementAt(k).MediaDokument != null
                    && asor.MediaDokumenty.ElementAt(k).MediaDokument.DokumentZawartosc != null
                    && asor.MediaDokumenty.ElementAt(k).MediaDokument.DokumentZawartosc.Dane != null
                    && LinkerObjects.LinkFunctions.UnsafeCompare(asor.MediaDokumenty.ElementAt(k).MediaDokument.DokumentZawartosc.Dane, zdjecie))
                {
                    ma = true;
                    break;
                }
            }

            return ma;
        }

        /// <summary>
        /// Same scan as CzyAsortymentMaTakieZdjecie, but returns the matching media document, or
        /// null when none matches or the scan is cancelled.
        /// </summary>
        private MediaDokument PobierzZdjecie(Asortyment asor, byte[] zdjecie)
        {
            MediaDokument media = null;

            for (int k = 0; k < asor.MediaDokumenty.Count; k++)
            {
                if (Worker != null && Worker.CancellationPending)
                {
                    break;
                }
                if (asor.MediaDokumenty.ElementAt(k).MediaDokument != null
                    && asor.MediaDokumenty.ElementAt(k).MediaDokument.DokumentZawartosc != null
                    && asor.MediaDokumenty.ElementAt(k).MediaDokument.DokumentZawartosc.Dane != null
                    && LinkerObjects.LinkFunctions.UnsafeCompare(asor.MediaDokumenty.ElementAt(k).MediaDokument.DokumentZawartosc.Dane, zdjecie))
                {
                    media = asor.MediaDokumenty.ElementAt(k).MediaDokument;
                    break;
                }
            }

            return media;
        }

        /// <summary>
        /// True when any feature name contains the separator, e.g. "Kolor:Czerwony" with ":".
        /// </summary>
        private bool CzyMaAtrybuty(Asortyment asor, string separator)
        {
            bool ma = false;

            for (int k = 0; k < asor.Cechy.Count; k++)
            {
                if (asor.Cechy.ElementAt(k).Nazwa.Contains(separator))
                {
                    ma = true;
                    break;
                }
            }

            return ma;
        }

        /// <summary>
        /// Strips spaces only, not other whitespace, and at most six per side, since the 3-, 2- and
        /// 1-space checks each run once. "  abc   " becomes "abc", while seven trailing spaces
        /// leave one. A null name throws.
        /// </summary>
        private string FormatujNazweAsortymentu(String nazwa)
        {
            if (nazwa.EndsWith("   "))
            {
                nazwa = nazwa.Substring(0, nazwa.Length - 3);
            }
            if (nazwa.EndsWith("  "))
            {
                nazwa = nazwa.Substring(0, nazwa.Length - 2);
            }
            if (nazwa.EndsWith(" "))
            {
                nazwa = nazwa.Substring(0, nazwa.Length - 1);
            }
            if (nazwa.StartsWith("   "))
            {
                nazwa = nazwa.Substring(3);
            }
            if (nazwa.StartsWith("  "))
            {
                nazwa = nazwa.Substring(2);
            }
            if (nazwa.StartsWith(" "))
            {
                nazwa = nazwa.Substring(1, nazwa.Length - 1);
            }

            return nazwa;
        }
    }
}
