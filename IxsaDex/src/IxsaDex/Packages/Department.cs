/*
 * Holds a name and code pair that the caller fixes at construction. pullDepartments fills the code
 * with a category's UID text.
 */
namespace IxsaDex.Packages
{
    using System;

    public class Department
    {
        protected String name = "";
        protected String code = "";

        public Department(string name, string code)
        {
            this.name = name;
            this.code = code;
        }

        public String getCode()
        {
            return code;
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
            return name + " (" + code + ")";
        }
    }
}
