/*
 * Holds one customer's data, with shop and ERP identifiers that start at -1 and keys that start
 * empty. The two address setters keep the address objects and copy the address VAT number into the
 * customer.
 */
using System;
using System.Collections.Generic;

namespace LinkerObjects
{
    public class LinkerCustomer
    {
        public bool Active = true;
        public int ShopID = -1;
        public string ShopRef = "";
        public int ErpID = -1;
        public string ErpKey = "";
        public List<int> GroupIDs = new List<int>();
        public int LangID = -1;

        public bool Newsletter;
        public Gender Gender;
        public DateTime Birthday;

        public string FirstName = "";
        public string LastName = "";

        public CustomerType Type = CustomerType.Human;

        public string CompanyName = "";
        public string VatID = "";
        public string Email = "";
        public string WWW = "";

        public LinkerAddress Address { get; private set; }

        /// <summary>
        /// Overwrites VatID from the address, so whichever of this and AddAddressDelivery runs last
        /// decides the customer's VatID.
        /// </summary>
        public void AddAddress(LinkerAddress address)
        {
            Address = address;
            VatID = address.VAT_ID;
        }

        public LinkerAddress AddressDelivery { get; private set; }

        public void AddAddressDelivery(LinkerAddress address)
        {
            AddressDelivery = address;
            VatID = address.VAT_ID;
        }

        public LinkerCustomer()
        {

        }

    }

    public enum CustomerType
    {
        Company = 0,
        Human = 1
    }

    public enum Gender
    {
        Male = 0,
        Famale = 1,
        Intersex = 2
    }
}
