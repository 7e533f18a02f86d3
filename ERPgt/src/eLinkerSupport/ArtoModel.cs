/*
 * Holds a goods model as plain data. An ArtoModel groups variants; each ArtoWariantModelu points
 * to one item by IdAsortymentu and lists its name-and-value properties as ArtoWlasciwosc. Strings
 * start empty and the lists are created up front, so new instances need no null checks, and
 * IdModeluGT stays -1 until it is set.
 */
using System.Collections.Generic;

namespace ERPgt.eLinkerSupport
{
    /// <summary>
    /// Model towarów Subiekta z jego wariantami.
    /// </summary>
    public class ArtoModel
    {
        public string Symbol = "";
        public string Nazwa = "";
        public string Opis = "";
        public int IdModeluGT = -1;
        public List<ArtoWariantModelu> Warianty = new List<ArtoWariantModelu>();
    }

    public class ArtoWariantModelu
    {
        public int IdAsortymentu { get; private set; }
        public string Symbol = "";
        public List<ArtoWlasciwosc> Wlasciwosci = new List<ArtoWlasciwosc>();

        public ArtoWariantModelu(int idAsortymentu)
        {
            IdAsortymentu = idAsortymentu;
        }
    }

    public class ArtoWlasciwosc
    {
        public string NazwaWlasciwosci { get; private set; }
        public string WartoscWlasciwosci { get; private set; }

        public ArtoWlasciwosc(string nazwa, string wartosc)
        {
            NazwaWlasciwosci = nazwa;
            WartoscWlasciwosci = wartosc;
        }
    }
}
