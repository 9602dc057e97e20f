/*
 * Holds a package's company: its name, its code in the package, the group it belongs to and, where
 * the package gives one, the account its purchases go to by default. The caller fixes all of them
 * at construction.
 */
namespace IxsaDex.Packages
{
    using System;

    public class Company
    {
        protected String name = "";
        protected String id = "";
        protected String group = "";
        protected String defaultAccount = "";

        public Company(string name, string id, string group)
        {
            this.name = name;
            this.id = id;
            this.group = group;
        }

        public Company(string name, string id, string group, string defaultAccount)
        {
            this.name = name;
            this.id = id;
            this.group = group;
            this.defaultAccount = defaultAccount;
        }

        public String getName()
        {
            return name;
        }

        public String getId()
        {
            return id;
        }

        public String getDefaultAccount()
        {
            return defaultAccount;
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
