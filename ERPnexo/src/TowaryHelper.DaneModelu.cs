/*
 * Synchronises a nexo model from an ArtoModel and links variant assortments to it.
 * UzupelnijDaneModelu finds or creates the model by case-insensitive full signature and overwrites
 * its name and description. It then detaches every current variant and clears that variant's
 * properties, and copies distinct images from the listed assortments onto the model before saving
 * it. DodajWariant then attaches one assortment to an already saved model and builds its property
 * values. It relies on Dodaj_WlasciwoscModelu, which makes sure the model carries the property,
 * saving the model and re-reading it. Progress goes to Worker and OnPostepPracZOpisem, and
 * non-fatal problems are appended to erroryOperacji.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.Sfera;
using InsERT.Moria.Asortymenty;
using InsERT.Mox.BibliotekaDokumentow.ObiektyBiznesowe;
using System.Data.SqlClient;
using ERPnexo.eLinkerSupport;

namespace ERPnexo
{
	public partial class TowaryHelper
	{
		/// <summary>
		/// Returns the saved model's Id, or -1 when anything in the try block throws; such errors
		/// are reported through Worker and never rethrown to the caller.
		/// </summary>
		public int UzupelnijDaneModelu(ArtoModel preModel)
		{
			int returnID = -1;
			IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
			IModele modele = Sfera.PodajObiektTypu<IModele>();

			InsERT.Moria.Asortymenty.IModel model = null;

			try
			{

				// Matching lowercases both sides, so a symbol "ab-1" finds a model stored as
				// "AB-1"; the first match wins.
				var daneModelu = modele.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == preModel.Symbol.ToLower()).FirstOrDefault();
				if (daneModelu == null)
				{
					//dodanie modelu
					model = modele.Utworz();
				}
				else
				{
					model = modele.Znajdz(daneModelu);
				}
				model.Dane.Sygnatura.PelnaSygnatura = preModel.Symbol;
				model.Dane.Nazwa = preModel.Nazwa;
				model.Dane.Opis = preModel.Opis;


				// The variants are copied to a list before the loop, since each iteration detaches
				// an assortment from this model.
				var warianty = model.Dane.Asortymenty.ToList();
				for (int i = 0; i < warianty.Count; i++)
				{
					IAsortyment asor = asortymenty.Znajdz(warianty.ElementAt(i));
					asor.Dane.Model = null;
					asor.Dane.WlasciwosciAsortymentu.Clear();
					// Decimal division keeps the fraction, so with 4 variants i=0 gives 25 and the
					// last gives 100; integer division would give 0 until the end.
					int percent = (int)(((decimal)(i + 1) / warianty.Count) * 100);
					string nazwa = warianty.ElementAt(i).Symbol;
					// A failed save is logged, and the loop moves on; that variant stays attached
					// to the model.
					if (!asor.Zapisz())
					{
						asor.WypiszBledy();
						if (Worker != null)
							Worker.ReportProgress(percent, new WiadomoscLoga("Błąd usuwania wariantu " + nazwa + " z modelu " + preModel.Symbol + ": " + Rozszerzenia.getBledy(), ERodzajInfo.Blad));
					}
					else
						if (Worker != null)
							Worker.ReportProgress(percent, new WiadomoscLoga("Usunięto wariant " + nazwa + " z modelu " + preModel.Symbol, ERodzajInfo.Informacja));
					if (asor != null)
						asor.Dispose();
				}

				// With the setting on, the model's images are rebuilt only from the variants
				// below; otherwise new images are appended to the existing ones, and duplicates
				// are skipped.
				if (NexoUstawienia.Towary_UsunZdjecia)
				{
					model.Dane.MediaDokumenty.Clear();
				}

                // Images are taken first from an assortment whose symbol equals the model symbol,
                // when CzyIstnieje returns an id above 0. They are then taken from every variant's
                // IdAsortymentu, and repeated ids are not removed.
                List<int> idAsortymentowDoPrzepisania = new List<int>();

                //wyszukaj po symbolu, bo wtedy cały model
                int idwariantu = CzyIstnieje(preModel.Symbol, ERozpozaj_TowaryWg.Symbol);
                if (idwariantu > 0){
                    idAsortymentowDoPrzepisania.Add(idwariantu);
                }

                idAsortymentowDoPrzepisania.AddRange(preModel.Warianty.Select(w => w.IdAsortymentu).ToList());


				for (int j = 0; j < idAsortymentowDoPrzepisania.Count; j++)
				{
                    InsERT.Moria.Asortymenty.IAsortyment asortymentNexo = null;
					try
					{
						// Cancellation or reaching Towary_ZDJECIA_MAX stops copying, yet the model
						// is still saved below. The limit is checked only before each assortment,
						// so one assortment's images can take the count past it.
						if ((Worker != null) && Worker.CancellationPending)
						{
							break;
						}
						if (model.Dane.MediaDokumenty.Count >= NexoUstawienia.Towary_ZDJECIA_MAX)
						{
							break;
						}
                        int idAsor = idAsortymentowDoPrzepisania[j];
                        var daneAsortymentu = asortymenty.Dane.Wszystkie().Where(a => a.Id == idAsor).FirstOrDefault();
		
                        // This exception is absorbed by the empty catch below, so an assortment
                        // that has disappeared is skipped without a log entry.
                        if (daneAsortymentu == null)
                            throw new Exception("Nie znaleziono asorytmentu o id=" + idAsortymentowDoPrzepisania[j] + " mimo, że przed analizą istniał w nexo");

						asortymentNexo = asortymenty.Znajdz(daneAsortymentu);
						if (asortymentNexo.MediaDokumenty() != null)
						{

							var ilosc = asortymentNexo.MediaDokumenty().Count;
							bool jest = false;
							// Each image is added only if its bytes match none already on the
							// model, so two variants sharing one photo give the model a single
							// copy.
							for (int i = 0; i < ilosc; i++)
							{
								if ((Worker != null) && Worker.CancellationPending)
								{
									break;
								}
								if (asortymentNexo.MediaDokumenty().ElementAt(i) != null)
									if (asortymentNexo.MediaDokumenty().ElementAt(i).DokumentZawartosc != null)
										if (asortymentNexo.MediaDokumenty().ElementAt(i).DokumentZawartosc.Dane != null)
										{
											try
											{
												var newelement = asortymentNexo.MediaDokumenty().ElementAt(i).DokumentZawartosc.Dane;
												jest = false;

												foreach (var zdjecieModelu in model.MediaDokumenty())
												{
													if (LinkerObjects.LinkFunctions.UnsafeCompare(zdjecieModelu.DokumentZawartosc.Dane, newelement))
													{
														jest = true;
														break;
													}
												}
												if (!jest)
												{
													model.MediaDokumenty().Add(asortymentNexo.MediaDokumenty().ElementAt(i));
												}
											}
											catch (Exception e)
											{
												// A failure on one image is logged and the loop
												// continues with the next image.
												if (Worker != null)
													Worker.ReportProgress(1, new WiadomoscLoga("Bład podczas dodawania zdjęcia do modelu " + preModel.Symbol + ": " + e.Message, ERodzajInfo.Blad));
											}
										}
                                // Progress is reported for every image index, including images
                                // that were skipped or already present.
                                OnPostepPracZOpisem(i + 1, ilosc, "Dodawanie zdjęć wariantu " + asortymentNexo.Dane.Symbol + " do modelu " + preModel.Nazwa);
							}
						}

					}
					catch { }
                    finally
                    {
                        // The empty catch also covers asortymentNexo still being null when the
                        // loop broke before Znajdz.
                        try
                        {
                            asortymentNexo.Dispose();
                        } catch { }
                    }
				}
				// A failed save throws into the outer catch, which logs it and leaves returnID at
				// -1. The finally block then disposes the model again, and its empty catch absorbs
				// any error.
				if (!model.Zapisz())
				{
					model.WypiszBledy();
					model.Dispose();
					throw new Exception("Nie można dodać modelu: " + Rozszerzenia.getBledy());

				}

				// Whether the earlier lookup found a row decides between the "added" and "updated"
				// messages.
				if (daneModelu == null)
				{
					if (Worker != null)
						Worker.ReportProgress(1, new WiadomoscLoga("Dodano model " + preModel.Symbol, ERodzajInfo.Sukces));
				}
                else
                    if (Worker != null)
                    Worker.ReportProgress(1, new WiadomoscLoga("Zaktualizowano model " + preModel.Symbol, ERodzajInfo.Sukces));


				returnID = model.Dane.Id;
			}
			catch (Exception e)
			{
                if (Worker != null)
                    Worker.ReportProgress(1, new WiadomoscLoga("Błąd podczas uzupełniania danych modelu " + preModel.Symbol + ": " + e.Message, ERodzajInfo.Blad));
					
			}
			finally { 
				// model is null if the lookup threw before assignment; the empty catch absorbs
				// that.
				try
				{
					model.Dispose();
				}catch{}
			}

			return returnID;
		}
        /// <summary>
        /// Dodaj wariant
        /// </summary>
        public bool DodajWariant(string symbolModelu, ArtoWariantModelu preWariant)
        {
            IModele modele = Sfera.PodajObiektTypu<IModele>();
            // The model must already exist, normally saved by UzupelnijDaneModelu; a missing one
            // throws to the caller.
            InsERT.Moria.ModelDanych.Model daneModelu = modele.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == symbolModelu.ToLower()).FirstOrDefault();
            if (daneModelu == null)
            {
                throw new Exception("Nie znaleziono modelu o symbolu " + symbolModelu + " mimo, że istniał przed rozpoczęciem operacji.");
            }

            IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
            IAsortyment asor = asortymenty.Znajdz(preWariant.Symbol);
            asor.Dane.Model = daneModelu;

            for (int i = 0; i < preWariant.Wlasciwosci.Count; i++)
            {
                // Entries with an empty name or an empty value are skipped, and only progress is
                // reported for them.
                if (preWariant.Wlasciwosci[i].NazwaWlasciwosci != "")
                {
                    try
                    {

                        if (preWariant.Wlasciwosci[i].NazwaWlasciwosci != "" && preWariant.Wlasciwosci[i].WartoscWlasciwosci != "")
                        {
                            InsERT.Moria.ModelDanych.WlasciwoscModelu wlasciwoscModelu = null;
                            try
                            {
                                // If this fails, the error is appended and wlasciwoscModelu stays
                                // null; the Any below then throws on it, which lands in the catch
                                // at the end and skips this property.
                                wlasciwoscModelu = Dodaj_WlasciwoscModelu(symbolModelu, preWariant.Wlasciwosci[i]);
                            }
                            catch (Exception e)
                            {
                                this.erroryOperacji += "Błąd podczas ustalania właściwości " + preWariant.Wlasciwosci[i] + ": " + e.Message;
                            }

                            // A property already on the assortment, compared by case-insensitive
                            // symbol, is not added again, so a repeated name keeps its first
                            // value.
                            if (!asor.Dane.WlasciwosciAsortymentu.Any(w => w.Wlasciwosc.Symbol.ToLower() == wlasciwoscModelu.Wlasciwosc.Symbol.ToLower()))
                            {
                                InsERT.Moria.ModelDanych.WlasciwoscAsortymentu wlasc = new InsERT.Moria.ModelDanych.WlasciwoscAsortymentu();
                                asor.Dane.WlasciwosciAsortymentu.Add(wlasc);
                                // The required and unique flags are copied from the model's
                                // property, which Dodaj_WlasciwoscModelu creates with both false.
                                wlasc.Wlasciwosc = wlasciwoscModelu.Wlasciwosc;
                                wlasc.Wymagana = wlasciwoscModelu.Wymagana;
                                wlasc.Unikalna = wlasciwoscModelu.Unikalna;

                                ArtoWlasciwosc aWlasciwosc = preWariant.Wlasciwosci[i];
                                // The value is matched case-insensitively against the property's
                                // feature names: "RED" matches "Red". With no match, the default
                                // feature is used and a note is added.
                                var c = wlasciwoscModelu.Wlasciwosc.CechyAsortymentu
                                        .Where(e => e.Nazwa.ToLower() == aWlasciwosc.WartoscWlasciwosci.ToLower())
                                        .FirstOrDefault();
                                if (c != null)
                                {
                                    wlasc.CechyAsortymentu.Add(c);
                                }
                                else
                                {
                                    wlasc.CechyAsortymentu.Add(wlasciwoscModelu.DomyslnaCechaAsortymentu);
                                    this.erroryOperacji += "Nie znaleziono Cechy " + preWariant.Wlasciwosci[i].WartoscWlasciwosci + " dla Wariantu modelu, więc przypisany domyślną";
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        this.erroryOperacji += "Nie dodano Cechy do Wariantu modelu:" + e.Message;
                    }
                }
                OnPostepPracZOpisem(i + 1, preWariant.Wlasciwosci.Count, null); 
            }
            // Unlike UzupelnijDaneModelu, this method lets a save failure propagate, carrying the
            // collected error text.
            if (!asor.Zapisz())
            {
                asor.WypiszBledy();
                asor.Dispose();
                throw new Exception(Rozszerzenia.getBledy());
            }

            asor.Dispose();
            return true;
        }


        /// <summary>
        /// Dodaj Wlasciowosc modelu
        /// </summary>
        InsERT.Moria.ModelDanych.WlasciwoscModelu Dodaj_WlasciwoscModelu(string symbolModelu, ArtoWlasciwosc preWlasciwosc)
        {
            IModele modele = Sfera.PodajObiektTypu<IModele>();
            // There is no null check; the caller guarantees the model exists.
            var daneModelu = modele.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == symbolModelu.ToLower()).FirstOrDefault();
            InsERT.Moria.Asortymenty.IModel model = modele.Znajdz(daneModelu);
            InsERT.Moria.ModelDanych.Wlasciwosc wlasciwosc = null;
            try
            {
                // On failure the model is disposed, and the error is rethrown with a prefix.
                wlasciwosc = Uzupelnij_Wlasciwosc(preWlasciwosc);
            }
            catch (Exception e)
            {
                model.Dispose();
                throw new Exception("Błąd przy uzupełnianiu właściwości modelu: " + e.Message);
            }
            InsERT.Moria.ModelDanych.WlasciwoscModelu wlasciwoscModelu = null;
            try
            {
                // An existing model property with the same case-insensitive symbol is reused
                // without saving.
                wlasciwoscModelu = model.Dane.WlasciwosciModelu.Where(w => w.Wlasciwosc.Symbol.ToLower() == wlasciwosc.Symbol.ToLower()).FirstOrDefault();
                if ((wlasciwosc != null) && (wlasciwoscModelu == null))
                {
                    wlasciwoscModelu = new InsERT.Moria.ModelDanych.WlasciwoscModelu();
                    model.Dane.WlasciwosciModelu.Add(wlasciwoscModelu);
                    wlasciwoscModelu.Wymagana = false;
                    wlasciwoscModelu.Unikalna = false;
                    wlasciwoscModelu.Wlasciwosc = wlasciwosc;
                    // A new property is added as neither required nor unique. The model is saved,
                    // then disposed, and the row is re-read so the returned object is the stored
                    // data entity.
                    if (!model.Zapisz())
                    {
                        model.WypiszBledy();
                        model.Dispose();
                        throw new Exception(Rozszerzenia.getBledy());
                    }
                    else
                    {
                        model.Dispose();
                        daneModelu = modele.Dane.Wszystkie().Where(m => m.Sygnatura.PelnaSygnatura.ToLower() == symbolModelu.ToLower()).FirstOrDefault();
                        wlasciwoscModelu = daneModelu.WlasciwosciModelu.Where(w => w.Wlasciwosc.Symbol.ToLower() == wlasciwosc.Symbol.ToLower()).FirstOrDefault();
                    }
                }
                else
                    model.Dispose();
                return wlasciwoscModelu;
            }
            catch (Exception e)
            {
                // Every error here is rewrapped with this prefix; DodajWariant records the message
                // in erroryOperacji.
                throw new Exception("Nie dodano Właściwości do Modelu: " + e.Message);
            }

        }
	}
}
