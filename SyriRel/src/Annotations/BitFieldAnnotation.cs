/*
 * Attribute that can be placed several times on one field, each time attaching a name, an integer
 * value and an optional description. ToString joins them as "name: description".
 */
using System;

namespace SyriRel.Annotations
{
    /// <summary>
    /// To use with enum that are non-standard and support multi-flags against the same bit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class BitFieldAnnotation : Attribute
    {
        /// <summary>
        /// Fields default to empty text and zero, and the two-argument constructor leaves the
        /// description empty.
        /// </summary>
        public string      name = ""; 
        public int         value = 0;
        public string description = "";

        public BitFieldAnnotation(string name, int value)
        {
            this.name        = name;
            this.value       = value;
        }

        public BitFieldAnnotation(string name, int value, string description)
        {
            this.name        = name;
            this.value       = value;
            this.description = description;
        }

        public override string ToString()
        {
            return name + ": " + description;
        }
    }
}
