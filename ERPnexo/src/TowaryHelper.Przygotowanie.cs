/*
 * Edits goods records in nexo through the Sfera API. It assigns a goods item to a group by name,
 * writes one numbered custom field, removes duplicate images from a linker product model, copies a
 * linker product's fields onto an asortyment object, and sets a goods item's base unit of measure.
 * Groups, features, units and subjects are looked up by name or signature, reused when found, and
 * otherwise created and saved at once. After a failed save, the methods append the text from
 * Rozszerzenia.getBledy(), read after WypiszBledy, to the shared fields warningiOperacji or
 * erroryOperacji. PrzygotujDlaNexo and DodajZmienJM only change the asortyment they are given and
 * never call Zapisz on it.
 */
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.Core;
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
        /// Returns the id of the group now set on the goods. It returns -1 when no goods have idTw
        /// or when no group could be found or created. If the goods' own save fails, the group id
        /// is still returned and the failure appears only in erroryOperacji.
        /// </summary>
        public int DodajGrupeDoTowaru(int idTw, string nazwaGrupy)
        {
            int idGrupy = -1;
            IAsortymenty asorFct = Sfera.PodajObiektTypu<IAsortymenty>();
            // Takes the first goods item whose Id equals idTw; null means there is no such item.
            Asortyment towarSzukany = asorFct.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
            if (towarSzukany != null)
            {
                // Opens the found record as an editable business object, which is disposed on both
                // return paths below.
                IAsortyment edytowany = asorFct.Znajdz(towarSzukany);
                IGrupyAsortymentu gruFct = Sfera.PodajObiektTypu<IGrupyAsortymentu>();
                // The using block disposes the group object after its data has been linked; the
                // goods keep the reference to that data.
                using (IGrupaAsortymentu grupaIstniejaca = gruFct.Znajdz(nazwaGrupy))
                {
                    if (grupaIstniejaca != null)
                    {
                        edytowany.Dane.Grupa = grupaIstniejaca.Dane;
                        idGrupy = grupaIstniejaca.Dane.Id;
                    }
                    else
                    {
                        using (IGrupaAsortymentu nGrupa = gruFct.Utworz())
                        {
                            nGrupa.Dane.Nazwa = nazwaGrupy;
                            // If the new group cannot be saved, the goods' group stays as it was
                            // and idGrupy stays -1. The reason goes to the warnings, not the
                            // errors.
                            if (!nGrupa.Zapisz())
                            {
                                nGrupa.WypiszBledy();
                                warningiOperacji += Rozszerzenia.getBledy() + "\n";
                            }
                            else
                            {
                                edytowany.Dane.Grupa = nGrupa.Dane;
                                idGrupy = nGrupa.Dane.Id;
                            }
                        }
                    }
                }
                // The goods are saved whether or not a group was assigned, so a failed group
                // creation still ends in a save attempt.
                if (!edytowany.Zapisz())
                {
                    edytowany.WypiszBledy();
                    erroryOperacji += Rozszerzenia.getBledy() + "\n";
                    edytowany.Dispose();
                    return idGrupy;
                }
                edytowany.Dispose();
                return idGrupy;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Writes wartosc into custom field nrPw and returns nrPw after a successful save, or -1
        /// when the goods are missing or the save fails. A nrPw outside 1–8 matches no case, so
        /// nothing changes, yet the goods are still saved and, for example, 9 is returned.
        /// </summary>
        public int DodajWartoscPwTowaru(int idTw, int nrPw, string wartosc)
        {
            IAsortymenty asorFct = Sfera.PodajObiektTypu<IAsortymenty>();
            Asortyment towarSzukany = asorFct.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
            if (towarSzukany != null)
            {
                IAsortyment edytowany = asorFct.Znajdz(towarSzukany);
                switch (nrPw)
                {
                    case 1: edytowany.Dane.PolaWlasne.PoleWlasne1 = wartosc; break;
                    case 2: edytowany.Dane.PolaWlasne.PoleWlasne2 = wartosc; break;
                    case 3: edytowany.Dane.PolaWlasne.PoleWlasne3 = wartosc; break;
                    case 4: edytowany.Dane.PolaWlasne.PoleWlasne4 = wartosc; break;
                    case 5: edytowany.Dane.PolaWlasne.PoleWlasne5 = wartosc; break;
                    case 6: edytowany.Dane.PolaWlasne.PoleWlasne6 = wartosc; break;
                    case 7: edytowany.Dane.PolaWlasne.PoleWlasne7 = wartosc; break;
                    case 8: edytowany.Dane.PolaWlasne.PoleWlasne8 = wartosc; break;
                }
                if (!edytowany.Zapisz())
                {
                    edytowany.WypiszBledy();
                    erroryOperacji += Rozszerzenia.getBledy() + "\n";
                    edytowany.Dispose();
                    return -1;
                }
                edytowany.Dispose();
                return nrPw;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Replaces preModel.ProductData.Images with the distinct images from the product and from
        /// all its combinations, compared byte by byte. Product images come first in their order,
        /// then each combination's. For example, product images [A, B, A] and combination images
        /// [B, C] give [A, B, C]. A null model is left alone.
        /// </summary>
        private void UporzadkujZdjecia(LinkerProduct preModel)
        {
            if (preModel != null)
            {
                List<byte[]> obrazki = new List<byte[]>();
                // The default image is appended to the input list itself, so the input is changed.
                // Calling this again appends it again, though the comparison later drops the
                // duplicate.
                if (preModel.ProductData.DefaultImage != null) { preModel.ProductData.Images.Add(preModel.ProductData.DefaultImage); }
                if (preModel.ProductData.Images.Count > 0 || preModel.Combinations.Count > 0)
                {
                    // Seeding with the first image means the loop finds it already present at i =
                    // 0 and does not add it twice.
                    if (preModel.ProductData.Images.Count > 0) { obrazki.Add(preModel.ProductData.Images.First()); }
                    for (int i = 0; i < preModel.ProductData.Images.Count; i++)
                    {
                        // Progress counts against the current list's length, and for combinations
                        // it restarts at 1 for each combination.
                        OnPostepPracZOpisem(i + 1, preModel.ProductData.Images.Count, "Analiza zdjęć");
                        bool istniejeObraz = false;
                        foreach (byte[] obr in obrazki)
                        {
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
                        // Each combination's list gains its default image but is not deduplicated
                        // itself; only the merged product-level list is.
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
                preModel.ProductData.Images = obrazki;
            }
        }
        /// <summary>
        /// Copies a linker product onto asor. Text fields that are empty generally leave the
        /// existing value untouched. Values are cut to fit: Symbol to 64 characters, Nazwa to 255,
        /// Opis to 4000 and the unit barcode to 64. Exceptions in the producer, supplier, barcode
        /// and each feature step are caught and added to warningiOperacji, so the later steps still
        /// run.
        /// </summary>
        private void PrzygotujDlaNexo(IAsortyment asor, LinkerProductBase preTowar)
        {
            if (NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu)
            {
                asor.Dane.SklepInternetowy = preTowar.Active;
            }
            else
            {
                // With shop sync turned off, only goods not yet saved (Id below 1) get the shop
                // flag set to true; existing goods keep theirs.
                if (asor.Dane.Id < 1 && !NexoUstawienia.Towary_SynchronizujZnacznikDoSklepu) { asor.Dane.SklepInternetowy = true; }
            }
            asor.Dane.StronaWWW = preTowar.ShopWWW;
            // Symbol is always overwritten; a 70-character Reference keeps its first 64
            // characters.
            asor.Dane.Symbol = preTowar.Reference.Length > 64 ? preTowar.Reference.Substring(0, 64) : preTowar.Reference;
            if (preTowar.Name != "") { asor.Dane.Nazwa = preTowar.Name.Length > 255 ? preTowar.Name.Substring(0, 255) : preTowar.Name; }
            if (preTowar.ManufacturerName != null && preTowar.ManufacturerName != "")
            {
                // Reuses the existing comparison-site attribute of this type or builds a new one,
                // then sets its value. The manufacturer code and EAN attributes below follow the
                // same pattern.
                AtrybutPorownywarekInternetowych atrybutProducent = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == TypAtrybutuPorownywarekInternetowych.Producent).FirstOrDefault();
                if (atrybutProducent == null) { atrybutProducent = new AtrybutPorownywarekInternetowych { Typ = TypAtrybutuPorownywarekInternetowych.Producent }; }
                atrybutProducent.Wartosc = preTowar.ManufacturerName;
                asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybutProducent);
            }
            if (preTowar.ManufacturerReference != null && preTowar.ManufacturerReference != "")
            {
                AtrybutPorownywarekInternetowych atrybutKodProducenta = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == TypAtrybutuPorownywarekInternetowych.KodProducenta).FirstOrDefault();
                if (atrybutKodProducenta == null) { atrybutKodProducenta = new AtrybutPorownywarekInternetowych { Typ = TypAtrybutuPorownywarekInternetowych.KodProducenta }; }
                atrybutKodProducenta.Wartosc = preTowar.ManufacturerReference;
                asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybutKodProducenta);
            }
            if (preTowar.BarCodes != null && preTowar.BarCodes.Count > 0 && preTowar.BarCodes[0] != "")
            {
                AtrybutPorownywarekInternetowych atrybutEAN = asor.Dane.AtrybutyPorownywarekInternetowych.Where(a => a.Typ == TypAtrybutuPorownywarekInternetowych.EAN).FirstOrDefault();
                if (atrybutEAN == null) { atrybutEAN = new AtrybutPorownywarekInternetowych { Typ = TypAtrybutuPorownywarekInternetowych.EAN }; }
                // The EAN attribute takes the first barcode at full length, unlike the unit
                // barcode below, which is cut to 64.
                atrybutEAN.Wartosc = preTowar.BarCodes[0];
                asor.Dane.AtrybutyPorownywarekInternetowych.Add(atrybutEAN);
            }
            if (preTowar.DescriptionShort != "") { asor.Dane.Opis = preTowar.DescriptionShort.Length > 4000 ? preTowar.DescriptionShort.Substring(0, 4000) : preTowar.DescriptionShort; }
            if (preTowar.DescriptionHTML != "") { asor.Dane.PelnaCharakterystyka = preTowar.DescriptionHTML; }
            IPodmioty podFct = Sfera.PodajObiektTypu<IPodmioty>();
            try
            {
                if (preTowar.ManufacturerName != null && preTowar.ManufacturerName != "")
                {
                    // Finds the manufacturer by a case-insensitive match on the full signature or
                    // the short name. If none matches, a new subject is created from that name.
                    Podmiot podm = podFct.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == preTowar.ManufacturerName.ToLower() || p.NazwaSkrocona.ToLower() == preTowar.ManufacturerName.ToLower()).FirstOrDefault();
                    if (podm == null) { podm = NexoHelper.Klienci.DodajPodmiot(preTowar.ManufacturerName); }
                    // Sets the subject as producer, and the manufacturer's reference, when
                    // present, becomes the producer symbol.
                    DaneAsortymentuDlaPodmiotu daPod = asor.Producent.Ustaw(podm, null, null);
                    if (preTowar.ManufacturerReference != null && preTowar.ManufacturerReference != "") { daPod.Symbol = preTowar.ManufacturerReference; }
                }
            }
            catch (Exception exc) { warningiOperacji += "Nie udało się dodać producenta " + preTowar.ManufacturerName + " do nexo: " + exc.Message + "\n"; }
            try
            {
                if (preTowar.SupplierName != null && preTowar.SupplierName != "")
                {
                    Podmiot dostawcaSzukany = podFct.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == preTowar.SupplierName.ToLower() || p.NazwaSkrocona.ToLower() == preTowar.SupplierName.ToLower()).FirstOrDefault();
                    if (dostawcaSzukany == null) { dostawcaSzukany = NexoHelper.Klienci.DodajPodmiot(preTowar.SupplierName); }
                    // Reuses this goods item's existing data entry for the supplier, or adds one.
                    // Either way, it becomes the primary supplier.
                    DaneAsortymentuDlaPodmiotu dapSz = asor.Dane.DaneAsortymentuDlaPodmiotow.Where(d => d.Podmiot.Id == dostawcaSzukany.Id).FirstOrDefault();
                    if (dapSz == null) { dapSz = asor.Dostawcy.Dodaj(dostawcaSzukany, null, null); }
                    asor.Dostawcy.Podstawowy = dapSz;
                    if (preTowar.SupplierReference != null && preTowar.SupplierReference != "") { dapSz.Symbol = preTowar.SupplierReference; }
                }
            }
            catch (Exception exc) { warningiOperacji += "Nie udało się dodać dostawcy " + preTowar.SupplierName + " do nexo: " + exc.Message + "\n"; }
            try
            {
                // Only the first barcode is used, cut to 64 characters, and it goes on the base
                // unit of measure; an empty one leaves the unit's codes as they are.
                if (preTowar.BarCodes.Count > 0 && preTowar.BarCodes[0] != "")
                {
                    string kodKreskowy = preTowar.BarCodes[0].Length > 64 ? preTowar.BarCodes[0].Substring(0, 64) : preTowar.BarCodes[0];
                    JednostkaMiaryAsortymentu podstawowaJm = asor.JednostkiMiary.PobierzPodstawowaJednostkaMiary();
                    // With no primary barcode on the base unit, an existing code matching
                    // case-insensitively is promoted; otherwise a new code is added and made
                    // primary.
                    if (podstawowaJm.PodstawowyKodKreskowy == null)
                    {
                        KodKreskowy kkIstnieje = podstawowaJm.KodyKreskowe.Where(x => x.Kod.ToLower() == kodKreskowy.ToLower()).FirstOrDefault();
                        if (kkIstnieje != null) { podstawowaJm.PodstawowyKodKreskowy = kkIstnieje; }
                        else
                        {
                            kkIstnieje = new KodKreskowy { Kod = kodKreskowy };
                            podstawowaJm.KodyKreskowe.Add(kkIstnieje);
                            podstawowaJm.PodstawowyKodKreskowy = kkIstnieje;
                        }
                    }
                    // A primary code that differs is rewritten in place rather than adding another
                    // code. With primary "abc1", an incoming "ABC1" changes nothing, while "XYZ9"
                    // replaces the text.
                    if (podstawowaJm.PodstawowyKodKreskowy != null && podstawowaJm.PodstawowyKodKreskowy.Kod.ToLower() != kodKreskowy.ToLower())
                    {
                        podstawowaJm.PodstawowyKodKreskowy.Kod = kodKreskowy;
                    }
                }
            }
            catch (Exception exc) { warningiOperacji += "Nie dodano Kodu Kreskowego: " + exc.Message + "\n"; }
            // An empty note or custom field leaves the stored value, so this path cannot clear
            // those fields.
            if (preTowar.Notes != "") { asor.Dane.Uwagi = preTowar.Notes; }
            if (preTowar.PW1 != "") { asor.Dane.PolaWlasne.PoleWlasne1 = preTowar.PW1; }
            if (preTowar.PW2 != "") { asor.Dane.PolaWlasne.PoleWlasne2 = preTowar.PW2; }
            if (preTowar.PW3 != "") { asor.Dane.PolaWlasne.PoleWlasne3 = preTowar.PW3; }
            if (preTowar.PW4 != "") { asor.Dane.PolaWlasne.PoleWlasne4 = preTowar.PW4; }
            if (preTowar.PW5 != "") { asor.Dane.PolaWlasne.PoleWlasne5 = preTowar.PW5; }
            if (preTowar.PW6 != "") { asor.Dane.PolaWlasne.PoleWlasne6 = preTowar.PW6; }
            if (preTowar.PW7 != "") { asor.Dane.PolaWlasne.PoleWlasne7 = preTowar.PW7; }
            if (preTowar.PW8 != "") { asor.Dane.PolaWlasne.PoleWlasne8 = preTowar.PW8; }
            // Only features with a non-empty Value are attached, each looked up or created as its
            // own feature record.
            for (int i = 0; i < preTowar.FeaturesForDescription.Count; i++)
            {
                if (preTowar.FeaturesForDescription[i].Value != null && preTowar.FeaturesForDescription[i].Value != "")
                {
                    try
                    {
                        // The feature name joins Feature, the configured separator and Value. For
                        // example, "Kolor", "-" and "Red" give "Kolor-Red".
                        string nazwaCechy = $"{preTowar.FeaturesForDescription[i].Feature}{NexoUstawienia.Towary_SeparatorCech}{preTowar.FeaturesForDescription[i].Value}";
                        ICechyAsortymentu cechy = Sfera.PodajObiektTypu<ICechyAsortymentu>();
                        using (ICechaAsortymentu cecha = cechy.Znajdz(nazwaCechy))
                        {
                            if (cecha != null) { asor.Dane.Cechy.Add(cecha.Dane); }
                            else
                            {
                                using (ICechaAsortymentu nowaCecha = cechy.Utworz())
                                {
                                    nowaCecha.Dane.Nazwa = nazwaCechy;
                                    // If the new feature cannot be saved, it is not attached and
                                    // no warning is recorded.
                                    if (nowaCecha.Zapisz())
                                    {
                                        asor.Dane.Cechy.Add(nowaCecha.Dane);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc) { warningiOperacji += "Nie dodano cechy: " + exc.Message + "\n"; }
                }
            }
        }


        /// <summary>
        /// Makes jm the base unit of tw, with an empty string standing for "szt". An existing unit
        /// is applied only when the base unit is missing or has a different Id. A missing unit is
        /// created with symbol and name jm and precision 0.
        /// </summary>
        private void DodajZmienJM(IAsortyment tw, string jm)
        {
            if (jm == "") { jm = "szt"; }
            IJednostkiMiar jmFct = Sfera.PodajObiektTypu<IJednostkiMiar>();
            IJednostkaMiary jmIst = jmFct.Znajdz(jm);
            if (jmIst != null)
            {
                if (tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary() != null)
                {
                    JednostkaMiary jmPodstawowa = tw.JednostkiMiary.PobierzPodstawowaJednostkaMiary().JednostkaMiary;
                    if (jmIst.Dane.Id != jmPodstawowa.Id)
                    {
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmIst.Dane);
                    }
                }
                else
                {
                    tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmIst.Dane);
                }
                // This lookup result is not in a using block, so it is disposed here once its data
                // has been applied.
                jmIst.Dispose();
            }
            else
            {
                using (IJednostkaMiary jmNowa = jmFct.Utworz())
                {
                    jmNowa.Dane.Symbol = jm;
                    jmNowa.Dane.Nazwa = jm;
                    jmNowa.Dane.Precyzja = 0;
                    if (jmNowa.Zapisz()) { tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmNowa.Dane); }
                    else
                    {
                        // When the new unit cannot be saved, the goods fall back to the default
                        // piece unit.
                        tw.JednostkiMiary.DodajPodstawowaJednostkeMiary(jmFct.DaneDomyslne.Sztuka);
                        jmNowa.WypiszBledy();
                        // Clearing the collected messages keeps this failure out of both
                        // warningiOperacji and erroryOperacji.
                        Rozszerzenia.bledy = null;
                    }
                }
            }
        }
    }
}
