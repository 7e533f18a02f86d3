/*
 * Two parallel feature types, one for description and one for order choice, with identical fields
 * and equality rules. Equality and hashing look only at Feature and Value, case-insensitively, and
 * ignore the shop ids and Separator. Equal instances therefore also hash alike in sets and
 * dictionaries. A null Feature or Value makes Equals and GetHashCode throw.
 */
namespace LinkerObjects
{
    /// <summary>
    /// Descriptive feature. Field defaults are -1, but the constructor defaults ids to 1, so
    /// constructed instances get 1 unless given.
    /// </summary>
    public class ProductFeatureForDescription
    {
        public int ShopIdFeature = -1;

        public int ShopIdValue = -1;

        public string Feature = "";

        public string Value = "";

        public string Separator = "";

        /// <summary>
        /// There is no parameterless constructor, so name and value must always be supplied. A null
        /// passed here is stored and only fails later in Equals or GetHashCode.
        /// </summary>
        public ProductFeatureForDescription(string featureName, string featureValue, int idShopFeature = 1, int idShopValue = 1)
        {
            Feature = featureName;
            Value = featureValue;
            ShopIdFeature = idShopFeature;
            ShopIdValue = idShopValue;
        }

        public override bool Equals(object obj)
        {
            ProductFeatureForDescription f = obj as ProductFeatureForDescription;
            // ("Kolor","Czerwony") equals ("KOLOR","czerwony") even when their ShopIdFeature or
            // ShopIdValue differ. Lowercasing uses the current culture.
            return f != null && f.Feature.ToLower() == Feature.ToLower() && f.Value.ToLower() == Value.ToLower();
        }

        public override int GetHashCode()
        {
            // Lowercasing both parts keeps the hash consistent with the case-insensitive Equals.
            return System.HashCode.Combine(Feature.ToLower(), Value.ToLower());
        }
    }

    /// <summary>
    /// Order-selectable feature; same field and constructor id defaults as the description variant.
    /// </summary>
    public class ProductFeatureForOrder
    {
        public int ShopIdFeature = -1;

        public int ShopIdValue = -1;

        public string Feature = "";

        public string Value = "";

        public string Separator = "";

        /// <summary>
        /// Same argument rules as the description constructor.
        /// </summary>
        public ProductFeatureForOrder(string featureName, string featureValue, int idShopFeature = 1, int idShopValue = 1)
        {
            Feature = featureName;
            Value = featureValue;
            ShopIdFeature = idShopFeature;
            ShopIdValue = idShopValue;
        }

        public override bool Equals(object obj)
        {
            ProductFeatureForOrder f = obj as ProductFeatureForOrder;
            return f != null && f.Feature.ToLower() == Feature.ToLower() && f.Value.ToLower() == Value.ToLower();
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Feature.ToLower(), Value.ToLower());
        }
    }
}
