/*
 * Holds a package's general ledger account: its code in the package and its name, fixed at
 * construction.
 */
namespace IxsaDex.Packages
{
    using System;

    public class Account
    {
        protected String id = "";
        protected String name = "";

        public Account(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public String getId()
        {
            return id;
        }

        public String getName()
        {
            return name;
        }

        /**
         * Dropdown boxes will display this value by default so we will 
         * return the name and code as our nice string.
         */ 
        public override string ToString()
        {
            return name + " (" + id + ")";
        }
    }
}
