/*
 * Describes a product as it appears on an order: product and combination IDs, EAN, reference,
 * name, and parallel lists of attribute names and values. Reference always ends up non-empty.
 */
using System.Collections.Generic;

namespace LinkerObjects
{
    public class LinkerProductOnOrder
    {
        public int IdProduct { get; private set; }

        public int IdCombination { get; private set; }

        public string Ean { get; private set; }

        public string Reference { get; private set; }

        public string Name { get; private set; }

        public List<string> AttributeNames = new List<string>();

        public List<string> AttributeValues = new List<string>();
        
        public LinkerProductOnOrder(int IdProduct, int IdCombination, string Reference, string Name, string Ean)
        {
            this.IdProduct = IdProduct;
            this.IdCombination = IdCombination;
            this.Reference = Reference;
            this.Name = Name;
            this.Ean = Ean;

            // A null or empty reference falls back to the product ID, with the combination
            // appended only when it is positive: product 12 with combination 3 gives "12_3", and
            // with combination 0 gives "12".
            if (Reference == null || Reference == "")
            {
                this.Reference = IdProduct.ToString();
                if (IdCombination > 0) this.Reference = this.Reference + "_" + IdCombination.ToString();
            }
        }
    }
}
