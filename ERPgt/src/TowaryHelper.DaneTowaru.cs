/*
 * Copies a shop product record onto a Subiekt goods card before it is saved, as part of
 * TowaryHelper. It checks the symbol and name, adds features the card lacks (creating them in
 * Subiekt when needed), then sets dimensions, VAT, descriptions, bar code, prices, supplier and
 * manufacturer. Most steps have their own try/catch and send failures to Worker as log messages,
 * so one bad field does not stop the others. The only exceptions thrown on purpose out of the
 * method are for a missing symbol or name.
 */
using System;
using ADODB;
using InsERT;
using LinkerObjects;
using System.Linq;

namespace ERPgt
{
	public partial class TowaryHelper
	{
		/// <summary>
		/// Fills tw from preTowar without saving it. aktualizacja marks an update of an existing
		/// card, which together with a variant ModelId and a setting leaves the name and
		/// description alone.
		/// </summary>
		private void WczytajDaneTowaru(InsERT.Towar tw, LinkerObjects.LinkerProductBase preTowar, bool aktualizacja = false)
		{
			PrzygotujDoZapisu(preTowar);

			// An empty Reference is allowed only when automatic symbols are on. A non-empty
			// Reference always overwrites the symbol.
			if (Funkcje.CzyPusty(preTowar.Reference) && !CzyWlaczonyAutoSymbol())
				throw new Exception("Tworzony towar nie może mieć pustego symbolu. Nadaj indeks temu produktowi na sklepie.");
			if (!Funkcje.CzyPusty(preTowar.Reference))
				tw.Symbol = preTowar.Reference;

			// Name and description are written unless all three hold: this is an update, ModelId
			// is not DBNull, and Towary_NieZmieniajNazwWariantowSubiekcie is set.
			if (!(aktualizacja && DBNull.Value.Equals(tw.ModelId) == false && SGTHelper.Ustawienia.Towary_NieZmieniajNazwWariantowSubiekcie)) //możliwe, że warianty nie mogą się różnić nazwą - Subiekt pozwala zmieniać nazwy wariantów, jeśli podmiot jest rozliczony ryczałtowo. Pojawia się komunikat: Zablokowano możliwość tworzenia i modyfikowania wymiarów towaru.
			{
				if (Funkcje.CzyPusty(preTowar.Name))
					throw new Exception("Tworzony towar nie może mieć pustej nazwy. Nadaj nazwę temu produktowi na sklepie.");
				tw.Nazwa = preTowar.Name;
				tw.Opis = preTowar.DescriptionShort;
			}
			tw.DoSklepuInternetowego = true;

			try
			{
				//pobranie cech produktu - potrzebne dl porównania z cechami przekazanymi przez produkt
				var cechyProduktuZSubiekta = PobierzCechyTowaru(tw);

				// Each feature/value pair becomes one Subiekt feature named Feature + separator +
				// Value. For example, "Kolor" and "Czerwony" with separator " - " give "Kolor -
				// Czerwony".
				for (int i = 0; i < preTowar.FeaturesForDescription.Count; i++)
				{
					try
					{
						// Pairs with an empty feature or value are skipped, but they still count
						// toward progress.
						if (preTowar.FeaturesForDescription[i].Feature != "" && preTowar.FeaturesForDescription[i].Value != "")
						{
							// The pair is compared with the card's features ignoring case, so
							// "kolor/czerwony" matches an existing "Kolor/Czerwony" and nothing is
							// added.
							string nazwaAtr = preTowar.FeaturesForDescription[i].Feature;
							string wartoscAtr = preTowar.FeaturesForDescription[i].Value;
							//sprawdzenie czy produkt ma przypisaną tę cechę
							if (!cechyProduktuZSubiekta.Any(c => c.Feature.ToLower() == nazwaAtr.ToLower() && c.Value.ToLower() == wartoscAtr.ToLower()))
							{
								//------sprawdzanie, czy istnieje taka Cecha w Subiekcie i jej ewntualne tworzenie
								string nazwaCechy = nazwaAtr + (SGTHelper.Ustawienia.Towary_SeparatorCech) + wartoscAtr;
								// An id below 1 means the feature does not exist yet. It is
								// created with DodajCeche and then looked up again to get its new
								// id.
								int idCechy = PobierzIdCechy(nazwaCechy);
								if (idCechy < 1)
								{
									//próba dodania cechy do Subiekta
									if (DodajCeche(nazwaCechy))
									{
										idCechy = PobierzIdCechy(nazwaCechy); //id nowej cechy
										if (idCechy > 0)
										{
											tw.Cechy.Dodaj(idCechy);
											// The new pair is recorded locally so a repeat of it
											// later in the list is treated as already present.
											cechyProduktuZSubiekta.Add(new ProductFeatureForDescription(nazwaAtr, wartoscAtr, -1, -1));
										}
										else
										{
											//brak znalezienia cechy mimo jej dodania do subiekta, zaloguj informację
											Worker?.ReportProgress(1, new WiadomoscLoga("Nie udało się wczytać Cechy \"" + nazwaCechy + "\" z Subiekta mimo, że podczas jej dodawania do bazy nie wystąpił żaden błąd", ERodzajInfo.Blad));
										}
									}
									else
									{
										//zaloguj informację, że nie dodano cechy
										Worker?.ReportProgress(1, new WiadomoscLoga("Nie udało się dodać do Subiekta Cechy \"" + nazwaCechy + "\"", ERodzajInfo.Blad));
									}
								}
								else
								{
									tw.Cechy.Dodaj(idCechy);
								}

							} //jeżeli jest już taka cecha, to nic nie rób
						}
					}
					catch (Exception ex)
					{
						// An error in one feature is logged and the loop moves on to the next.
						Worker?.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania Cechy do towaru " + tw.Nazwa + "(" + tw.Symbol + "): " + ex.Message, ERodzajInfo.Blad));
					}
					// Reports (done, total) after every entry. For 5 features this reports 1/5 up
					// to 5/5.
					OnPostepPracZOpisem.Invoke(i + 1, preTowar.FeaturesForDescription.Count, null);
				}
			}
			catch (Exception exCechy)
			{
				// Catches failures outside the per-feature try, such as reading the card's
				// features. These are logged as a warning with progress -1.
				Worker?.ReportProgress(-1, new WiadomoscLoga("Ostrzeżenie: Nie udało się dodać cech do towaru " + tw.Nazwa + "(" + tw.Symbol + "): " + exCechy.Message, ERodzajInfo.Ostrzezenie));
			}

			// Each dimension is divided by 100 and set only when positive. Volume is the product
			// of the three scaled sides and is set only if all three are positive.
			try
			{
				//Ustawienie fizycznych wymiarów towaru
				if (preTowar.Height > 0)
					tw.Wysokosc = preTowar.Height / 100;
				if (preTowar.Width > 0)
					tw.Szerokosc = preTowar.Width / 100;
				if (preTowar.Depth > 0)
					tw.Glebokosc = preTowar.Depth / 100;
				if (preTowar.Height > 0 && preTowar.Width > 0 && preTowar.Depth > 0)
					tw.Objetosc = (preTowar.Height / 100) * (preTowar.Width / 100) * (preTowar.Depth / 100);
				// Weight is copied without scaling.
				if (preTowar.Weight > 0)
					tw.Masa = preTowar.Weight;
			}
			catch (Exception exWy)
			{
				Worker?.ReportProgress(1, new WiadomoscLoga("Błąd podczas dodawania wymiarów do towaru " + tw.Nazwa + "(" + tw.Symbol + "): " + exWy.Message, ERodzajInfo.Blad));
			}

			//Pierwszorzędne informacje o towarze
			try
			{
				//Ustawienie stawki VAT dla towaru
				try
				{
					// A rate below 1 is taken as a fraction and multiplied by 100 to compare with
					// percentage rates. A rate of 0 stays 0.
					if (preTowar.TaxRate < 1)
					{
						preTowar.TaxRate = preTowar.TaxRate * 100;
					}

					var stawki = SGTHelper.StawkiVAT();
					// Takes the first rate whose numeric Stawka equals the rate, or whose Symbol
					// equals the rate's text, ignoring case.
					var stawkaLokalna = stawki.Where(s => s.Stawka == preTowar.TaxRate || s.Symbol == preTowar.TaxRate.ToString() || s.Symbol.ToLower() == preTowar.TaxRate.ToString().ToLower()).FirstOrDefault();
					if (stawkaLokalna != null)
					{
						tw.SprzedazVatId = stawkaLokalna.ID;
					}
					else
					{
						throw new Exception("Nie znaleziono w Subiekcie stawki VAT: " + preTowar.TaxRate);
					}
				}
				catch (Exception exVAT)
				{
					// The rethrown error reaches the outer catch, so a missing VAT rate skips
					// everything after this point, including prices, supplier and manufacturer.
					throw new Exception("Błąd podczas ustawiania stawki VAT: " + exVAT.Message);
				}

				// The VAT id set above is later replaced by PobierzIdVAT called with the rate
				// truncated to an integer.
				tw.WWW = preTowar.ShopWWW;

				//Opisy i atrybuty towaru
				tw.Charakterystyka = preTowar.DescriptionHTML;
				tw.Uwagi = preTowar.Notes;

				//Symbol towaru u dostawcy
				if (!Funkcje.CzyPusty(preTowar.SupplierReference))
				{
					tw.SymbolUDostawcy = preTowar.SupplierReference;
				}

				//Informacje dodatkowe o towarze
				tw.SprzedazVatId = PobierzIdVAT((int)preTowar.TaxRate);

				tw.Miary.Podstawowa = preTowar.Unity;//Jednostka

				//Kod kreskowy
				try
				{
					// Only the first bar code is used. An empty first entry means no bar code is
					// set.
					if (preTowar.BarCodes.Count > 0 && preTowar.BarCodes.First() != "")
					{
						tw.KodyKreskowe.Podstawowy = preTowar.BarCodes.First();
					}
				}
				catch (Exception exBarCode)
				{
					Worker?.ReportProgress(-1, new WiadomoscLoga("Ostrzeżenie: Nie udało się dodać kodu EAN do towaru " + tw.Nazwa + "(" + tw.Symbol + "): " + exBarCode.Message, ERodzajInfo.Ostrzezenie));
				}

				//Zakładka Ceny
				//Cena zakupu
				tw.CenaKartotekowa = preTowar.PriceBuy;

				//Cena detaliczna
				if (preTowar.PriceSell > 0)
				{
					try
					{
						// Only the net price at the configured price level is set, and only when
						// PriceSell is positive. The purchase price above is copied even when
						// zero.
						InsERT.TwCena towarCena = tw.Ceny[SGTHelper.Ustawienia.PoziomCenSprzedazy.Numer];
						towarCena.Netto = preTowar.PriceSell;
					}
					catch (Exception exCenaSprzedazy)
					{
						Worker?.ReportProgress(-1, new WiadomoscLoga("Ostrzeżenie: Nie udało się dodać ceny sprzedaży do towaru " + tw.Nazwa + "(" + tw.Symbol + "): " + exCenaSprzedazy.Message, ERodzajInfo.Ostrzezenie));
					}
				}

				//Zakładka dostawca
				if (!Funkcje.CzyPusty(preTowar.SupplierName))
				{
					InsERT.Kontrahent dost = null;
					try
					{
						// Looks the contractor up by symbol first, then by name. If neither finds
						// one, a new contractor is created with the symbol cut to 20 characters
						// and the name to 50. A 60-character name therefore gives a 20-character
						// symbol and a 50-character name.
						dost = SGTHelper.Klienci.Znajdz(preTowar.SupplierName, ERozpoznajKontrahentaWg.Symbol);
						if (dost == null)
						{
							dost = SGTHelper.Klienci.Znajdz(preTowar.SupplierName, ERozpoznajKontrahentaWg.Nazwa);
						}

						if (dost == null)
						{ //jeśli nie znaleziono podmiotu, dodaj go do bazy
							try
							{
								dost = SGTHelper.Klienci.KhManager.DodajKontrahenta();
								dost.Symbol = preTowar.SupplierName.Length > 20 ? preTowar.SupplierName.Substring(0, 20) : preTowar.SupplierName;
								dost.Nazwa = preTowar.SupplierName.Length > 50 ? preTowar.SupplierName.Substring(0, 50) : preTowar.SupplierName;
								dost.Zapisz();
								tw.DostawcaId = dost.Identyfikator;
							}
							catch (Exception exDodaj)
							{
								// A failed creation is rethrown to the catch below, logged as an
								// error, and the rest of the product is still processed.
								throw new Exception("Nie znaleziono podmiotu o symbolu lub nazwie \"" + preTowar.SupplierName + "\", a próba jego dodania do Subiekta zakończyła się błędem: " + exDodaj.Message);
							}
						}
						else
						{
							tw.DostawcaId = dost.Identyfikator;
						}
					}
					catch (Exception exDostawca)
					{
						Worker?.ReportProgress(-1, new WiadomoscLoga("Błąd podczas ustawiania dostawcy \"" + preTowar.SupplierName + "\" dla towaru " + preTowar.Name + " (" + preTowar.Reference + "): " + exDostawca.Message, ERodzajInfo.Blad));
					}
					finally
					{
						// Closes the contractor object. If dost is still null, the
						// NullReferenceException is swallowed by the empty catch.
						try { dost.Zamknij(); }
						catch { }
						finally { dost = null; }
					}
				}

				//Zakładka producent
				if (!Funkcje.CzyPusty(preTowar.ManufacturerName))
				{
					InsERT.Kontrahent prod = null;
					try
					{
						// Same lookup-or-create sequence as for the supplier, writing ProducentId.
						prod = SGTHelper.Klienci.Znajdz(preTowar.ManufacturerName, ERozpoznajKontrahentaWg.Symbol);
						if (prod == null)
						{
							prod = SGTHelper.Klienci.Znajdz(preTowar.ManufacturerName, ERozpoznajKontrahentaWg.Nazwa);
						}

						if (prod == null)
						{ //jeśli nie znaleziono podmiotu, dodaj go do bazy
							try
							{
								prod = SGTHelper.Klienci.KhManager.DodajKontrahenta();
								prod.Symbol = preTowar.ManufacturerName.Length > 20 ? preTowar.ManufacturerName.Substring(0, 20) : preTowar.ManufacturerName;
								prod.Nazwa = preTowar.ManufacturerName.Length > 50 ? preTowar.ManufacturerName.Substring(0, 50) : preTowar.ManufacturerName;
								prod.Zapisz();
								tw.ProducentId = prod.Identyfikator;
							}
							catch (Exception exDodaj)
							{
								throw new Exception("Nie znaleziono podmiotu o symbolu lub nazwie \"" + preTowar.ManufacturerName + "\", a próba jego dodania do Subiekta zakończyła się błędem: " + exDodaj.Message);
							}
						}
						else
						{
							tw.ProducentId = prod.Identyfikator;
						}
					}
					catch (Exception exProducent)
					{
						Worker?.ReportProgress(-1, new WiadomoscLoga("Błąd podczas ustawiania producenta \"" + preTowar.ManufacturerName + "\" dla towaru " + preTowar.Name + " (" + preTowar.Reference + "): " + exProducent.Message, ERodzajInfo.Blad));
					}
					finally
					{
						try { prod.Zamknij(); }
						catch { }
						finally { prod = null; }
					}
				}
			}
			catch (Exception e)
			{
				// Any error thrown out of the main block, such as the VAT failure, ends at this
				// point with a warning, and the card keeps whatever was set before the failure.
				Worker?.ReportProgress(-1, new WiadomoscLoga("Ostrzeżenie: Nie udało się dodać wszystkich informacji o towarze " + preTowar.Name + "(" + preTowar.Reference + "): " + e.Message, ERodzajInfo.Ostrzezenie));
			}
		}
	}
}
