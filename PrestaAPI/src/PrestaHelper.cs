using LinkerObjects;

namespace PrestaAPI
{
    /// <summary>
    /// Wspólny dostęp do helperów sklepu; każdy helper rejestruje się tu w swoim konstruktorze.
    /// </summary>
    public static class PrestaHelper
    {
        /// <summary>
        /// Ostatnio utworzony StanyHelper
        /// </summary>
        public static StanyHelper Stany;
        /// <summary>
        /// Ostatnio utworzony ProduktyHelper
        /// </summary>
        public static ProduktyHelper Produkty;

        /// <summary>
        /// Procent postępu idx z suma (obcięty do liczby całkowitej)
        /// </summary>
        public static int ObliczProcent(int idx, int suma)
        {
            return LinkFunctions.CalcPercent(idx, suma);
        }
    }

    /// <summary>
    /// Pole, po którym rozpoznawany jest produkt w sklepie
    /// </summary>
    public enum ERozpoznawajWg
    {
        KodProduktu = 0,
        Nazwa = 1,
        KodEAN = 2
    }
}
