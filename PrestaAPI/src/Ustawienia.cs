/*
 * Process-wide static settings read by other code; IdJezyka chooses which language's product name
 * the stock helper compares when it matches a product by ID.
 */
using PrestaAPI.Entities;
using System;

namespace PrestaAPI
{
    public static class Ustawienia
    {
        public static int IlePobieracZdjec = 99999;

        public static bool PobierajKombinacje = true;
        public static long IdJezyka = 1;

        public static Boolean UsunZdjeciaPrestashop = false;

        /// <summary>
        /// Opcja włączy tylko aktualizację cen w fazie 1
        /// </summary>
        public static Boolean AktualizujTylkoCeny = false;

        public static Boolean PrzenosZnacznik = true;
    }
}
