/*
 * Maps shop customer records (LinkerCustomer) onto Sfera business entities (Podmiot). It can find
 * an existing active entity by tax number, e-mail, symbol or short name, create a new company from
 * the customer's address and contacts, or update an existing one. Every manager for entities,
 * countries, contact kinds and trade transactions is requested from the Uchwyt handle given to the
 * constructor. CzyIstnieje returns an entity ID or -1, and that ID is the form Aktualizuj takes as
 * idKh. Dodaj and DodajPodmiot throw an exception when a save fails, while Aktualizuj returns
 * false instead.
 */
using System;
using System.Linq;
using InsERT.Moria.API;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.Dokumenty;
using InsERT.Moria.Sfera;
using InsERT.Moria.Dokumenty.Logistyka;

namespace ERPnexo
{
    public class KlienciHelper
    {
        /// <summary>
        /// Handle that all methods here use to request Sfera managers, so it must stay open for the
        /// helper's lifetime.
        /// </summary>
        Uchwyt Sfera;
        public delegate void PostepPrac(int idx, int suma);
        public PostepPrac OnPostepPrac = null;

        /// <summary>
        /// Cached in the constructor and used only by DodajPodmiot. Dodaj and Aktualizuj request
        /// their own local IPodmioty with the same name.
        /// </summary>
        IPodmioty podmiotyManager;

        public string erroryOperacji { get; private set; }

        public string warningiOperacji { get; private set; }

        public KlienciHelper(Uchwyt sfera)
        {
            this.Sfera = sfera;
            this.podmiotyManager = this.Sfera.PodajObiektTypu<IPodmioty>();
        }

        /// <summary>
        /// Sets both texts to empty strings. Note that Dodaj later sets warningiOperacji to null
        /// rather than to an empty string.
        /// </summary>
        public void ResetujWarningiErrory()
        {
            this.warningiOperacji = "";
            this.erroryOperacji = "";
        }

        /// <summary>
        /// Creates a company with only its name filled in. The symbol is cut to 64 characters and
        /// the short name to 255. For example, a 70-character name gives a 64-character symbol and
        /// a full 70-character short name. The returned data object is read from the business
        /// object before it is disposed.
        /// </summary>
        public Podmiot DodajPodmiot(string nazwa)
        {
            IPodmiot podmiot = podmiotyManager.UtworzFirme();

            podmiot.Dane.Sygnatura.PelnaSygnatura = nazwa.Length > 64 ? nazwa.Substring(0, 64) : nazwa;
            podmiot.Dane.NazwaSkrocona = nazwa.Length > 255 ? nazwa.Substring(0, 255) : nazwa;

            // On a failed save, errors are written out through WypiszBledy and the object is
            // disposed. An exception carrying the text from Rozszerzenia.getBledy is then thrown,
            // so nothing is returned.
            if (podmiot.Zapisz() == false)
            {
                podmiot.WypiszBledy();
                podmiot.Dispose();
                throw new Exception(Rozszerzenia.getBledy());

            }

            Podmiot kontrahent = podmiot.Dane;

            podmiot.Dispose();

            return kontrahent;
        }
        //zwraca ID podmiotu rozpoznanego po NIP, e-mailu lub symbolu, albo -1
        public int CzyIstnieje(LinkerObjects.LinkerCustomer preKh)
        {
            // Builds the symbol with the same "eL:" scheme as Dodaj, so symbol lookups can find
            // entities that Dodaj created. ShopID 42 gives "eL:42". A ShopID of 0 with ShopRef
            // "abc" gives "eL:abc". Otherwise the e-mail is appended.
            string symbol = "eL:";
            string nip = "";
            string email = "";

            if (preKh.ShopID > 0) symbol += preKh.ShopID.ToString();
            else if (preKh.ShopRef != "") symbol += preKh.ShopRef;
            else symbol += preKh.Email;
            // Strips hyphens and spaces, so "123-456 78 90" becomes "1234567890".
            if (preKh.VatID != null) nip = preKh.VatID?.Replace("-", "").Replace(" ", "");
            if (preKh.Email != null) email = preKh.Email;

            // Only one criterion is used, in order of priority: the tax number when it is
            // non-empty, else the e-mail, else the symbol. A customer with a tax number is never
            // matched by e-mail.
            if (nip != "") return CzyIstnieje(nip, ERozpoznaj_KlientowWg.NIP);
            else if (email != "") return CzyIstnieje(email, ERozpoznaj_KlientowWg.Email);
            else return CzyIstnieje(symbol, ERozpoznaj_KlientowWg.Symbol);
        }
        //zwraca ID aktywnego podmiotu rozpoznanego wg wskazanego kryterium, albo -1
        public int CzyIstnieje(string wartosc, ERozpoznaj_KlientowWg rozpoznajPo)
        {
            /*
            Symbol,
            NIP,
            Nazwa,
            E-mail
            */
            IPodmioty podmioty = Sfera.PodajObiektTypu<IPodmioty>();
            
            // Each case loads every entity through Wszystkie() and filters it in memory. Matching
            // is case-insensitive via ToLower, is limited to entities with Aktywny set, and takes
            // the first hit.
            Podmiot podmiot = null;
            switch (rozpoznajPo)
            {
                case ERozpoznaj_KlientowWg.Symbol: podmiot = podmioty.Dane.Wszystkie().Where(p => p.Sygnatura.PelnaSygnatura.ToLower() == wartosc.ToLower() && p.Aktywny == true).FirstOrDefault(); break;
                case ERozpoznaj_KlientowWg.NIP:
                    {
                        // Only the input is cleaned of hyphens and spaces; it is then compared
                        // with the stored NIPSformatowany.
                        string nip = wartosc.Replace("-", "").Replace(" ", "");
                        podmiot = podmioty.Dane.Wszystkie().Where(p => p.NIPSformatowany.ToLower() == nip.ToLower() && p.Aktywny == true).FirstOrDefault();
                        break;
                    }
                case ERozpoznaj_KlientowWg.Nazwa: podmiot = podmioty.Dane.Wszystkie().Where(p => p.NazwaSkrocona.ToLower() == wartosc.ToLower() && p.Aktywny == true).FirstOrDefault(); break;
                case ERozpoznaj_KlientowWg.Email:
                    {
                        // Matches any contact whose kind is named "e-mail", not only the primary
                        // one.
                        podmiot = podmioty.Dane.Wszystkie().Where(p => p.Kontakty.Any(c => c.Rodzaj.Nazwa == "e-mail" && c.Wartosc.ToLower() == wartosc.ToLower()) && p.Aktywny == true).FirstOrDefault();
                        break;
                    }
            }
            // An enum value without a case leaves podmiot null, which yields -1.
            if (podmiot != null) return podmiot.Id;

            return -1;
        }

        //dodaje nowego klienta na podstawie preKontrahent i zwraca ID klienta
        public int Dodaj(LinkerObjects.LinkerCustomer preKontrahent)
        {
            IPanstwa panstwaManager = Sfera.PodajObiektTypu<IPanstwa>();
            // Clears warnings to null; nothing in this method sets them afterwards.
            warningiOperacji = null;
            IPodmioty podmiotyManager = Sfera.PodajObiektTypu<IPodmioty>();

            IPodmiot podmiot = null;

            podmiot = podmiotyManager.UtworzFirme();

            // Builds the street from Name1Line, StreetNumber and LocalNumber joined by spaces,
            // then appends Name2Line when it is non-empty. For example, "Main", "5", "" and ""
            // give "Main 5 " with a trailing space. The postcode is cut to 10 characters.
            AdresPodmiotu adres = podmiot.DodajAdres(null);
            adres.Nazwa = preKontrahent.Address.Name;
            adres.Szczegoly.Ulica = preKontrahent.Address.Name1Line + " " + preKontrahent.Address.StreetNumber + " " + preKontrahent.Address.LocalNumber;
            if (preKontrahent.Address.Name2Line != "") adres.Szczegoly.Ulica += " " + preKontrahent.Address.Name2Line;
            adres.Szczegoly.Miejscowosc = preKontrahent.Address.City;
            adres.Szczegoly.KodPocztowy = (preKontrahent.Address.PostCode.Length > 10 ? preKontrahent.Address.PostCode.Substring(0, 10) : preKontrahent.Address.PostCode);

            // Looks up the country by its name, case-insensitively.
            Panstwo panstwo = panstwaManager.Dane.Wszystkie().Where(p => p.Nazwa.ToLower() == preKontrahent.Address.Country.ToLower()).FirstOrDefault();

            if (panstwo != null)
            {
                adres.Panstwo = panstwo;
                // Applies only to EU member countries other than "polska", and only when a VatID
                // is given. It stores the EU tax number as the country's EU code plus VatID, so
                // code "DE" and VatID "123" give "DE123". It also marks the entity as an EU
                // taxpayer and sets the default intra-community supply and acquisition
                // transactions.
                if (panstwo.Nazwa.ToLower() != "polska" && panstwo.CzlonekUE == true && !string.IsNullOrEmpty(preKontrahent.VatID))
                {
                    ITransakcjeHandlowe TransakcjeManager = Sfera.PodajObiektTypu<ITransakcjeHandlowe>();
                    podmiot.Dane.NIPUE = panstwo.KodPanstwaUE + preKontrahent.VatID;
                    podmiot.Dane.PodatnikUE = true;
                    podmiot.Dane.DomyslnaTransakcjaHandlowaSprzedaz = TransakcjeManager.DaneDomyslne.WewnatrzwspolnotowaDostawaTowarow;
                    podmiot.Dane.DomyslnaTransakcjaHandlowaZakup = TransakcjeManager.DaneDomyslne.WewnatrzwspolnotoweNabycieTowarow;
                }
            }
            else
            {
                // An unknown country name creates a new country record. The record is assigned to
                // the address only if its save succeeds, and it is disposed either way, so the
                // address may end up without a country.
                IPanstwo nowePanstwo = panstwaManager.Utworz();
                nowePanstwo.Dane.Nazwa = preKontrahent.Address.Country;

                if (nowePanstwo.Zapisz() == true) adres.Panstwo = nowePanstwo.Dane;
                nowePanstwo.Dispose();
            }

            string symbol = "";
            // Uses the same symbol scheme as CzyIstnieje(LinkerCustomer).
            if (preKontrahent.ShopID > 0) symbol = "eL:" + preKontrahent.ShopID.ToString();
            else if (preKontrahent.ShopRef != "") symbol = "eL:" + preKontrahent.ShopRef;
            else symbol = "eL:" + preKontrahent.Email;

            podmiot.Dane.Sygnatura.PelnaSygnatura = symbol;
            // Keeps the symbol unique among active entities by appending a counter. If "eL:42" and
            // "eL:42_2" are taken, the loop ends at "eL:42_3". Each try runs a full symbol lookup.
            int sl = 2;
            while (CzyIstnieje(podmiot.Dane.Sygnatura.PelnaSygnatura, ERozpoznaj_KlientowWg.Symbol) > 0)
            {
                podmiot.Dane.Sygnatura.PelnaSygnatura = symbol + "_" + sl.ToString();
                sl++;
            }

            // The tax number is stored as given, without the stripping used in lookups.
            podmiot.Dane.NIP = preKontrahent.VatID;
            podmiot.Dane.NazwaSkrocona = (preKontrahent.Address.Name);
            podmiot.Dane.Firma.Nazwa = preKontrahent.Address.Name;

            // Default contact kinds supply the Email and Telefon kinds for the contacts below.
            IRodzajeKontaktuDaneDomyslne rodzajeKontaktuManager = Sfera.PodajObiektTypu<IRodzajeKontaktu>().DaneDomyslne;

            try
            {
                // Each contact is added in its own try block with an empty catch, so a failure
                // there, such as a null e-mail, skips only that contact and the save still
                // happens.
                if (preKontrahent.Email != "")
                {
                    Kontakt kontakt = new Kontakt();
                    podmiot.Dane.Kontakty.Add(kontakt);
                    kontakt.Rodzaj = rodzajeKontaktuManager.Email;
                    kontakt.Wartosc = preKontrahent.Email;
                    // The new e-mail becomes primary only when no e-mail contact is already marked
                    // primary.
                    if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "e-mail" && k.Podstawowy == true).FirstOrDefault() == null) kontakt.Podstawowy = true; //tylko 1 kontakt mail moze byc podst.
                    else kontakt.Podstawowy = false;
                }
            }
            catch (Exception) { }

            try
            {
                // The mobile phone is added before the landline. When both are present, whichever
                // one is added first while no telephone contact is primary becomes the primary
                // one.
                if (preKontrahent.Address.PhoneMobile != "")
                {
                    Kontakt kontakt = new Kontakt();
                    podmiot.Dane.Kontakty.Add(kontakt);
                    kontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                    kontakt.Wartosc = preKontrahent.Address.PhoneMobile;
                    if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "telefon" && k.Podstawowy == true).FirstOrDefault() == null) kontakt.Podstawowy = true;
                    else kontakt.Podstawowy = false;
                }
            }
            catch (Exception) { }

            try
            {
                if (preKontrahent.Address.Phone != "")
                {
                    Kontakt kontakt = new Kontakt();
                    podmiot.Dane.Kontakty.Add(kontakt);
                    kontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                    kontakt.Wartosc = preKontrahent.Address.Phone;
                    if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "telefon" && k.Podstawowy == true).FirstOrDefault() == null) kontakt.Podstawowy = true;
                    else kontakt.Podstawowy = false;
                }
            }
            catch (Exception) { }

            // Price negotiation is always enabled for entities created here.
            podmiot.Dane.MozliwoscNegocjacjiCeny = true;

            // A failed save behaves as in DodajPodmiot: errors are written out, the object is
            // disposed, and an exception is thrown.
            if (podmiot.Zapisz() == false)
            {
                podmiot.WypiszBledy();
                podmiot.Dispose();
                throw new Exception(Rozszerzenia.getBledy());
            }

            // The ID is read before Dispose and returned.
            int idKh = podmiot.Dane.Id;

            podmiot.Dispose();

            return idKh;
        }

        //na podstawie preKontrahent aktualizuje kontrahent
        public bool Aktualizuj(int idKh, LinkerObjects.LinkerCustomer preKontrahent)
        {
            IPanstwa panstwaManager = Sfera.PodajObiektTypu<IPanstwa>();
            IPodmioty podmiotyManager = Sfera.PodajObiektTypu<IPodmioty>();

            // Finds the entity by ID without checking Aktywny, so an inactive entity can also be
            // updated.
            Podmiot kontrahent = podmiotyManager.Dane.Wszystkie().Where(p => p.Id == idKh).FirstOrDefault();

            try
            {
                if (kontrahent != null)
                {
                    // Opens the stored entity as an editable business object; changes persist only
                    // through Zapisz below.
                    IPodmiot podmiot = podmiotyManager.Znajdz(kontrahent);

                    // Overwrites the short name and tax number. The symbol and the company's full
                    // name are left unchanged.
                    podmiot.Dane.NazwaSkrocona = preKontrahent.Address.Name;
                    podmiot.Dane.NIP = preKontrahent.VatID;

                    // Reuses the primary address, or adds one when the entity has none.
                    AdresPodmiotu podstawowy = podmiot.Dane.AdresPodstawowy;
                    if (podstawowy == null) podstawowy = podmiot.DodajAdres(null);

                    podstawowy.Nazwa = preKontrahent.Address.Name;
                    podstawowy.Szczegoly.Ulica = preKontrahent.Address.Name1Line + " " + preKontrahent.Address.StreetNumber + " " + preKontrahent.Address.LocalNumber;
                    if (preKontrahent.Address.Name2Line != "") podstawowy.Szczegoly.Ulica += " " + preKontrahent.Address.Name2Line;
                    podstawowy.Szczegoly.Miejscowosc = preKontrahent.Address.City;
                    // Unlike Dodaj, the postcode is not cut to 10 characters here.
                    podstawowy.Szczegoly.KodPocztowy = (preKontrahent.Address.PostCode);

                    // Handles the country the same way as Dodaj, including the EU taxpayer
                    // settings and creating an unknown country.
                    Panstwo panstwo = panstwaManager.Dane.Wszystkie().Where(p => p.Nazwa.ToLower() == preKontrahent.Address.Country.ToLower()).FirstOrDefault();

                    if (panstwo != null)
                    {
                        podstawowy.Panstwo = panstwo;
                        if (panstwo.Nazwa.ToLower() != "polska" && panstwo.CzlonekUE == true && !string.IsNullOrEmpty(preKontrahent.VatID))
                        {
                            ITransakcjeHandlowe TransakcjeManager = Sfera.PodajObiektTypu<ITransakcjeHandlowe>();
                            podmiot.Dane.NIPUE = panstwo.KodPanstwaUE + preKontrahent.VatID;
                            podmiot.Dane.PodatnikUE = true;
                            
                            podmiot.Dane.DomyslnaTransakcjaHandlowaSprzedaz = TransakcjeManager.DaneDomyslne.WewnatrzwspolnotowaDostawaTowarow;
                            podmiot.Dane.DomyslnaTransakcjaHandlowaZakup = TransakcjeManager.DaneDomyslne.WewnatrzwspolnotoweNabycieTowarow;
                        }
                    }
                    else
                    {
                        IPanstwo nowePanstwo = panstwaManager.Utworz();
                        nowePanstwo.Dane.Nazwa = preKontrahent.Address.Country;

                        if (nowePanstwo.Zapisz() == true) podstawowy.Panstwo = nowePanstwo.Dane;
                        nowePanstwo.Dispose();
                    }

                    IRodzajeKontaktuDaneDomyslne rodzajeKontaktuManager = Sfera.PodajObiektTypu<IRodzajeKontaktu>().DaneDomyslne;

                    // Each contact is added only when no contact of the same kind already has that
                    // value, compared case-insensitively. Existing contacts are never changed or
                    // removed.
                    try
                    {
                        //aktualizuj e-mail jeśli brak

                        if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == rodzajeKontaktuManager.Email.Nazwa && k.Wartosc.ToLower() == preKontrahent.Email.ToLower()).FirstOrDefault() == null && preKontrahent.Email != "")
                        {
                            Kontakt kontakt = new Kontakt();
                            podmiot.Dane.Kontakty.Add(kontakt);
                            kontakt.Rodzaj = rodzajeKontaktuManager.Email;
                            kontakt.Wartosc = preKontrahent.Email;
                            if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "e-mail" && k.Podstawowy == true).FirstOrDefault() == null) kontakt.Podstawowy = true; //tylko 1 kontakt mail moze byc podst.
                            else kontakt.Podstawowy = false;
                        }
                    }
                    catch (Exception) { }
                    try
                    {
                        //aktualizuj telefon jeśli brak
                        if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == rodzajeKontaktuManager.Telefon.Nazwa && k.Wartosc.ToLower() == preKontrahent.Address.PhoneMobile.ToLower()).FirstOrDefault() == null && preKontrahent.Address.PhoneMobile != "")
                        {
                            Kontakt kontakt = new Kontakt();
                            podmiot.Dane.Kontakty.Add(kontakt);
                            kontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                            kontakt.Wartosc = preKontrahent.Address.PhoneMobile;
                            if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "telefon" && k.Podstawowy == true).FirstOrDefault() == null) kontakt.Podstawowy = true;
                            else kontakt.Podstawowy = false;
                        }
                    }
                    catch (Exception) { }
                    try
                    {
                        //aktualizuj telefon jeśli brak
                        if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == rodzajeKontaktuManager.Telefon.Nazwa && k.Wartosc.ToLower() == preKontrahent.Address.Phone.ToLower()).FirstOrDefault() == null && preKontrahent.Address.Phone != "")
                        {
                            Kontakt kontakt = new Kontakt();
                            podmiot.Dane.Kontakty.Add(kontakt);
                            kontakt.Rodzaj = rodzajeKontaktuManager.Telefon;
                            kontakt.Wartosc = preKontrahent.Address.Phone;
                            if (podmiot.Dane.Kontakty.Where(k => k.Rodzaj.Nazwa == "telefon" && k.Podstawowy == true).FirstOrDefault() == null) kontakt.Podstawowy = true;
                            else kontakt.Podstawowy = false;
                        }
                    }
                    catch (Exception) { }

                    // Returns the save result directly. Unlike Dodaj, errors are neither written
                    // out nor thrown.
                    bool zapisano = podmiot.Zapisz();
                    podmiot.Dispose();
                    return zapisano;
                }

                else return false;
            }
            catch (Exception)
            {
                // Any exception in the lookup, the edits or the save gives false, with no detail
                // kept.
                return false;
            }
        }
    }
}
