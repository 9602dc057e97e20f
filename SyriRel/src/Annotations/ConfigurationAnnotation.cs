using System;

namespace SyriRel.Annotations
{
    /// <summary>
    /// we should be able to add configurations to a structure CF on steroids
    /// this could be an auto generated report for instance link to plugins that are DefaultProgram plugins
    /// as well as auto generating a version of auto launch?
    /// </summary>
    public class ConfigurationAnnotation : Attribute
    {
            public enum ConfigType : int
            {
                Directory = 1,
                Number = 2,
                String = 3,
                Option = 4,
                BitField = 5,
                URL = 6,
                Boolean = 7,
                ProgramDomain = 8,
            }

        public ConfigType type;

        /// <summary>
        /// name of the configuration attribute
        /// </summary>
        public String name;

        /// <summary>
        /// Documentation for this configuration option at service level
        /// </summary>
        public String description;

        /// <summary>
        /// this option allows support for multiple of this configuration
        /// for instance error number 4 might auto generate 3 options,
        /// each one to link to the current implementing class 
        /// (so subclass should be used for individual settings)
        /// </summary>
        public Boolean multiple = false;

        /// <summary>
        /// Value to be returned for instance when cookie is side parsed just assume this
        /// </summary>
        public Object defaultValue;

        /// <summary>
        /// this is the constructor to the annotation
        /// </summary>
        public ConfigurationAnnotation(ConfigType type, Object defaultValue, String name, String description)
        {
            this.name = name;
            this.description = description;
            this.type = type;
            this.defaultValue = defaultValue;
        }

        //overloaded version of the constructor
        public ConfigurationAnnotation(ConfigType type, Object defaultValue, Boolean multiple, String name, String description)
        {
            this.name = name;
            this.description = description;
            this.type = type;
            this.multiple = multiple;
            this.defaultValue = defaultValue;
        }
    }

    /// <summary>
    /// this annotations are added to each service class partially to add some documentation
    /// but also to support CF's plugin launch mechanism.  The programDomainLaunchable
    /// is required for the config when running it under linux systems so that CF
    /// knows to launch each plugin.
    /// </summary>
    public class AnnotationClass : Attribute {

        /// <summary>
        /// name is the documentation description of what the class does
        /// </summary>
        public string name;

        /// <summary>
        /// this is the annotation documentation string, add your class here.
        /// </summary>
        public string description;

        /// <summary>
        /// programDomainLaunchable is required to ensure that the ConfigureFilm application
        /// knows that a particular class is a program domain launchable software component,
        /// used so ConfigureFilm knows we have servicified a particular plugin
        /// </summary>
        public Boolean programDomainLaunchable = false;

        /// <summary>
        /// constructor for service class annotation which single value not program domain launchable
        /// </summary>
        /// <param name="name">name of the class</param>
        /// <param name="description">description of the class</param>
        public AnnotationClass(string name, string description)
        {
            this.description = description;
            this.name = name;
        }

        //overloaded version of constructor
        public AnnotationClass(string name, string description, Boolean programDomainLaunchable)
        {
            this.description = description;
            this.name = name;
            this.programDomainLaunchable = programDomainLaunchable;
        }
    }
}
