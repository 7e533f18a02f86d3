/*
 * Gathers one order's shop and ERP identifiers, customer, delivery address, carrier costs,
 * discounts, payments and rows, with -1 marking an unassigned ID. GetProductBases reduces the rows
 * to one entry per product ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LinkerObjects
{
    public class LinkerOrder
    {
        public int ShopID = -1;
        public int ErpID = -1;

        public int ShopCartID = -1;

        public LinkerAddress DeliveryAddress;
        public LinkerCustomer Customer;

        public decimal CarrierCostsNetto;
        public decimal CarrierCostsBrutto;

        public string Carrier = "";

        public DateTime Date;

        public string ShopOrderNumber = "";
        public string ShopOrderInvoiceNumber = "";
        public string ErpOrderNumber = "";
        public int ErpInvoiceNumber = 1;

        public decimal OrderTotalDiscoutNetto;
        public decimal OrderTotalDiscoutBrutto;

        public List<LinkerOrderRow> Products = new List<LinkerOrderRow>();

        public string Status = "";
        public string Note = "";
        public string PaymentType = "";

        public decimal TotalPaidNetto;
        public decimal TotalPaidBrutto;

        public string Currency = "PLN";

        public LinkerOrder()
        {

        }

        public LinkerOrder(int ShopID, int ErpID)
        {
            this.ShopID = ShopID;
            this.ErpID = ErpID;
        }

        /// <summary>
        /// Keeps the first row seen for each product ID, so rows for product 5 in combinations 1
        /// and 2 yield a single entry. That entry carries the reference and name of the first row.
        /// The lookup scans the growing list for every row.
        /// </summary>
        public List<LinkerProductBase> GetProductBases()
        {
            List<LinkerProductBase> productBases = new List<LinkerProductBase>();

            for (int i = 0; i < Products.Count; i++)
            {
                if (productBases.Where(x => x.ShopID == Products[i].Product.IdProduct).FirstOrDefault() == null)
                {
                    LinkerProductBase toAdd = new LinkerProductBase();
                    toAdd.Reference = Products[i].Product.Reference;
                    toAdd.Name = Products[i].Product.Name;
                    toAdd.ShopID = Products[i].Product.IdProduct;

                    // A barcode is added only when the EAN is neither null nor empty, so the
                    // entry's barcode list can stay empty.
                    if (Products[i].Product.Ean != null && Products[i].Product.Ean != "")
                        toAdd.BarCodes.Add(Products[i].Product.Ean);

                    productBases.Add(toAdd);
                }
            }

            return productBases;
        }
    }
}
