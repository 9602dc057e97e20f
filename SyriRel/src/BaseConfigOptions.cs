/*
 * Describes the settings of the "Debug" config domain through attributes alone: each field carries
 * a type, a default, a label and a help text, and the two bit-field settings also list their named
 * bits. Nothing here assigns the fields, so they only carry the attributes. The field names match
 * the keys Debug.setup and Debug.sendToLoggingServer read from the "Debug" domain. Debug passes
 * its own static values as fallbacks, so its defaults can differ from these; timestampFormat here
 * is "dd/MM/yy HH:mm:ss", while Debug starts with "yyyyMMddHHmmss".
 */
using System;
using SyriRel.Annotations;

namespace SyriRel
{
    [AnnotationClass("Base Config Options", "")]
    public class BaseConfigOptions
    {
        /// <summary>
        /// The nested class name matches the "Debug" domain Debug.setup reads; errorLevel's default
        /// 0x02 + 0x04 + 0x08 is 14, the same mask Debug.errorLevel starts with, while stream's
        /// default 0x01 selects File.
        /// </summary>
        [DomainAnnotation]
        public class Debug
        {
            // Options for the Error Logging
            [BitFieldAnnotation("Notice", 0x01, "Gives Details as to what the program is doing.")]
            [BitFieldAnnotation("Warning", 0x02, "Recoverable errors internal to the program.")]
            [BitFieldAnnotation("Error", 0x04, "An error which should be addressed, is being recovered but may cause a fatal error in the future.")]
            [BitFieldAnnotation("FatalError", 0x08, "Fatal Error, causes a program termination.")]
            [BitFieldAnnotation("Information", 0x10, "Additional Information about what the program is doing generally not required.")]
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.BitField,0x02 + 0x04 + 0x08, "Errors To Log", "Defines the Error level shown for the application")]
            public int errorLevel;

            // Options for Debug Stream
            [BitFieldAnnotation("File", 0x01, "A file with the same name as the launching executable.")]
            [BitFieldAnnotation("Memory", 0x02, "An internal memory log, inaccessable except to the software.")]
            [BitFieldAnnotation("EventLog", 0x04, "The systems event log.")]
            [BitFieldAnnotation("Console", 0x08, "Output when running the system from console.")]
            [BitFieldAnnotation("ConsoleWait", 0x10, "USE AT OWN RISK: Waits for any keypress after each console write.")]
            [BitFieldAnnotation("Internet", 0x20, "Sends information to central server (defined in config).")]            
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.BitField,0x01, "How to Log", "Defines where logging messages are sent for the application")]
            public int stream;

            /// <summary>
            /// Debug.setup reads this key into Debug.showErrorLevel, which decides whether
            /// generateMessageLine prefixes the level name.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Boolean, true, "Show Error Levels in Logs", "Defines if error levels are show in the logs.")]
            public bool showErrorLevels;

            /// <summary>
            /// Debug.setup reads this key into Debug.showLogTimestamp, which decides whether
            /// generateMessageLine puts a time stamp first.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.Boolean, true, "Show Time Stamps in Logs", "Defines if timestamps are show in the logs.")]
            public bool showLogTimestamp;

            /// <summary>
            /// A custom DateTime format string that Debug.getTimeStamp passes to
            /// DateTime.Now.ToString.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "dd/MM/yy HH:mm:ss", "Time Stamp Format", "Defines the timestamp format, see .net DateTime.ToString for futher details.")]
            public string timestampFormat;

            /// <summary>
            /// Read by Debug.sendToLoggingServer on every post rather than by setup, so a changed
            /// value applies to the next message sent.
            /// </summary>
            [ConfigurationAnnotation(ConfigurationAnnotation.ConfigType.String, "http://server/", "Url of logging server", "The Url of the central logging server. If it doesnt exists it will not transmit.")]
            public string loggingServer;

        }

    }
}
