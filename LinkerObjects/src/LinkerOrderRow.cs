/*
 * Describes one order line: the product, a quantity, and unit and position prices in net and
 * gross. Product and Quantity can be set only through a constructor.
 */
namespace LinkerObjects
{
    public class LinkerOrderRow
    {
        public LinkerProductOnOrder Product { get; private set; }

        public decimal UnitPriceNetto_NoDiscount { get; set; }

        public decimal UnitPriceNetto_WithDiscount { get; set; }

        public decimal UnitPriceBrutto_WithDiscount { get; set; }

        public decimal PositionsPriceNetto_WithDiscount { get; set; }
        public decimal PositionsPriceBrutto_WithDiscount { get; set; }

        public decimal Quantity { get; private set; }

        public string Currency { get; set; }

        /// <summary>
        /// Quantity defaults to 1, and every price stays 0 until it is assigned.
        /// </summary>
        public LinkerOrderRow(LinkerProductOnOrder product, decimal quantity = 1)
        {
            Product = product;
            Quantity = quantity;
        }

        /// <summary>
        /// Sets only the discounted unit prices. The no-discount unit price and both position
        /// totals stay 0 unless assigned afterwards.
        /// </summary>
        public LinkerOrderRow(LinkerProductOnOrder product, decimal quantity, decimal unitPrice, decimal unitPriceWithTax)
        {
            Product = product;
            Quantity = quantity;
            UnitPriceNetto_WithDiscount = unitPrice;
            UnitPriceBrutto_WithDiscount = unitPriceWithTax;
        }
    }
}
