/*
 * Models a shop product linked to an ERP record as one LinkerProductBase for the product plus a
 * list of combinations, each with its own LinkerProductBase. The two feature-merge methods walk
 * the product's features first and then each combination's features in list order, building one
 * de-duplicated list. Teardown runs top-down: LinkerProduct.Dispose calls
 * LinkerProductBase.Dispose on the product and on every combination, and that nulls their lists.
 * Any later call to the merge methods on the same object therefore throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LinkerObjects
{
    /// <summary>
    /// Product with its variants. The UniObject fields carry arbitrary side data untyped.
    /// </summary>
    public class LinkerProduct
    {
        /// <summary>
        /// May be null when set through the second constructor. The merge methods skip it, but in
        /// Dispose a null throws at once and skips clearing ErpIdsOfCombinations and
        /// ExistingImages.
        /// </summary>
        public LinkerProductBase ProductData;

        public object UniObject1;

        public object UniObject2;

        public object UniObject3;

        public object UniObject4;

        public object UniObject5;

        /// <summary>
        /// Each entry must have a non-null ProductData with non-null feature lists, or both merge
        /// methods throw partway through.
        /// </summary>
        public List<LinkerProductCombination> Combinations = new List<LinkerProductCombination>();

        public List<int> ErpIdsOfCombinations = new List<int>();

        public List<LinkerImage> ExistingImages = new List<LinkerImage>();

        public LinkerProduct()
        {
            ProductData = new LinkerProductBase();
        }

        public LinkerProduct(LinkerProductBase productData)
        {
            ProductData = productData;
        }

        /// <summary>
        /// Merges features of the product and all combinations, dropping repeats whose name and
        /// value match case-insensitively; the first occurrence wins. A null Feature or Value
        /// throws.
        /// </summary>
        public List<ProductFeatureForDescription> GetFeaturesForDescription()
        {
            List<ProductFeatureForDescription> features = new List<ProductFeatureForDescription>();

            if (ProductData != null)
            {
                for (int i = 0; i < ProductData.FeaturesForDescription.Count; i++)
                {
                    // ToLower uses the current culture, and the Any scan makes the merge quadratic
                    // in the number of features. For example, ("Kolor","Red") followed by
                    // ("kolor","RED") keeps only the first, with its original casing.
                    if (!features.Any(f => f.Feature.ToLower() == ProductData.FeaturesForDescription[i].Feature.ToLower()
                        && f.Value.ToLower() == ProductData.FeaturesForDescription[i].Value.ToLower()))
                    {
                        features.Add(ProductData.FeaturesForDescription[i]);
                    }
                }
            }

            // A combination with null ProductData or a null feature list throws here.
            if (Combinations != null)
            {
                for (int k = 0; k < Combinations.Count; k++)
                {
                    // Combinations are visited in list order, so the product's own features take
                    // precedence, then those of earlier combinations.
                    for (int i = 0; i < Combinations[k].ProductData.FeaturesForDescription.Count; i++)
                    {
                        if (!features.Any(f => f.Feature.ToLower() == Combinations[k].ProductData.FeaturesForDescription[i].Feature.ToLower()
                            && f.Value.ToLower() == Combinations[k].ProductData.FeaturesForDescription[i].Value.ToLower()))
                        {
                            features.Add(Combinations[k].ProductData.FeaturesForDescription[i]);
                        }
                    }
                }
            }

            // Holds the same feature instances as the sources, not copies, so editing a returned
            // feature also changes the product or combination it came from.
            return features;
        }

        /// <summary>
        /// Same merge as GetFeaturesForDescription, over order features.
        /// </summary>
        public List<ProductFeatureForOrder> GetFeaturesForOrder()
        {
            List<ProductFeatureForOrder> features = new List<ProductFeatureForOrder>();

            if (ProductData != null)
            {
                for (int i = 0; i < ProductData.FeaturesForOrder.Count; i++)
                {
                    // Name and value must both match to count as a repeat: ("Rozmiar","M") and
                    // ("Rozmiar","L") are both kept.
                    if (!features.Any(f => f.Feature.ToLower() == ProductData.FeaturesForOrder[i].Feature.ToLower()
                        && f.Value.ToLower() == ProductData.FeaturesForOrder[i].Value.ToLower()))
                    {
                        features.Add(ProductData.FeaturesForOrder[i]);
                    }
                }
            }

            if (Combinations != null)
            {
                for (int k = 0; k < Combinations.Count; k++)
                {
                    // As in the description merge, a combination with null ProductData or a null
                    // FeaturesForOrder throws here.
                    for (int i = 0; i < Combinations[k].ProductData.FeaturesForOrder.Count; i++)
                    {
                        if (!features.Any(f => f.Feature.ToLower() == Combinations[k].ProductData.FeaturesForOrder[i].Feature.ToLower()
                            && f.Value.ToLower() == Combinations[k].ProductData.FeaturesForOrder[i].Value.ToLower()))
                        {
                            features.Add(Combinations[k].ProductData.FeaturesForOrder[i]);
                        }
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Empties and nulls the lists; this type is not IDisposable and nothing here is unmanaged.
        /// The object cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            // Separate try blocks, so a null ProductData does not stop combinations from being
            // cleared; exceptions are swallowed.
            try
            {
                // After this, ProductData.FeaturesForDescription and FeaturesForOrder are null, so
                // the merge methods throw on their first Count.
                ProductData.Dispose();

                if (ErpIdsOfCombinations != null)
                {
                    ErpIdsOfCombinations.Clear();
                    ErpIdsOfCombinations = null;
                }

                if (ExistingImages != null)
                {
                    ExistingImages.Clear();
                    ExistingImages = null;
                }
            }
            catch (Exception ex) { }

            try
            {
                // A null Combinations list or combination ProductData drops into the catch and
                // skips clearing the rest.
                foreach (LinkerProductCombination p in Combinations)
                    p.ProductData.Dispose();

                // Reached only if every combination's Dispose succeeded. One failure leaves the
                // list populated and non-null.
                Combinations.Clear();
                Combinations = null;
            }
            catch (Exception ex) { }

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Shared product and variant data. -1 ids mean not linked; TaxRate 23 and unit "szt." are
    /// defaults.
    /// </summary>
    public class LinkerProductBase
    {
        public bool ShopIsNew = false;

        public byte[] DefaultImage;
        /// <summary>
        /// Set to -1 in the constructor, matching the -1 "not linked" convention of the id fields
        /// below.
        /// </summary>
        public int ShopID { get; set; }
        public string Reference { get; set; }
        public string Name { get; set; }

        public bool Active = true;

        public ProductType Type = ProductType.Commodity;

        /// <summary>
        /// Id fields use -1 as the "not linked" sentinel rather than 0.
        /// </summary>
        public int ShopAtributeID = -1;
        public int ErpID = -1;
        public int ShopCategoryDefaultID = -1;

        public decimal Width = 0;
        public decimal Height = 0;
        public decimal Weight = 0;
        public decimal Depth = 0;

        public decimal TaxRate = 23;

        public string ManufacturerName = "";
        public string SupplierName = "";
        public string SupplierReference = "";

        public string ManufacturerReference = "";

        public List<string> BarCodes = new List<string>();

        public bool ShopIsVirtual = false;

        public decimal PriceSell = 0;
        /// <summary>
        /// Without initializers these two start at 0, the same as PriceSell.
        /// </summary>
        public decimal PriceSell2;
        public decimal PriceSell3;
        public decimal PriceBuy = 0;
        public int MinimalQuantity = 1;
        public string Unity = "szt.";
        public decimal ShippingCostAdditional;

        public string Condition = "new";

        public bool ShopCustomizable = false;
        public bool ShopVisibility = true;
        public bool ShopOnSale = false;
        public bool ShopOnlineOnly = false;
        public bool ShopShowPrice = true;

        /// <summary>
        /// Without assignment these hold DateTime.MinValue, which is easy to confuse with a real
        /// date when comparing edit times.
        /// </summary>
        public DateTime ShopDateAdded;
        public DateTime ShopDateUpdated;
        public DateTime ErpDateEdited;

        public string MetaDescription = "";
        public string MetaKeywords = "";
        public string MetaTitle = "";

        public string DescriptionHTML = "";
        public string DescriptionShort = "";

        public List<int> ShopCategoriesID = new List<int>();

        public List<int> ErpCategoriesID = new List<int>();

        public List<byte[]> Images = new List<byte[]>();

        public string ShopWWW = "";

        public string Notes = "";

        public string PW1 = "";
        public string PW2 = "";
        public string PW3 = "";
        public string PW4 = "";
        public string PW5 = "";
        public string PW6 = "";
        public string PW7 = "";
        public string PW8 = "";

        public List<ProductFeatureForDescription> FeaturesForDescription = new List<ProductFeatureForDescription>();

        public List<ProductFeatureForOrder> FeaturesForOrder = new List<ProductFeatureForOrder>();

        public List<LinkerProductSpecificPrice> SpecificPrices = new List<LinkerProductSpecificPrice>();

        /// <summary>
        /// Name and Reference start empty rather than null, so string operations on a fresh
        /// instance do not throw.
        /// </summary>
        public LinkerProductBase()
        {
            ShopID = -1;
            Name = "";
            Reference = "";
        }

        /// <summary>
        /// Nulls all collections, so any later read of them throws. ErpCategoriesID is left intact.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (BarCodes != null)
                {
                    BarCodes.Clear();
                }
                // Assigned null even when the list was already null, so the field is null after
                // Dispose in every case.
                BarCodes = null;

                if (DefaultImage != null)
                {
                    DefaultImage = null;
                }

                // Clearing before nulling empties a list that another object still references,
                // such as one returned earlier by the merge methods.
                if (FeaturesForDescription != null)
                {
                    FeaturesForDescription.Clear();
                }
                FeaturesForDescription = null;

                if (FeaturesForOrder != null)
                {
                    FeaturesForOrder.Clear();
                }
                FeaturesForOrder = null;

                if (ShopCategoriesID != null)
                {
                    ShopCategoriesID.Clear();
                }
                ShopCategoriesID = null;

                if (SpecificPrices != null)
                {
                    SpecificPrices.Clear();
                }
                SpecificPrices = null;
            }
            catch (Exception ex) { }

            // Images cleared in its own block so a failure above still releases them.
            try
            {
                if (Images != null)
                {
                    Images.Clear();
                }
                Images = null;
            }
            catch (Exception ex) { }

            GC.SuppressFinalize(this);
        }

    }

    /// <summary>
    /// Variant whose base product ids are kept for both systems; -1 means unknown.
    /// </summary>
    public class LinkerProductCombination
    {
        public LinkerProductBase ProductData;

        /// <summary>
        /// Ids of the parent product on the ERP side and the shop side; they are independent and
        /// either may stay -1.
        /// </summary>
        public int ERP_BaseProductID = -1;
        public int Shop_BaseProductID = -1;

        public LinkerProductCombination()
        {
            ProductData = new LinkerProductBase();
        }

        /// <summary>
        /// The given instance is stored as-is and may be null. A null makes the merge methods throw
        /// and stops the combination loop in LinkerProduct.Dispose.
        /// </summary>
        public LinkerProductCombination(LinkerProductBase productData)
        {
            ProductData = productData;
        }
    }

    /// <summary>
    /// Underlying values are implicit (0 to 3). The Type field initializer, not the enum's zero
    /// value, is what makes Commodity the default.
    /// </summary>
    public enum ProductType
    {
        Commodity,
        Service,
        Set,
        Package
    }
}
