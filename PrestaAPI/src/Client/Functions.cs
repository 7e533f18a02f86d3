using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace PrestaAPI.Lib
{
    /// <summary>
    /// Text helpers for the shop: URL keys and the parts of a "product_combination" reference.
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// link_rewrite from a name: letters without accents (Polish ones included), lower case,
        /// any other run of characters as one "-".
        /// </summary>
        public static string GetLinkRewrite(string name)
        {
            string text = (name ?? "").ToLowerInvariant().Replace('ł', 'l').Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                sb.Append((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') ? c : '-');
            }
            return Regex.Replace(sb.ToString(), "-+", "-").Trim('-');
        }

        /// <summary>
        /// Product part of a reference: the text before the last "_", or the whole text.
        /// </summary>
        public static string Pobierz_IdProduktu(string reference)
        {
            int i = reference.LastIndexOf('_');
            return i < 0 ? reference : reference.Substring(0, i);
        }

        /// <summary>
        /// Combination part of a reference: the text after the last "_", or "" without one.
        /// </summary>
        public static string Pobierz_IdKombinacji(string reference)
        {
            int i = reference.LastIndexOf('_');
            return i < 0 ? "" : reference.Substring(i + 1);
        }
    }
}
