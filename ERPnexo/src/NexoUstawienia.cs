/*
 * Holds the public static defaults read by the product import helpers: price list names per price
 * level, attribute separators, the image limit, deletion flags and order settings. Any change
 * applies to every later caller.
 */
using InsERT;

using ERPnexo.eLinkerSupport;

namespace ERPnexo
{
    /// <summary>
    /// <para>(SFERA) Ogólne ustawienia</para>
    /// </summary>
    public static class NexoUstawienia
    {

        #region ogolne
        /// <summary>
        /// IDs -1 and 999 are checked in DodajZmienCeneZakupu: 999 makes a level the source of
        /// CenaEwidencyjna, and -1 on the purchase level sets it to 0.
        /// </summary>
        public static PoziomCenowy PoziomCenSprzedazy = new PoziomCenowy(-1, "Netto Detaliczna");
        public static PoziomCenowy PoziomCenHurt1 = new PoziomCenowy(-1, "Netto Detaliczna");
        public static PoziomCenowy PoziomCenHurt2 = new PoziomCenowy(-1, "Netto Detaliczna");
        public static PoziomCenowy PoziomCenZakupu = new PoziomCenowy(-1, "Netto Hurtowa");

        #endregion
        #region towary

        #region atrybuty
        public static string Towary_SeparatorAtrybutow = ":";
        public static string Towary_SeparatorCech = ";";
        #endregion
        #region zdjecia


        /// <summary>
        /// Caps the item's total media count in DodajZdjecia, and further list images are skipped
        /// once it is reached.
        /// </summary>
        public static int Towary_ZDJECIA_MAX = 999;
        #endregion
        #region usuwanie z bazy lokalnej
        public static bool Towary_UsunCechy = false;
        public static bool Towary_UsunKodyKreskowe = false;
        public static bool Towary_UsunZdjecia = false;
        #endregion
        public static bool Towary_SynchronizujZnacznikDoSklepu = true;
        public static bool Towary_ZnacznikNowejLinii = true;

        #endregion
        #region zamowienia
        public static bool Stany_UwzgledniajRezerwacje = false;
        public static string Zamowienia_Magazyn = "MAG";
        public static string Zamowienia_Kategoria = "";
        public static bool Zamowienia_LiczOdNetto = false;
        #endregion
    }
}
