/*
 * Holds a price rule with a date range, buy and sell prices, and a minimum quantity from which it
 * applies.
 */
using System;

namespace LinkerObjects
{
    public class LinkerProductSpecificPrice
    {
        public DateTime DateFrom;
        public DateTime DateTo;

        public decimal PriceBuy { get; set; }
        public decimal PriceSell { get; set; }

        public int PriceFromQuantity { get; set; }
    }
}
