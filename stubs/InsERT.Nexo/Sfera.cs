// Stand-in of the InsERT nexo API for tests and tries: the session handle. A new Uchwyt stands
// for a logged-in session on a new, empty company database held in memory. Not the real nexo.
using System;
using System.Collections.Generic;
using System.Linq;
using InsERT.Moria.API;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Dokumenty;
using InsERT.Moria.Klienci;
using InsERT.Moria.Magazyny;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne;
using InsERT.Moria.Slowniki;
using InsERT.Mox.DatabaseAccess;

namespace InsERT.Moria.Sfera
{
    public class Uchwyt
    {
        private readonly Baza baza = new Baza();
        private readonly Dictionary<Type, object> obiekty = new Dictionary<Type, object>();

        /// <summary>
        /// Opens a session on a new company database holding what a new nexo database holds for
        /// these jobs: units, VAT rates, kinds of items, the base price lists "Netto Detaliczna"
        /// and "Netto Hurtowa", warehouse "MAG", a few countries and custom fields 1-8.
        /// </summary>
        public Uchwyt()
        {
            JednostkiMiar jednostki = new JednostkiMiar { Baza = baza };
            jednostki.DaneDomyslne.Sztuka = baza.Dodaj(new JednostkaMiary { Symbol = "szt.", Nazwa = "sztuka" });
            jednostki.DaneDomyslne.Kilogram = baza.Dodaj(new JednostkaMiary { Symbol = "kg", Nazwa = "kilogram", Precyzja = 3 });
            jednostki.DaneDomyslne.Centymetr = baza.Dodaj(new JednostkaMiary { Symbol = "cm", Nazwa = "centymetr", Precyzja = 2 });

            StawkiVat stawki = new StawkiVat { Baza = baza };
            stawki.DaneDomyslne.Stawka23 = baza.Dodaj(new StawkaVat { Symbol = "23", Nazwa = "Stawka VAT 23%", Stawka = 0.23m });
            baza.Dodaj(new StawkaVat { Symbol = "8", Nazwa = "Stawka VAT 8%", Stawka = 0.08m });
            baza.Dodaj(new StawkaVat { Symbol = "5", Nazwa = "Stawka VAT 5%", Stawka = 0.05m });
            baza.Dodaj(new StawkaVat { Symbol = "0", Nazwa = "Stawka VAT 0%", Stawka = 0m });

            baza.Dodaj(new Cennik { Tytul = "Netto Detaliczna", Bazowy = true, DataUtworzenia = DateTime.Today, PoziomCen = new PoziomCen { Id = 1 } });
            baza.Dodaj(new Cennik { Tytul = "Netto Hurtowa", Bazowy = true, DataUtworzenia = DateTime.Today, PoziomCen = new PoziomCen { Id = 2 } });
            baza.Dodaj(new Magazyn { Symbol = "MAG" });
            baza.Dodaj(new Panstwo { Nazwa = "Polska", CzlonekUE = true, KodPanstwaUE = "PL" });
            baza.Dodaj(new Panstwo { Nazwa = "Niemcy", CzlonekUE = true, KodPanstwaUE = "DE" });

            DefinicjePolWlasnych pola = new DefinicjePolWlasnych();
            for (int i = 1; i <= 8; i++)
            {
                pola.PolaAsortymentu.Add(new ProstePoleWlasne { NazwaPola = "Pole własne " + i });
            }

            Zarejestruj<IAsortymenty>(new Asortymenty.Asortymenty { Baza = baza });
            Zarejestruj<IModele>(new Modele { Baza = baza });
            Zarejestruj<ICechyAsortymentu>(new CechyAsortymentu { Baza = baza });
            Zarejestruj<IGrupyAsortymentu>(new GrupyAsortymentu { Baza = baza });
            Zarejestruj<IWlasciwosci>(new Wlasciwosci { Baza = baza });
            Zarejestruj<IJednostkiMiar>(jednostki);
            Zarejestruj<IRodzajeAsortymentu>(baza.Rodzaje);
            Zarejestruj<ICenniki>(new Cenniki { Baza = baza });
            Zarejestruj<IPozycjeCennika>(new PozycjeCennika { Baza = baza });
            Zarejestruj<IStawkiVat>(stawki);
            Zarejestruj<IPolaWlasne>(pola);
            Zarejestruj<IPodmioty>(new Podmioty { Baza = baza });
            Zarejestruj<IPanstwa>(new Panstwa { Baza = baza });
            Zarejestruj<IRodzajeKontaktu>(new RodzajeKontaktu());
            Zarejestruj<ITransakcjeHandlowe>(new TransakcjeHandloweDaneDomyslne());
            Zarejestruj<IDbConnectionFactory>(new FabrykaPolaczen { Baza = baza });
        }

        private void Zarejestruj<T>(T obiekt)
        {
            obiekty[typeof(T)] = obiekt;
        }

        /// <summary>The manager of the given type; the same one on every call.</summary>
        public T PodajObiektTypu<T>()
        {
            if (!obiekty.TryGetValue(typeof(T), out object obiekt))
            {
                throw new NotSupportedException("Stand-in nexo nie udostępnia obiektu typu " + typeof(T).FullName + ".");
            }
            return (T)obiekt;
        }

        /// <summary>
        /// Sets the stock of an item in a warehouse, as stock documents would; a warehouse
        /// symbol not yet known is added as a new warehouse.
        /// </summary>
        public void UstawStan(int idAsortymentu, string symbolMagazynu, decimal iloscDostepna, decimal zarezerwowanaIlosciowo = 0, decimal zarezerwowanaDostawowo = 0)
        {
            Asortyment asortyment = baza.Tabela<Asortyment>().FirstOrDefault(a => a.Id == idAsortymentu);
            if (asortyment == null)
            {
                throw new ArgumentException("Brak asortymentu o Id " + idAsortymentu + ".");
            }
            Magazyn magazyn = baza.Tabela<Magazyn>().FirstOrDefault(m => m.Symbol == symbolMagazynu) ?? baza.Dodaj(new Magazyn { Symbol = symbolMagazynu });
            StanMagazynowy stan = asortyment.StanyMagazynowe.FirstOrDefault(s => s.Magazyn == magazyn);
            if (stan == null)
            {
                stan = new StanMagazynowy { Magazyn = magazyn };
                asortyment.StanyMagazynowe.Add(stan);
            }
            stan.IloscDostepna = iloscDostepna;
            stan.IloscZarezerwowanaIlosciowo = zarezerwowanaIlosciowo;
            stan.IloscZarezerwowanaDostawowo = zarezerwowanaDostawowo;
        }
    }
}
