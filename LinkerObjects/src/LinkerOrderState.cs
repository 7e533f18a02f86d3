/*
 * Holds an order state's name together with a colour code string.
 */
namespace LinkerObjects
{
    public class LinkerOrderState
    {
        public string ColorCode { get; set; }

        public string StateName { get; set; }

        public LinkerOrderState() { }

        public LinkerOrderState(string stateName, string colorCode)
        {
            StateName = stateName;
            ColorCode = colorCode;
        }
    }
}
