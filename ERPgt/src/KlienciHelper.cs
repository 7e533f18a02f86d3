/*
 * Finds, creates and updates contractor records in InsERT Subiekt from shop customer data
 * (LinkerCustomer). It works through the KontrahenciManager and the ADODB connection taken from
 * one SGTHelperCore in the constructor. Lookups try one key (NIP, e-mail, a derived "eL:" symbol
 * or a name) and hand back an open Kontrahent or null. Write methods first cut the customer's
 * strings with PrzygotujDoZapisu, then copy them onto the record with WczytajDane and save.
 * Problems go to the optional Worker as ReportProgress(-1, ...) messages, though several methods
 * throw instead.
 */
namespace ERPgt
{
    using ADODB;
    using InsERT;
    using LinkerObjects;
    using Microsoft.CSharp.RuntimeBinder;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Keeps no state between calls beyond the connection, the manager and the optional Worker, so
    /// every method works against the same Subiekt session.
    /// </summary>
    public class KlienciHelper
    {
        public PostepPrac OnPostepPrac;
        public PostepPracZOpisem OnPostepPracZOpisem;
        private InsERT.Subiekt Sub;
        private ADODB.Connection SubConn;
        public InsERT.KontrahenciManager KhManager;
        private SGTHelperCore SGTHelper;
        /// <summary>
        /// Optional sink for log messages. Every report uses progress value -1 with a WiadomoscLoga
        /// as user state, and when Worker is null the message is dropped without failing the call.
        /// </summary>
        public System.ComponentModel.BackgroundWorker Worker { get; set; }

        public delegate void PostepPrac(int idx, int suma);
        public delegate void PostepPracZOpisem(int idx, int suma, string opisOperacji = null);

        public KlienciHelper(SGTHelperCore core)
        {
            // The connection and the manager come from the same core Subiekt object, so raw ADODB
            // queries and KontrahenciManager calls see the same database.
            SubConn = core.Sub.Baza.Polaczenie;
            Sub = core.Sub;
            KhManager = Sub.KontrahenciManager;
            SGTHelper = core;
        }

        /// <summary>
        /// Tries three keys in a fixed order: the address VAT_ID as NIP, then the e-mail, then the
        /// derived symbol. It stops at the first key that returns a record. Each attempt swallows
        /// its exceptions, so an empty key or an ambiguous e-mail just moves on to the next key,
        /// and null comes back when all three miss. Only a null customer throws.
        /// </summary>
        public InsERT.Kontrahent Znajdz(LinkerObjects.LinkerCustomer preKontrahent)
        {
            InsERT.Kontrahent kontrahent = null;
            if (preKontrahent != null)
            {
                try
                {
                    kontrahent = Znajdz(preKontrahent.Address.VAT_ID, ERozpoznajKontrahentaWg.NIP);
                }
                catch (Exception) { }

                if (kontrahent == null)
                {
                    try
                    {
                        kontrahent = Znajdz(preKontrahent.Email, ERozpoznajKontrahentaWg.EMail);
                    }
                    catch (Exception) { }
                }

                if (kontrahent == null)
                {
                    // The symbol is "eL:" plus ShopID when that is positive, else ShopRef, cut to
                    // 20 characters. ShopID 1234 gives "eL:1234". ShopID 0 with a 22-character
                    // ShopRef gives 25 characters, cut to "eL:" plus its first 17. WczytajDane
                    // writes the same value into Symbol when saving.
                    string refVal = "eL:";
                    if (preKontrahent.ShopID > 0) refVal += preKontrahent.ShopID.ToString();
                    else refVal += preKontrahent.ShopRef;
                    refVal = refVal.Length > 20 ? refVal.Substring(0, 20) : refVal;

                    try
                    {
                        kontrahent = Znajdz(refVal, ERozpoznajKontrahentaWg.Symbol);
                    }
                    catch (Exception) { }
                }
            }
            else
            {
                throw new Exception("Puste dane kontrahenta");
            }
            return kontrahent;
        }

        /// <summary>
        /// Searches by one chosen key. Any failure, including the empty-value and multiple-match
        /// errors from the string overload, is rethrown as one exception that names the key and
        /// keeps only the inner message. A key not handled here leaves the result null. The NIP key
        /// here reads preKontrahent.VatID.
        /// </summary>
        public InsERT.Kontrahent Znajdz(LinkerObjects.LinkerCustomer preKontrahent, ERozpoznajKontrahentaWg klucz)
        {
            InsERT.Kontrahent kontrahent = null;

            try
            {
                if (klucz == ERozpoznajKontrahentaWg.Symbol)
                {
                    string refVal = "eL:";
                    if (preKontrahent.ShopID > 0) refVal += preKontrahent.ShopID.ToString();
                    else refVal += preKontrahent.ShopRef;
                    refVal = refVal.Length > 20 ? refVal.Substring(0, 20) : refVal;
                    kontrahent = Znajdz(refVal, klucz);
                }
                else if (klucz == ERozpoznajKontrahentaWg.Nazwa)
                {
                    // The company name is tried first. If it is empty or finds nothing, "FirstName
                    // LastName" is tried. A multiple-match error on the company name throws out of
                    // this block, so the personal name is not tried in that case.
                    if (!Funkcje.CzyPusty(preKontrahent.CompanyName))
                        kontrahent = Znajdz(preKontrahent.CompanyName, klucz);
                    if (kontrahent == null)
                        kontrahent = Znajdz(preKontrahent.FirstName + " " + preKontrahent.LastName, klucz);
                }
                else if (klucz == ERozpoznajKontrahentaWg.NIP)
                {
                    kontrahent = Znajdz(preKontrahent.VatID, klucz);
                }
                else if (klucz == ERozpoznajKontrahentaWg.EMail)
                {
                    kontrahent = Znajdz(preKontrahent.Email, klucz);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd podczas wyszukiwania kontrahenta według klucza " + klucz.ToString() + ": " + ex.Message);
            }

            return kontrahent;
        }

        /// <summary>
        /// Symbol and NIP go through KhManager, while Nazwa and EMail run parameterised SQL and
        /// load each returned kh_Id. The method returns null when nothing matches. It throws
        /// SystemException when the value is null or empty, and for Nazwa and EMail also when more
        /// than one row matches. The record it returns is open, and the caller must close it with
        /// Zamknij.
        /// </summary>
        public InsERT.Kontrahent Znajdz(string wartosc, ERozpoznajKontrahentaWg klucz)
        {
            InsERT.Kontrahent kontrahent = null;
            ADODB.Recordset tmpRs = new ADODB.Recordset();
            int iloscZnaleziona = 0;

            switch (klucz)
            {
                case ERozpoznajKontrahentaWg.Symbol:
                    if (wartosc != null && wartosc != "")
                    {
                        if (KhManager.IstniejeWg(wartosc, InsERT.KontrahentParamWyszukEnum.gtaKontrahentWgSymbolu))
                        {
                            kontrahent = KhManager.Wczytaj(wartosc);
                            // A record that is found but not active is closed and dropped, so
                            // inactive contractors count as not found.
                            if (kontrahent.Aktywny == false)
                            {
                                kontrahent.Zamknij();
                                kontrahent = null;
                            }
                        }
                    }
                    else throw new System.SystemException("Puste pole Symbolu kontrahenta");
                    break;
                case ERozpoznajKontrahentaWg.NIP:
                    if (wartosc != null && wartosc != "")
                    {
                        if (KhManager.IstniejeWg(wartosc, InsERT.KontrahentParamWyszukEnum.gtaKontrahentWgNip))
                        {
                            kontrahent = KhManager.WczytajKontrahentaWg(wartosc, InsERT.KontrahentParamWyszukEnum.gtaKontrahentWgNip);
                            if (kontrahent.Aktywny == false)
                            {
                                kontrahent.Zamknij();
                                kontrahent = null;
                            }
                        }
                    }
                    else throw new System.SystemException("Puste pole NIP");
                    break;
                case ERozpoznajKontrahentaWg.Nazwa:
                    if (wartosc != null && wartosc != "")
                    {
                        // Matches the exact name on the contractor's address row with
                        // adr_TypAdresu=1. The ? placeholder is filled by the parameter appended
                        // below, which is sized to the value's length.
                        string sSQL = "SELECT kh_Id FROM kh__Kontrahent INNER JOIN adr__Ewid ON kh_Id = adr_IdObiektu AND adr_TypAdresu=1 AND adr_Nazwa = ?";
                        ADODB.Command cmd = new ADODB.Command();
                        cmd.ActiveConnection = SubConn;
                        cmd.CommandText = sSQL;
                        cmd.Parameters.Append(cmd.CreateParameter("adr_Nazwa", ADODB.DataTypeEnum.adVarWChar, ADODB.ParameterDirectionEnum.adParamInput, wartosc.Length, wartosc));
                        tmpRs.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                        tmpRs.Open(cmd, Type.Missing, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                        iloscZnaleziona = 0;
                        // Each row loads a record and closes the previous one, so only the last
                        // match stays open and iloscZnaleziona holds the row count. With 0 rows
                        // the result stays null and 1 row returns that record. With 3 rows the
                        // third record is closed and the method throws with (3) in the message.
                        while (tmpRs.EOF == false)
                        {
                            if (kontrahent != null) kontrahent.Zamknij();
                            kontrahent = KhManager.Wczytaj(tmpRs.Fields["kh_Id"].Value);
                            iloscZnaleziona++;
                            tmpRs.MoveNext();
                        }
                        tmpRs.Close();

                        if (iloscZnaleziona > 1)
                        {
                            kontrahent.Zamknij();
                            throw new System.SystemException("Istnieje kilka kontrahentów (" + iloscZnaleziona.ToString() + ") o takiej nazwie");
                        }

                    }
                    else throw new System.SystemException("Puste pole Nazwa kontrahenta");
                    break;
                case ERozpoznajKontrahentaWg.EMail:
                    if (wartosc != null && wartosc != "")
                    {
                        // Only rows with kh_Zablokowany=0 are considered. Counting, closing and
                        // the multiple-match error follow the same pattern as the name search.
                        string sSQL = "SELECT kh_Id FROM kh__Kontrahent WHERE kh_EMail = ? AND kh_Zablokowany=0";
                        ADODB.Command cmd = new ADODB.Command();
                        cmd.ActiveConnection = SubConn;
                        cmd.CommandText = sSQL;
                        cmd.Parameters.Append(cmd.CreateParameter("kh_EMail", ADODB.DataTypeEnum.adVarWChar, ADODB.ParameterDirectionEnum.adParamInput, wartosc.Length, wartosc));
                        tmpRs.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                        tmpRs.Open(cmd, Type.Missing, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                        iloscZnaleziona = 0;
                        while (tmpRs.EOF == false)
                        {
                            if (kontrahent != null) kontrahent.Zamknij();
                            kontrahent = KhManager.Wczytaj(tmpRs.Fields["kh_Id"].Value);
                            iloscZnaleziona++;
                            tmpRs.MoveNext();
                        }
                        tmpRs.Close();

                        if (iloscZnaleziona > 1)
                        {
                            kontrahent.Zamknij();
                            throw new System.SystemException("Istnieje kilka kontrahentów (" + iloscZnaleziona.ToString() + ") z takim adresem email");
                        }

                    }
                    else throw new System.SystemException("Puste pole E-mail");
                    break;
            }

            return kontrahent;
        }

        /// <summary>
        /// Overwrites an existing contractor with the customer's data and returns true once it is
        /// saved. A missing ID throws. Failures while loading, copying or saving are logged to
        /// Worker as errors and return false after an attempt to close the record.
        /// PrzygotujDoZapisu runs before the try, so a failure there reaches the caller. It also
        /// truncates fields on the caller's object.
        /// </summary>
        public bool Aktualizuj(LinkerObjects.LinkerCustomer preKontrahent, int idKh)
        {
            InsERT.Kontrahent kontrahent;
            bool r;
            if (KhManager.Istnieje(idKh))
            {
                kontrahent = null;

                PrzygotujDoZapisu(preKontrahent);

                try
                {
                    kontrahent = KhManager.Wczytaj(idKh);
                    WczytajDane(kontrahent, preKontrahent);
                    kontrahent.Zapisz();
                    kontrahent.Zamknij();
                    r = true;
                }
                catch(Exception ex)
                {
                    try
                    {
                        // kontrahent is still null if Wczytaj itself failed. The empty catch
                        // absorbs that case as well as a failed close, so the original error is
                        // the one logged.
                        kontrahent.Zamknij();
                    }
                    catch { }

                    if(Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Błąd podczas aktualizacji kontrahenta " + preKontrahent.Address.Name + ": " + ex.Message, ERodzajInfo.Blad));
                    r = false;
                }
            }
            else throw new Exception("Błąd aktualizacji kontrahenta - Nie ma kontrahenta o takim ID");

            return r;
        }

        /// <summary>
        /// Creates a new contractor and returns its Identyfikator, which is read after Zapisz and
        /// before Zamknij. Any failure is logged to Worker and leaves the result at -1, so callers
        /// must check for -1 rather than catch.
        /// </summary>
        public int Dodaj(LinkerObjects.LinkerCustomer preKontrahent)
        {
            int r = -1;
            InsERT.Kontrahent kontrahent = null;

            try
            {
                PrzygotujDoZapisu(preKontrahent);

                kontrahent = KhManager.DodajKontrahenta();
                // An exactly empty VAT_ID makes a private person named from LastName and
                // FirstName. Any other value creates a company, which needs a non-empty
                // Address.Name; that name is used both as Nazwa and as NazwaPelna.
                if (preKontrahent.Address.VAT_ID == "")
                {
                    kontrahent.Osoba = true;
                    kontrahent.OsobaNazwisko = preKontrahent.LastName;
                    kontrahent.OsobaImie = preKontrahent.FirstName;

                }
                else
                {
                    kontrahent.Osoba = false;

                    if (Funkcje.CzyPusty(preKontrahent.Address.Name)) throw new Exception("Tworzony kontrahent nie może mieć pustej nazwy. Dodaj kontrahenta ręcznie do Subiekta lub uzupełnij nazwę na sklepie.");

                    kontrahent.Nazwa = preKontrahent.Address.Name;
                    kontrahent.NIP = preKontrahent.Address.VAT_ID;
                    kontrahent.NazwaPelna = preKontrahent.Address.Name;
                }

                // Type, symbol, addresses, phones and e-mail are copied after the person or
                // company fields and before the single save.
                WczytajDane(kontrahent, preKontrahent);

                kontrahent.Zapisz();
                
                r = kontrahent.Identyfikator;

                kontrahent.Zamknij();
            }
            catch (Exception ex)
            {
                try
                {
                    kontrahent.Zamknij();
                }
                catch { }

                if (Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Błąd podczas dodawania kontrahenta " + preKontrahent.Address.Name + ": " + ex.Message, ERodzajInfo.Blad));

            }

            return r;
        }

        /// <summary>
        /// Sets or replaces the delivery address of an existing contractor and turns AdresDostawy
        /// on. The name falls back from Address.Name to CompanyName to "FirstName LastName", each
        /// cut to 50 characters. The street joins Name1Line, StreetName and StreetNumber with
        /// spaces. Save errors are rethrown wrapped after the record is closed, and a missing ID
        /// throws.
        /// </summary>
        public bool DodajAdresDoKlienta(int idKh, LinkerObjects.LinkerCustomer preKontrahent)
        {
            InsERT.Kontrahent kontrahent = null;
            bool r;

            if (KhManager.Istnieje(idKh))
            {
                kontrahent = KhManager.Wczytaj(idKh);

                if (preKontrahent.Address.Name != "") kontrahent.AdrDostNazwa = preKontrahent.Address.Name.Length > 50 ? preKontrahent.Address.Name.Substring(0, 50) : preKontrahent.Address.Name;
                else if (preKontrahent.CompanyName != "") kontrahent.AdrDostNazwa = preKontrahent.CompanyName.Length > 50 ? preKontrahent.CompanyName.Substring(0, 50) : preKontrahent.CompanyName;
                else
                {
                    string fullName = preKontrahent.FirstName + " " + preKontrahent.LastName;
                    if (fullName.Length > 50) kontrahent.AdrDostNazwa = fullName.Substring(0, 50);
                    else kontrahent.AdrDostNazwa = fullName;
                }

                kontrahent.AdrDostUlica = preKontrahent.Address.Name1Line + " " + preKontrahent.Address.StreetName + " " + preKontrahent.Address.StreetNumber;
                kontrahent.AdrDostKodPocztowy = preKontrahent.Address.PostCode;
                kontrahent.AdrDostMiejscowosc = preKontrahent.Address.City;

                // The country is upper-cased and the four Polish spellings are skipped. Any other
                // value is compared with each Panstwo's name and EU code, also upper-cased, so
                // "de" becomes "DE" and matches a Panstwo whose KodUE is "DE". No match leaves the
                // country unchanged and logs a warning.
                string kraj = preKontrahent.Address.Country.ToUpper();

                if (kraj != "POLSKA" && kraj != "POLAND" && kraj != "PL" && kraj != "PL-PL")
                {
                    Panstwo panstwo = SGTHelper.Panstwa().Where(p => p.Nazwa.ToUpper() == kraj || p.KodUE.ToUpper() == kraj).FirstOrDefault();
                    if (panstwo != null) kontrahent.AdrDostPanstwo = panstwo.ID;
                    else if (Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Nie znaleziono Państwa o nazwie lub kodzie: " + preKontrahent.Address.Country, ERodzajInfo.Ostrzezenie));
                }

                kontrahent.AdresDostawy = true;

                try
                {
                    kontrahent.Zapisz();
                    kontrahent.Zamknij();
                    r = true;
                }
                catch (Exception ex)
                {
                    try
                    {
                        kontrahent.Zamknij();
                    }
                    catch { }

                    throw new Exception("Błąd dodawania adresu dostawy: " + ex.Message);
                }
            }
            else throw new Exception("Nie ma kontrahenta o takim ID");

            return r;
        }

        /// <summary>
        /// Returns a day count. It is 10 when the contractor's KredytKupieckiTerminId is DBNull.
        /// Otherwise it is the fp_Termin of that payment form, so a form with fp_Termin 14 gives
        /// 14. A missing contractor throws.
        /// </summary>
        public int DniKredytuKupieckiego(int idKh)
        {
            InsERT.Kontrahent kontrahent = null;
            if (KhManager.Istnieje(idKh))
            {
                int dni = 10;
                kontrahent = KhManager.Wczytaj(idKh);

                if (!Convert.IsDBNull(kontrahent.KredytKupieckiTerminId))
                {
                    dni = TerminFormyPlatnosci(kontrahent.KredytKupieckiTerminId);
                }

                kontrahent.Zamknij();
                kontrahent = null;

                return dni;
            }
            else throw new SystemException("Brak kontrahenta o ID=" + idKh);
        }

        /// <summary>
        /// Reads fp_Termin for one sl_FormaPlatnosci row. It returns 0 when no row matches, and the
        /// last row's value if several do.
        /// </summary>
        private int TerminFormyPlatnosci(int idFormyPlatnosci)
        {
            int termin = 0;

            ADODB.Recordset tmpRs = new ADODB.Recordset();
            string sSQL = "SELECT fp_Termin FROM sl_FormaPlatnosci WHERE fp_Id = " + idFormyPlatnosci;
            tmpRs.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
            tmpRs.Open(sSQL, SubConn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);

            while (!tmpRs.EOF)
            {
                termin = (int)tmpRs.Fields["fp_Termin"].Value;
                tmpRs.MoveNext();
            }

            tmpRs.Close();

            return termin;
        }

        /// <summary>
        /// Copies customer data onto an open record without saving it; the callers save. Typ is
        /// always set to gtaKontrahentTypDostOdb and Symbol to the same "eL:" value the lookups
        /// use. There are two separate try blocks. A failure in the main address, phones or e-mail
        /// only logs a warning and leaves the later fields of that block unset, while the delivery
        /// address is still attempted.
        /// </summary>
        private void WczytajDane(InsERT.Kontrahent kh, LinkerObjects.LinkerCustomer preKontrahent)
        {
            kh.Typ = InsERT.KontrahentTypEnum.gtaKontrahentTypDostOdb;

            string refVal = "eL:";
            if (preKontrahent.ShopID > 0) refVal += preKontrahent.ShopID.ToString();
            else refVal += preKontrahent.ShopRef;
            refVal = refVal.Length > 20 ? refVal.Substring(0, 20) : refVal;
            kh.Symbol = refVal;
            

            try
            {
                // The street is Name1Line, StreetNumber and LocalNumber joined by spaces, so empty
                // parts leave extra spaces: "Main", "5" and "" give "Main 5 ".
                kh.Ulica = preKontrahent.Address.Name1Line + " " + preKontrahent.Address.StreetNumber + " " + preKontrahent.Address.LocalNumber;
                kh.Miejscowosc = preKontrahent.Address.City;
                kh.KodPocztowy = preKontrahent.Address.PostCode.Length > 10 ? preKontrahent.Address.PostCode.Substring(0, 10) : preKontrahent.Address.PostCode;

                if (!Funkcje.CzyPusty(preKontrahent.Address.Country))
                {
                    // Jeśli odczytana nazwa państwa jest inna niż Polska, to ustawiam odpowiednie pole (Polska jest wartością domyślną i podaniem jej nie ma potrzeby)
                    string kraj = preKontrahent.Address.Country.ToLower();
                    if (kraj != "polska" && kraj != "pl" && kraj != "poland" && kraj != "pl-pl")
                    {
                        Panstwo panstwo = SGTHelper.Panstwa().Where(p => p.Nazwa.ToLower() == kraj || p.KodUE.ToLower() == kraj).FirstOrDefault();
                        if(panstwo != null)
                        {
                            kh.Panstwo = panstwo.ID;
                        }
                        else if (Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Nie znaleziono Państwa o nazwie lub kodzie: " + preKontrahent.Address.Country, ERodzajInfo.Ostrzezenie));
                    }
                    
                }

                // A phone is added only when no phone already on the record has exactly the same
                // string. The collection is indexed from 1 to Liczba.
                if (!Funkcje.CzyPusty(preKontrahent.Address.PhoneMobile))
                {
                    bool numberExists = false;
                    for (int i = 1; i <= kh.Telefony.Liczba; i++)
                    {
                        if (kh.Telefony[i].Numer == preKontrahent.Address.PhoneMobile)
                        {
                            numberExists = true;
                        }
                    }

                    if (!numberExists) kh.Telefony.Dodaj(preKontrahent.Address.PhoneMobile);
                }

                if (!Funkcje.CzyPusty(preKontrahent.Address.Phone))
                {
                    bool numberExists = false;
                    for (int i = 1; i <= kh.Telefony.Liczba; i++)
                    {
                        if (kh.Telefony[i].Numer == preKontrahent.Address.Phone)
                        {
                            numberExists = true;
                        }
                    }

                    if (!numberExists) kh.Telefony.Dodaj(preKontrahent.Address.Phone);
                }

                // An empty e-mail keeps the record's current value rather than clearing it.
                if (!Funkcje.CzyPusty(preKontrahent.Email))
                {
                    kh.Email = preKontrahent.Email;
                }
            }
            catch (Exception ex)
            {
                if(Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Ostrzeżenia podczas dodawania danych kontrahenta: " + ex.Message, ERodzajInfo.Ostrzezenie));
            }

            

            try
            {
                // A delivery address is written only when AddressDelivery is set. An empty
                // delivery Name falls back to the main Address.Name.
                if (preKontrahent.AddressDelivery != null)
                {
                    kh.AdresDostawy = true;
                    kh.AdrDostNazwa = preKontrahent.AddressDelivery.Name != "" ? preKontrahent.AddressDelivery.Name : preKontrahent.Address.Name;
                    kh.AdrDostUlica = preKontrahent.AddressDelivery.Name1Line + " " + preKontrahent.AddressDelivery.StreetNumber + " " + preKontrahent.AddressDelivery.LocalNumber;
                    kh.AdrDostKodPocztowy = preKontrahent.AddressDelivery.PostCode.Length > 10 ? preKontrahent.AddressDelivery.PostCode.Substring(0, 10) : preKontrahent.AddressDelivery.PostCode;
                    kh.AdrDostMiejscowosc = preKontrahent.AddressDelivery.City;

                    // Only "POLSKA" is skipped here, ignoring case. Other countries, and other Polish
                    // spellings, are looked up by name or EU code.
                    string krajDostawy = preKontrahent.AddressDelivery.Country.ToUpper();
                    if (krajDostawy != "" && krajDostawy != "POLSKA")
                    {
                        Panstwo panstwo = SGTHelper.Panstwa().Where(p => p.Nazwa.ToUpper() == krajDostawy || p.KodUE.ToUpper() == krajDostawy).FirstOrDefault();
                        if (panstwo != null) kh.AdrDostPanstwo = panstwo.ID;
                        else if (Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Nie znaleziono Państwa o nazwie lub kodzie: " + preKontrahent.AddressDelivery.Country, ERodzajInfo.Ostrzezenie));
                    }
                }
            }
            catch (Exception ex)
            {
                if (Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Ostrzeżenia podczas dodawania adresu dostawy kontrahenta: " + ex.Message, ERodzajInfo.Ostrzezenie));
            }
        }

        /// <summary>
        /// Cuts customer strings in place to length limits before they are copied onto a record, so
        /// a 25-character FirstName becomes its first 20. The caller's object is changed. Each
        /// listed string must be non-null because its Length is read. AddressDelivery fields are
        /// cut only when AddressDelivery is set.
        /// </summary>
        private void PrzygotujDoZapisu(LinkerObjects.LinkerCustomer preKlient)
        {
            if (preKlient.ShopRef.Length > 20) preKlient.ShopRef = preKlient.ShopRef.Substring(0, 20);
            if (preKlient.CompanyName.Length > 50) preKlient.CompanyName = preKlient.CompanyName.Substring(0, 50);
            if (preKlient.Email.Length > 255) preKlient.Email = preKlient.Email.Substring(0, 255);
            if (preKlient.FirstName.Length > 20) preKlient.FirstName = preKlient.FirstName.Substring(0, 20);
            if (preKlient.LastName.Length > 51) preKlient.LastName = preKlient.LastName.Substring(0, 51);
            if (preKlient.Address.Name.Length > 50) preKlient.Address.Name = preKlient.Address.Name.Substring(0, 50);
            if (preKlient.Address.PhoneMobile.Length > 35) preKlient.Address.PhoneMobile = preKlient.Address.PhoneMobile.Substring(0, 35);
            if (preKlient.Address.Name1Line.Length > 60) preKlient.Address.Name1Line = preKlient.Address.Name1Line.Substring(0, 60);
            if (preKlient.Address.PostCode.Length > 8) preKlient.Address.PostCode = preKlient.Address.PostCode.Substring(0, 8);
            if (preKlient.Address.City.Length > 40) preKlient.Address.City = preKlient.Address.City.Substring(0, 40);

            if (preKlient.AddressDelivery != null)
            {
                if (preKlient.AddressDelivery.Name1Line.Length > 60) preKlient.AddressDelivery.Name1Line = preKlient.AddressDelivery.Name1Line.Substring(0, 60);
                if (preKlient.AddressDelivery.PostCode.Length > 8) preKlient.AddressDelivery.PostCode = preKlient.AddressDelivery.PostCode.Substring(0, 8);
                if (preKlient.AddressDelivery.City.Length > 40) preKlient.AddressDelivery.City = preKlient.AddressDelivery.City.Substring(0, 40);
            }

            if (preKlient.VatID.Length > 20) preKlient.VatID = preKlient.VatID.Substring(0, 20);

        }

        /// <summary>
        /// Reads khp_SymbolAuto from kh_Parametr, and the last row read wins. No rows, or any
        /// error, give false, and errors are logged to Worker.
        /// </summary>
        public bool CzyWlaczonyAutoSymbol()
        {
            bool wlaczony = false;

            try
            {
                ADODB.Recordset tmpRs = new ADODB.Recordset();
                string sSQL = "SELECT khp_SymbolAuto FROM kh_Parametr";
                tmpRs.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                tmpRs.Open(sSQL, SubConn, ADODB.CursorTypeEnum.adOpenForwardOnly, ADODB.LockTypeEnum.adLockReadOnly, -1);
                while (!tmpRs.EOF)
                {
                    wlaczony = (bool)tmpRs.Fields["khp_SymbolAuto"].Value;
                    tmpRs.MoveNext();
                }
                tmpRs.Close();
            }
            catch (Exception ex)
            {
                if(Worker != null) Worker.ReportProgress(-1, new WiadomoscLoga("Błąd podczas pobierania parametru automatycznego nadawania symboli dla kontrahentom: " + ex.Message, ERodzajInfo.Blad));
            }
            return wlaczony;


        }

    }
}
