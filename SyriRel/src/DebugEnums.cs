using System;

namespace SyriRel
{
    /// <summary>
    /// Debug Stream Outputters (can be OR'd (|) together)
    /// </summary>
    public enum DebugStream
    {
        /// <summary>Send debug data to a database.</summary>
        Database = 1,
        /// <summary>Store data within memory.</summary>
        Memory = 2,
        /// <summary>Store data into event log.</summary>
        EventLog = 4,
        /// <summary>Write to console.</summary>
        Console = 8,
        /// <summary>Write to console, and wait for user feedback</summary>
        ConsoleWait = 16,
        /// <summary>Send debug data to the internet.</summary>
        Internet = 32,
        /// <summary>Send debug data to a file.</summary>
        File = 64
    }

    /// <summary>
    /// Debug ErrorLevels (can be OR'd (|) together)
    /// </summary>
    public enum ErrorLevel
    {
        /// <summary>Notice Level Error, minor problem, user attention status.</summary>
        Notice = 1,
        /// <summary>Warning Level Error, medium level problem, used to describe minor error.</summary>
        Warning = 2,
        /// <summary>Error Level Error, high level problem, used to describe major error.</summary>
        Error = 4,
        /// <summary>Fatal Error Level Error, very high level problem, used to describe critical error.</summary>
        FatalError = 8,
        /// <summary>Information Level Error, normal operation, tracking general program flow.</summary>
        Information = 16,
        /// <summary>Select Query Type Error, normal operation, tracking SELECT queries.</summary>
        SelectQuery = 32,
        /// <summary>Modification Query Type Error, normal operation, tracking DELETE, UPDATE, INSERT queries.</summary>
        ModifyQuery = 64
    }

    /// <summary>
    /// Classification of valid debug types.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>Unknown</summary>
        Unknown = 1,
        /// <summary>Network</summary>
        Network = 2,
        /// <summary>Database</summary>
        Database = 3,
        /// <summary>AccessRights</summary>
        AccessRights = 4,
        /// <summary>PCSoap</summary>
        PCSoap = 5,
        /// <summary>ImageCompression</summary>
        ImageCompression = 6,
        /// <summary>Debugging</summary>
        Debugging = 7
    }
}
