/*
 * Holds a postal address whose fields all start as empty strings. Equals compares every field, so
 * two addresses match only when each one agrees exactly.
 */
namespace LinkerObjects
{
    public class LinkerAddress
    {
        public string Name = "";
        public string StreetName = "";
        public string StreetNumber = "";    // Nr budynku
        public string LocalNumber = "";     // Nr mieszkania
        public string PostCode = "";
        public string City = "";
        public string Country = "";
        public string State = "";
        public string Phone = "";
        public string PhoneMobile = "";
        public string Name1Line = "";
        public string Name2Line = "";
        public string VAT_ID = "";

        public LinkerAddress()
        {

        }

        /// <summary>
        /// ContactPhone is stored in Phone. Name, Country, State, PhoneMobile and VAT_ID keep their
        /// empty defaults.
        /// </summary>
        public LinkerAddress(string Name1Line, string StreetName, string PostCode, string City, string ContactPhone = "", string StreetNumber = "", string LocalNumber = "", string Name2Line = "")
        {
            this.Name1Line = Name1Line;
            this.StreetName = StreetName;
            this.PostCode = PostCode;
            this.City = City;
            this.Phone = ContactPhone;
            this.StreetNumber = StreetNumber;
            this.LocalNumber = LocalNumber;
            this.Name2Line = Name2Line;
        }

        /// <summary>
        /// This is an overload and not an override of object.Equals, so ==, hash sets and
        /// object.Equals calls still compare references. A null argument throws at the first field
        /// read. Each comparison is ordinal and case-sensitive, so "Main" and "main" differ.
        /// </summary>
        public bool Equals(LinkerAddress obj)
        {
            if (Name != obj.Name)
                return false;

            if (StreetName != obj.StreetName)
                return false;

            if (StreetNumber != obj.StreetNumber)
                return false;

            if (LocalNumber != obj.LocalNumber)
                return false;

            if (PostCode != obj.PostCode)
                return false;

            if (City != obj.City)
                return false;

            if (Country != obj.Country)
                return false;

            if (State != obj.State)
                return false;

            if (Phone != obj.Phone)
                return false;

            if (PhoneMobile != obj.PhoneMobile)
                return false;

            if (Name1Line != obj.Name1Line)
                return false;

            if (Name2Line != obj.Name2Line)
                return false;

            if (VAT_ID != obj.VAT_ID)
                return false;

            return true;
        }
    }
}
