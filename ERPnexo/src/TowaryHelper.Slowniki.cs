/*
 * Reads product dictionaries from the Sfera session (attributes, groups, custom-field names and
 * values, price lists) and turns them into small id/name objects. It also attaches an attribute to
 * a product by name. Every method goes through the shared Sfera property, but only the first two
 * check it for null and throw. Save failures are printed with WypiszBledy, read back through
 * Rozszerzenia.getBledy and appended to the shared warningiOperacji or erroryOperacji strings, one
 * line per failure.
 */
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne;
using InsERT.Moria.Sfera;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.Parametry;
using InsERT.Moria.Serwis;
using System.Linq;
using InsERT.Moria.API;
using System;
using InsERT.Moria.BibliotekaDokumentow.PolaSterujace;
using System.Collections.Generic;
using ERPnexo.eLinkerSupport;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.BibliotekaDokumentow;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Magazyny;
using InsERT.Mox.Core;

namespace ERPnexo
{
	public partial class TowaryHelper
	{
		#region PobieranieNazw

		/// <summary>
		/// Returns one id/name pair per attribute, or an empty list when no attributes are defined.
		/// </summary>
		public List<CechaSubiekta> PobierzNazwyCech()
		{
			List<CechaSubiekta> listaCech = new List<CechaSubiekta>();
			if (Sfera != null)
			{
				var cechy = Sfera.PodajObiektTypu<ICechyAsortymentu>().Dane.Wszystkie();

				foreach (CechaAsortymentu c in cechy)
				{
					listaCech.Add(new CechaSubiekta(c.Id, c.Nazwa));
				}
			}
			else
			{
				throw new Exception("Nie można pobrać Cech, ponieważ Sfera nie jest uruchomiona");
			}
			return listaCech;
		}

		/// <summary>
		/// Same pattern as PobierzNazwyCech, applied to product groups.
		/// </summary>
		public List<GrupaSubiekta> PobierzNazwyGrup()
		{
			List<GrupaSubiekta> listaGrup = new List<GrupaSubiekta>();
			if (Sfera != null)
			{
				var grupy = Sfera.PodajObiektTypu<IGrupyAsortymentu>().Dane.Wszystkie();

				foreach (GrupaAsortymentu grupa in grupy)
				{
					listaGrup.Add(new GrupaSubiekta(grupa.Id, grupa.Nazwa));
				}
			}
			else
			{
				throw new Exception("Nie można pobrać Cech, ponieważ Sfera nie jest uruchomiona");
			}
			return listaGrup;
		}

		public List<String> PobierzNazwyPW()
		{
			// Lists only the simple custom fields defined for Asortyment, keeping just their field
			// names.
			return Sfera.PodajObiektTypu<IPolaWlasne>().PobierzProstePolaWlasne<Asortyment>().Select(pw => pw.NazwaPola).ToList();
		}
		#endregion

		#region Pola Wlasne
		/// <summary>
		/// nrPW picks PoleWlasne1 to PoleWlasne8. Any other number leaves the list empty rather
		/// than failing.
		/// </summary>
		public List<PwSubiekta> PobierzWszystkieWartosciDlaPW(int nrPW)
		{
			IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
			List<PwSubiekta> listaPWSubiektow = new List<PwSubiekta>();
			switch (nrPW)
			{
				// Products with a null value in the field are skipped. In each result, ID holds
				// the field number, not a product id.
				case 1: listaPWSubiektow = asortymenty.Dane.Wszystkie()
							.Where(tw => tw.PolaWlasne.PoleWlasne1 != null)
							.Select(tw => new PwSubiekta { ID = 1, Nazwa = tw.PolaWlasne.PoleWlasne1 }).Distinct().ToList(); break;
				case 2: listaPWSubiektow = asortymenty.Dane.Wszystkie()
							.Where(tw => tw.PolaWlasne.PoleWlasne2 != null)
							.Select(tw => new PwSubiekta { ID = 2, Nazwa = tw.PolaWlasne.PoleWlasne2 }).Distinct().ToList(); break;
				case 3: listaPWSubiektow = asortymenty.Dane.Wszystkie()
							.Where(tw => tw.PolaWlasne.PoleWlasne3 != null)
							.Select(tw => new PwSubiekta { ID = 3, Nazwa = tw.PolaWlasne.PoleWlasne3 }).Distinct().ToList(); break;
				case 4: listaPWSubiektow = asortymenty.Dane.Wszystkie()
							.Where(tw => tw.PolaWlasne.PoleWlasne4 != null)
							.Select(tw => new PwSubiekta { ID = 4, Nazwa = tw.PolaWlasne.PoleWlasne4 }).Distinct().ToList(); break;
				case 5: listaPWSubiektow = asortymenty.Dane.Wszystkie()
							.Where(tw => tw.PolaWlasne.PoleWlasne5 != null)
							.Select(tw => new PwSubiekta { ID = 5, Nazwa = tw.PolaWlasne.PoleWlasne5 }).Distinct().ToList(); break;
				case 6: listaPWSubiektow = asortymenty.Dane.Wszystkie()
							.Where(tw => tw.PolaWlasne.PoleWlasne6 != null)
							.Select(tw => new PwSubiekta { ID = 6, Nazwa = tw.PolaWlasne.PoleWlasne6 }).Distinct().ToList(); break;
				case 7: listaPWSubiektow = asortymenty.Dane.Wszystkie()
							.Where(tw => tw.PolaWlasne.PoleWlasne7 != null)
							.Select(tw => new PwSubiekta { ID = 7, Nazwa = tw.PolaWlasne.PoleWlasne7 }).Distinct().ToList(); break;
				case 8: listaPWSubiektow = asortymenty.Dane.Wszystkie()
							.Where(tw => tw.PolaWlasne.PoleWlasne8 != null)
							.Select(tw => new PwSubiekta { ID = 8, Nazwa = tw.PolaWlasne.PoleWlasne8 }).Distinct().ToList(); break;
			}
			return listaPWSubiektow;
		}

		/// <summary>
		/// Returns the ids of products whose chosen custom field equals wartoscPw. An nrPW outside
		/// 1 to 8 gives an empty list.
		/// </summary>
		public List<int> PobierzZPW(Int32 nrPW, String wartoscPw, List<Int32> listaPrzeslana = null)
		{
			IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
			List<Int32> idsTw = new List<int>();
			switch (nrPW)
			{
				case 1: idsTw = asortymenty.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne1 == wartoscPw).Select(tw => tw.Id).ToList(); break;
				case 2: idsTw = asortymenty.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne2 == wartoscPw).Select(tw => tw.Id).ToList(); break;
				case 3: idsTw = asortymenty.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne3 == wartoscPw).Select(tw => tw.Id).ToList(); break;
				case 4: idsTw = asortymenty.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne4 == wartoscPw).Select(tw => tw.Id).ToList(); break;
				case 5: idsTw = asortymenty.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne5 == wartoscPw).Select(tw => tw.Id).ToList(); break;
				case 6: idsTw = asortymenty.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne6 == wartoscPw).Select(tw => tw.Id).ToList(); break;
				case 7: idsTw = asortymenty.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne7 == wartoscPw).Select(tw => tw.Id).ToList(); break;
				case 8: idsTw = asortymenty.Dane.Wszystkie().Where(tw => tw.PolaWlasne.PoleWlasne8 == wartoscPw).Select(tw => tw.Id).ToList(); break;
			}
			// Narrows the result to ids that were passed in, keeping the order and repeats of
			// listaPrzeslana. For example, listaPrzeslana [5,3,5] with matches [3,5,9] gives
			// [5,3,5].
			if (listaPrzeslana != null)
			{
				idsTw = listaPrzeslana.Where(lp => idsTw.Contains(lp)).ToList();
			}
			return idsTw;
		}
		#endregion

		#region Cenniki
		public List<PoziomCenowy> PobierzNazwyCen()
		{
			List<PoziomCenowy> poziomyCenowe = Sfera.PodajObiektTypu<ICenniki>().Dane.Wszystkie().Select(c => new PoziomCenowy
			{
				ID = c.Id,
				Nazwa = c.Tytul
			}).ToList();
			// Two fixed entries are appended after the real price lists, with IDs 999 and -1. Any
			// price list whose own Id equals one of these would appear twice.
			poziomyCenowe.Add(new PoziomCenowy { ID = 999, Nazwa = "Ewidencyjna" });
			poziomyCenowe.Add(new PoziomCenowy { ID = -1, Nazwa = "---" });
			return poziomyCenowe;
		}
		#endregion

		#region Edycja
		/// <summary>
		/// Returns the id of the attribute now linked to the product. Returns -1 when the product
		/// is missing, when the product save fails, or when a new attribute could not be saved.
		/// </summary>
		public Int32 DodajCecheDoTowaru(Int32 idTw, String wartoscCechy)
		{
			IAsortymenty asortymenty = Sfera.PodajObiektTypu<IAsortymenty>();
			// Finds the product record by id first, then opens it as an editable object with
			// Znajdz.
			var tw = asortymenty.Dane.Wszystkie().Where(a => a.Id == idTw).FirstOrDefault();
			if (tw != null)
			{
				using (IAsortyment asortyment = asortymenty.Znajdz(tw))
				{
					var cechy = Sfera.PodajObiektTypu<ICechyAsortymentu>();

					// Looks the attribute up by its name.
					using (ICechaAsortymentu cecha = cechy.Znajdz(wartoscCechy))
					{
						Int32 idCechy = -1;
						if (cecha != null)
						{
							asortyment.Dane.Cechy.Add(cecha.Dane);
							idCechy = cecha.Dane.Id;
						}
						else
						{
							using (ICechaAsortymentu nowaCecha = cechy.Utworz())
							{
								nowaCecha.Dane.Nazwa = wartoscCechy;
								// A failed attribute save is only recorded as a warning. Control
								// still reaches the product save below with idCechy at -1, so the
								// product is saved without the new link.
								if (!nowaCecha.Zapisz())
								{
									nowaCecha.WypiszBledy();
									warningiOperacji += Rozszerzenia.getBledy() + "\n";
									nowaCecha.Dispose();
								}
								else
								{
									asortyment.Dane.Cechy.Add(nowaCecha.Dane);
									idCechy = nowaCecha.Dane.Id;
									nowaCecha.Dispose();
								}
							}
						}
						// Saving the product is what stores the attribute link. If it fails, the
						// error is recorded and -1 is returned, even though a new attribute may
						// already have been saved.
						if (!asortyment.Zapisz())
						{
							asortyment.WypiszBledy();
							erroryOperacji += Rozszerzenia.getBledy() + "\n";
							return -1;
						}
						return idCechy;
					}

				}
			}
			return -1;
		}
		#endregion
	}
}
