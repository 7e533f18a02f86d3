/*
 * Holds a warehouse's index and name, plus a flag marking whether it is checked.
 */
using System;

namespace LinkerObjects
{
    public class LinkerWarehouse
    {
        public string Index { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }

        public LinkerWarehouse(string Index, string Name, bool Checked)
        {
            this.Index = Index;
            this.Name = Name;
            this.Checked = Checked;
        }
    }
}
