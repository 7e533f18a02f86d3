using System;
using InsERT.Mox.ObiektyBiznesowe;

namespace ERPnexo
{
    /// <summary>
    /// (ERPnexo) Bufor błędów obiektów nexo i drobne funkcje pomocnicze
    /// </summary>
    public static class Rozszerzenia
    {
        /// <summary>
        /// Errors collected by the last WypiszBledy; null when they were dropped.
        /// </summary>
        public static string bledy;

        /// <summary>
        /// Puts the errors of the object's last refused save into the buffer, replacing what it held.
        /// </summary>
        public static void WypiszBledy(this IObiektBiznesowy obiekt)
        {
            bledy = string.Join("\n", obiekt.Bledy);
        }

        public static string getBledy()
        {
            return bledy;
        }

        /// <summary>
        /// Number of decimal digits of i: 1 for 0-9, 2 for 10-99 and so on.
        /// </summary>
        public static int IleCyfr(int i)
        {
            return Math.Abs((long)i).ToString().Length;
        }
    }

    public static class Excpetions
    {
        /// <summary>
        /// No item of the given id in nexo.
        /// </summary>
        public static Exception BrakTowaru
        {
            get { return new Exception("Nie znaleziono towaru o podanym ID w nexo"); }
        }
    }

    public static class NexoHelper
    {
        /// <summary>
        /// Customers of the open nexo session; set when a TowaryHelper is created.
        /// </summary>
        public static KlienciHelper Klienci { get; internal set; }
    }

    public enum ERozpozaj_TowaryWg
    {
        Symbol,
        Nazwa,
        KodKreskowy
    }

    public enum ERozpoznaj_KlientowWg
    {
        Symbol,
        NIP,
        Nazwa,
        Email
    }
}
