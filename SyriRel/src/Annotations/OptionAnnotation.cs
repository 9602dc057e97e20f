/*
 * Attribute that tags a field with one or more option names, since AllowMultiple lets it repeat,
 * and returns the name from ToString.
 */
namespace SyriRel.Annotations
{
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple=true)]
    public class OptionAnnotation : System.Attribute
    {
        public string name = "";

        public OptionAnnotation(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
