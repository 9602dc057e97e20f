/*
 * Routes log messages to the destinations chosen by the debugStream bit mask after filtering them
 * with the errorLevel bit mask. The destinations are a log file, the console, an in-memory string,
 * the Windows event log, a logging server over HTTP and an Access logging database. Every public
 * write and writeLine overload fills in defaults and ends in write(rawMessage, level, type, ex),
 * which hands the message to writeMessage. writeMessage builds a prefixed line for the text
 * destinations but passes the raw message and exception details to the server and database. setup
 * copies the "Debug" config domain into the static fields, so config should be loaded first. The
 * database helpers open a new OLE DB connection per query to logging.mdb, exchange all values as
 * strings, and use a communication table as a queue for sendCommunicationToServerAction, which
 * posts on a separate thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Threading;


using System.Windows.Forms;

namespace SyriRel
{
    public class Debug
    {
        /// <summary>
        /// Fallback format for getTimeStamp until setup loads the config value; this one yields
        /// digits only, year first, so stamps sort correctly as text.
        /// </summary>
        public static string timestampFormat = "yyyyMMddHHmmss";
        public static bool showLogTimestamp = true;
        public static bool showErrorLevel = true;
        /// <summary>
        /// Controls the type prefix in generateMessageLine; setup reads it from the key
        /// "errorType".
        /// </summary>
        public static bool showErrorType = true;

        /// <summary>
        /// Tested against (int)level with a bitwise AND in write, so a level is logged only when
        /// its bit is set here; ModifyQuery can bypass this test.
        /// </summary>
        public static int errorLevel = 14;          // Defines the error levels being logged and viewed, 14 default = 2+4+8
        /// <summary>
        /// Each DebugStream bit set here switches on one branch of writeMessage; several can be set
        /// at once.
        /// </summary>
        public static int debugStream = (int)DebugStream.EventLog; // Defines what debug techniques should be used when a debug method is called and it has the correct error level
        /// <summary>
        /// Grows by every message while the Memory bit is set and is emptied only by
        /// clearMemoryLog.
        /// </summary>
        protected static string memoryLog = "";     // Saves debug messages to memory
        /// <summary>
        /// Compared in hasReachedMaxDuplicates against the number of today's log rows for one
        /// source line.
        /// </summary>
        protected static int maxErrorCount = 5;     // The maximum amount of duplicate errors before communicating with the parentLoggingServer is stopped
        /// <summary>
        /// ThreadStatic gives each thread its own flag starting at false, so the guard only blocks
        /// re-entry on the posting thread and never messages from other threads.
        /// </summary>
        [ThreadStatic]
        protected static bool sendingToLoggingServer; // Set while this thread posts to the logging server, so a failed post is not posted again

        /// <summary>
        /// Each key falls back to the field's current value, so calling setup before the config is
        /// read keeps the built-in defaults, and calling it again is harmless.
        /// </summary>
        public static void setup()
        {
            showErrorLevel = Config.get("Debug", "showErrorLevels", showErrorLevel);
            showLogTimestamp = Config.get("Debug", "showLogTimestamp", showLogTimestamp);

            // Both masks are stored in config as summed ints, for example 14 for the Warning,
            // Error and FatalError bits listed in BaseConfigOptions.
            errorLevel = Config.get("Debug", "errorLevel", errorLevel);
            debugStream = Config.get("Debug", "stream", debugStream);
            timestampFormat = Config.get("Debug", "timestampFormat", timestampFormat);

            showErrorType = Config.get("Debug", "errorType", showErrorType);
        }

        public static void clearMemoryLog()
        {
            memoryLog = "";
        }

        public static string getMemoryLog()
        {
            return memoryLog;
        }

        /// <summary>
        /// FileMode.Append creates the file when missing and writes at its end, so each call adds
        /// one message without reading the file.
        /// </summary>
        protected static void appendToFile(string filename, string message)
        {
            try
            {
                StreamWriter sw = new StreamWriter(new FileStream(filename, FileMode.Append));

                sw.Write(message);

                sw.Close();
            }
            catch (Exception)
            {
                // A file failure goes to the event log whatever the debugStream bits are, always
                // as FatalError, which writeEventLog records as an Error entry.
                writeEventLog("Cannot write to debug log file '" + filename+"' '"+message + "'", ErrorLevel.FatalError);
            }
        }

        /// <summary>
        /// Every exception in here, including one from creating the source, is swallowed, so
        /// event-log trouble never reaches the caller and nothing else reports it.
        /// </summary>
        protected static void writeEventLog(string message, ErrorLevel level)
        {
            // Log to Application Event log
            try
            {
                // Get the name of the program to log things automatically
                string programName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);

                // Check to see if the program name has a source, if not then add it
                if (!EventLog.SourceExists(programName))
                {
                    // Creating an event source usually needs administrative rights; when it fails,
                    // the catch below drops the message.
                    EventLog.CreateEventSource(programName, "Application");
                }

                // Switch the Log Level Type
                EventLogEntryType logEntryType;
                // Only Error and FatalError become Error entries; every other level, including
                // Notice and Information, is written as a Warning.
                switch( level )
                {
                    case ErrorLevel.Error:
                    case ErrorLevel.FatalError:
                        logEntryType = EventLogEntryType.Error;
                        break;
                    default:
                        logEntryType = EventLogEntryType.Warning;
                        break;
                }

                // Write the entry to the log
                EventLog.WriteEntry(programName, message, logEntryType);

            }
            catch (Exception)
            {

            }
        }

        protected static string getErrorTypeString( ErrorType type )
        {
            // ImageCompression is the one name returned with a space; any value not listed,
            // Unknown included, gives "Unknown".
            switch (type)
            {
                case ErrorType.Database:
                    return "Database";
                case ErrorType.PCSoap:
                    return "PCSoap";
                case ErrorType.Network:
                    return "Network";
                case ErrorType.AccessRights:
                    return "AccessRights";
                case ErrorType.Debugging:
                    return "Debugging";
                case ErrorType.ImageCompression:
                    return "Image Compression";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Prefixes are added innermost first, so with all three flags on the result reads
        /// timestamp, level, type, message, e.g. "&lt;stamp&gt; Error : Network : text".
        /// </summary>
        protected static string generateMessageLine(string message, ErrorLevel level, ErrorType type, Exception ex)
        {            
            // Add any userinfo the the message
            if (showErrorType)
            {
                message = getErrorTypeString(type) + " : " + message;
            }

            if (showErrorLevel)
            {
                message = getErrorLevelString(level) + " : " + message;
            }

            if (showLogTimestamp)
            {
                message = getTimeStamp() + " " + message;
            }            

            // Add some exception information if it was added to this debug message
            if (ex != null)
            {               
                // The exception text is appended with no separator, so it runs straight on from
                // the message unless the message already ends in a newline, as the writeLine
                // overloads ensure.
                message += ex.ToString();
            }

            return message;
        }

        /// <summary>
        /// Returns as soon as the thread starts; a Thread is a foreground thread by default, so the
        /// process waits for the send to finish before exiting.
        /// </summary>
        public static void sendCommunicationToServer()
        {
            // Create the ThreadStart delegate using a named method.
            Thread thread = new Thread(new ThreadStart(sendCommunicationToServerAction));

            // Start thread.
            thread.Start();
        }

		/// <summary>
		/// Sends any new messages to the logging server
		/// </summary>
        public static void sendCommunicationToServerAction()
        {
            // Are there any messages to transmit?
            string q = "select communicationID_PK, logID_FK, status from communication where status = 0;";
            // Status 0 marks rows queued by writeCommunicationToDatabase; each dictionary holds
            // the three selected columns as strings.
            List<Dictionary<string, string>> list = selectFromLogging(q);

            // Each one of these messages has to be sent
            foreach (Dictionary<string, string> messageDic in list)
            {
                // Get the logging message
                q = "select * from logging where logID_PK = " + messageDic["logID_FK"] + ";";
                List<Dictionary<string, string>> loggingMessageList = selectFromLogging(q);

                // We couldnt find the log message
                if ( loggingMessageList.Count != 1 )
                {
                    // A missing logging row leaves this communication row at status 0, so it is
                    // picked up again on the next run.
                    continue;
                }

                // Get the first logging message from the list
                Dictionary<string, string> loggingMessage = loggingMessageList[0];

                // Send to logging server
                sendToLoggingServer(
                    loggingMessage["message"],
                    loggingMessage["errorLevel"],
                    loggingMessage["errorType"],
                    loggingMessage["fileName"],
                    loggingMessage["lineNumber"],
                    loggingMessage["methodName"],
                    loggingMessage["exceptionString"]
                );

                // Successful transmission, set the status to successful
                string query = "update communication set status = 1 where communicationID_PK = ?;";
                // The id binds to the single ? marker; the identity value insertToLogging returns
                // is not used for this update.
                insertToLogging(query, messageDic["communicationID_PK"]);
            }

        }

        /// <summary>
        /// Only the text destinations get the formatted line; Internet and Database receive
        /// rawMessage and the exception separately so each part can be stored in its own field.
        /// </summary>
        protected static void writeMessage(string rawMessage, ErrorLevel level, ErrorType type, Exception ex)
        {
            string message = generateMessageLine(rawMessage, level, type, ex);
            // Logs a debug statement out to file
            if ((debugStream & (int)DebugStream.File) > 0)
            {
                // The file is named after the entry assembly and placed in Config.path(); the path
                // is rebuilt for every message.
                string logPath = Config.path() + Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location)+".log";
                appendToFile(logPath, message);
            }

            // Logs the debug statement to console
            if ((debugStream & (int)DebugStream.Console) > 0)
            {
                System.Console.Write(message);
            }

            // Make it wait after a console typing
            if ((debugStream & (int)DebugStream.ConsoleWait) > 0)
            {
                // Blocks the calling thread until a key is pressed after every message, even when
                // the Console bit is off.
                System.Console.ReadKey();
            }

            // Logs the debugstatement to a memory log
            if ((debugStream & (int)DebugStream.Memory) > 0)
            {
                memoryLog += message;
            }

            // Sends Debug information to Microsoft Windows EventLog
            if ((debugStream & (int)DebugStream.EventLog) > 0)
            {
                // level is passed on so writeEventLog can choose the entry type; the message
                // already carries its own prefixes.
                writeEventLog(message, level);
            }

            if ((debugStream & (int)DebugStream.Internet) > 0)
            {
                // Posted directly on the calling thread rather than through the communication
                // queue.
                sendToLoggingServer(
                    rawMessage,
                    level,
                    type,
                    ex
                );
            }

            if ((debugStream & (int)DebugStream.Database) > 0)
            {
                // Database failures, such as getDatabasePath finding no logging.mdb, are swallowed
                // so a missing database does not stop the other destinations.
                try
                {
                    writeToLogDatabase(
                        rawMessage,
                        level,
                        type,
                        ex
                    );
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Counts today's rows for the same binary, source file and line, and how many of them have
        /// a communication row; returns true only when more than maxErrorCount occurred and none is
        /// queued. With maxErrorCount 5, 6 rows and 0 sent gives true, 6 rows and 1 sent gives
        /// false, and 5 rows gives false.
        /// </summary>
        protected static bool hasReachedMaxDuplicates(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
            // The window runs from today's date to tomorrow's in local time and is written into
            // the query as Access #...# date literals.
            string nowDay = DateTime.Now.ToString("yyyy-MM-dd");
            string tomorrowDay = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");

            string binaryName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
            // For a null ex both file and line are empty strings, so all messages without an
            // exception fall into one group.
            string filename = getExceptionFileName(ex);
            string lineNumber = getExceptionLineNumber(ex);

            string query = "select" + "\r\n" +
                            "    count(logID_PK) as `logCount`," + "\r\n" +
                            "    count(logID_FK) as `communicationCount`," + "\r\n" +
                            "    binaryName," + "\r\n" +
                            "    fileName," + "\r\n" +
                            "    lineNumber" + "\r\n" +
                            "from [logging]" + "\r\n" +
                            "left join [communication] on ([logging].logID_PK = [communication].logID_FK)" + "\r\n" +
                            "where ([logging].created between #" + nowDay + "# and #" + tomorrowDay + "# and binaryName = ? and fileName = ? and lineNumber = ?) " + "\r\n" +
                            "group by binaryName, fileName, lineNumber";

            // The three values bind to the ? markers by position: binaryName, fileName,
            // lineNumber.
            List<Dictionary<string, string>> selectCommunication = selectFromLogging(query, binaryName, filename, lineNumber);

            // If we havent sent anything then we dont have a problem
            if (selectCommunication.Count == 0)
            {
                // No row means nothing was logged for this source today.
                return false;
            }

            // readValue returns every column as a string, so both aliased counts must be parsed
            // back to ints.
            int numberOfOccurances = int.Parse(selectCommunication[0]["logCount"]);
            int numberAlreadySent = int.Parse(selectCommunication[0]["communicationCount"]);

            return (numberOfOccurances > maxErrorCount && numberAlreadySent == 0);        
        }

        /// <summary>
        /// Writes the logging row and a status-0 communication row pointing at it, then starts the
        /// background sender that picks that row up; returns the communication id, not the log id.
        /// </summary>
        protected static string writeCommunicationToDatabase(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
            // Write the error to the databaseLogging
            string logId = writeToLogDatabase(message, level, type, ex);

            // Add to queue that needs to be sent
            string messageQuery = "insert into communication (communicationID_PK, logID_FK, status) values (null, ?, 0);";
            string messageId = insertToLogging(messageQuery, logId);

            sendCommunicationToServer();
            return messageId;
        }

        protected static void sendToLoggingServer(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
            // Turns the enums into display names and takes file, line and method from ex; without
            // an exception those three and the exception text are empty strings.
            sendToLoggingServer(message,
                getErrorLevelString(level),
                getErrorTypeString(type),
                getExceptionFileName(ex),
                getExceptionLineNumber(ex),
                getExceptionMethodName(ex),
                ex != null ? escapeString(ex.ToString()) : "");
        }

        protected static void sendToLoggingServer(string message, string level, string type, string fileName, string lineNumber, string exceptionMethod, string escapedExceptionString)
        {
            // An early return drops only the server copy of a nested message; the other
            // destinations in writeMessage are unaffected.
            if (sendingToLoggingServer) return;
            sendingToLoggingServer = true;

            // Attempt to send it to the logging service
            try
            {
                // The URL is read from config on every call; the fallback applies when the Debug
                // domain has no loggingServer key.
                String url = Config.get("Debug", "loggingServer", "http://logging.example/index.php");

                // These keys are the form field names the server receives.
                Dictionary<string, string> sendInformation = new Dictionary<string, string>();
                sendInformation.Add("action", "log");
                sendInformation.Add("message", message);
                sendInformation.Add("level", level);
                sendInformation.Add("type", type);
                sendInformation.Add("fileName", fileName);
                sendInformation.Add("lineNumber", lineNumber);
                sendInformation.Add("exceptionMethod", exceptionMethod);
                sendInformation.Add("escapedExceptionString", escapedExceptionString);

                // A failed post is caught and dropped below; finally clears the guard even then,
                // so the next message on this thread can post again.
                Network.post(url, sendInformation);
            } catch (Exception)
            {

            }
            finally
            {
                sendingToLoggingServer = false;
            }

        }

        /// <summary>
        /// Looks first next to the entry assembly, then in a subfolder named by
        /// Application/versionDirectory (default "programs"), e.g. &lt;exeDir&gt;/logging.mdb, then
        /// &lt;exeDir&gt;/programs/logging.mdb. Throws when neither exists, so every database
        /// helper throws too.
        /// </summary>
        protected static string getDatabasePath()
        {
            string filename = "logging.mdb";
            string rootFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar;
            string devPath = rootFolder + filename;

            // Return the local file help they must be running a development version of one of the forms, or using install path
            if (File.Exists(devPath))
            {
                return devPath;
            }

            // Look in other folders
            string installPath = rootFolder + Config.get("Application", "versionDirectory", "programs") + Path.DirectorySeparatorChar + filename;
            if (File.Exists(installPath)) {
                return installPath;
            }

            throw new Exception("Failed to located database");
        }

        /// <summary>
        /// Turns line breaks into the two-character text \r and \n and backslash-escapes both kinds
        /// of quote, so a multi-line stack trace becomes one line; existing backslashes are not
        /// doubled.
        /// </summary>
        protected static string escapeString(string message)
        {
            message = message.Replace("\r", "\\r");
            message = message.Replace("\n", "\\n");
            message = message.Replace("'", "\\'");
            message = message.Replace("\"", "\\\"");
            return message;
        }

        protected static StackFrame getStackFrame(Exception ex)
        {
            // Passing true asks for file and line information, which exists only when debug
            // symbols are available.
            StackTrace stackTrace = new StackTrace(ex, true);
            return stackTrace.GetFrame(0);
        }

        protected static string getExceptionFileName(Exception ex)
        {
            if (ex == null)
            {
                return "";
            }

            StackFrame frame = getStackFrame(ex);
            string file = frame.GetFileName();

            if (file != null)
            {
                return file;
            } else {
                // Without symbols the file is unknown; "Offset" marks that getExceptionLineNumber
                // gave an IL offset instead of a line.
                return "Offset";
            }
            
        }

        protected static string getExceptionLineNumber(Exception ex)
        {
            if (ex == null)
            {
                return "";
            }

            StackFrame frame = getStackFrame(ex);
            int lineNumber = frame.GetFileLineNumber();

            if (lineNumber != 0)
            {
                return lineNumber.ToString();
            } else {
                return frame.GetILOffset().ToString();
            }

            
        }

        protected static string getExceptionMethodName(Exception ex)
        {
            if (ex == null)
            {
                return "";
            }

            // Built without file information because only the method name is needed; frame 0 is
            // the same frame the file and line come from.
            StackTrace st = new StackTrace(ex);                      
            return st.GetFrame(0).GetMethod().Name;
        }

        /// <summary>
        /// Builds the nine values in the INSERT's column order and returns the new logID_PK as
        /// text. created is written as a yyyy-MM-dd HH:mm:ss string, the same format readValue uses
        /// for DateTime columns.
        /// </summary>
        protected static string writeToLogDatabase(string message, ErrorLevel level, ErrorType type, Exception ex )
        {
            string binaryName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
            string errorLevel = getErrorLevelString(level);
            string datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string errorType = getErrorTypeString(type);
            string squashedMessage = escapeString(message);
            string exceptionFileName = getExceptionFileName(ex);
            string exceptionLineNumber = getExceptionLineNumber(ex);
            string exceptionMethod = getExceptionMethodName(ex);
            string exceptionString = "";

            if (ex != null)
            {   
                exceptionString = escapeString(ex.ToString());
            }

            string query = "INSERT INTO logging (binaryName, errorLevel, created, message, errorType, fileName, lineNumber, methodName, exceptionString) \r\n" +
                           "                                    VALUES \r\n" +
                           "                                (?, ?, ?, ?, ?, ?, ?, ?, ?)";

            return insertToLogging(query, binaryName, errorLevel, datetime, squashedMessage, errorType, exceptionFileName, exceptionLineNumber, exceptionMethod, exceptionString);
        }

        /// <summary>
        /// Parameters are unnamed because OLE DB binds them by position to the ? markers; a null
        /// value becomes DBNull so the column stores NULL.
        /// </summary>
        protected static void addParameters(IDbCommand cmd, string[] values)
        {
            if (values == null)
            {
                return;
            }

            foreach (string value in values)
            {
                IDbDataParameter parameter = cmd.CreateParameter();
                parameter.Value = (object)value ?? DBNull.Value;
                cmd.Parameters.Add(parameter);
            }
        }

        protected static string insertToLogging(string query)
        {
            // An empty array means a query without markers gets no parameters.
            return insertToLogging(query, new string[0]);
        }

        protected static string insertToLogging(string query, params string[] values)
        {
            // Each call opens and closes its own connection to the Jet database found by
            // getDatabasePath.
            string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + getDatabasePath() + ";";
            System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(connectionString);
            conn.Open();

            System.Data.IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;
            addParameters(cmd, values);
            cmd.ExecuteNonQuery();
            // @@IDENTITY is read on the same connection right after the insert, because it reports
            // the last identity that connection created; the parameters are cleared since this
            // query has no markers.
            cmd.CommandText = "SELECT @@IDENTITY";
            cmd.Parameters.Clear();
            int id = Convert.ToInt32(cmd.ExecuteScalar());
            conn.Close();

            return id.ToString();
        }

        /// <summary>
        /// Every column becomes a string: NULL gives "", int and string are read directly, DateTime
        /// uses yyyy-MM-dd HH:mm:ss and any other type uses ToString.
        /// </summary>
        protected static string readValue(IDataReader dataReader, int i)
        {
            // If it is a NULL DB value, just return nothing
            if (dataReader.IsDBNull(i))
            {
                return "";
            }

            // Read the correct value from the data source
            Type fieldType = dataReader.GetFieldType(i);
            if (fieldType == typeof(int))
            {
                return dataReader.GetInt32(i).ToString();
            }
            else if (fieldType == typeof(string))
            {
                return dataReader.GetString(i);
            }
            else if (fieldType == typeof(DateTime))
            {
                return dataReader.GetDateTime(i).ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                return dataReader.GetValue(i).ToString();
            }
        }

        protected static List<Dictionary<string, string>> selectFromLogging(string query)
        {
            return selectFromLogging(query, new string[0]);
        }

        protected static List<Dictionary<string, string>> selectFromLogging(string query, params string[] values)
        {
            List<Dictionary<string, string>> output = new List<Dictionary<string, string>>();

            string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + getDatabasePath() + ";";
            System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection(connectionString);
            conn.Open();

            System.Data.IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;
            addParameters(cmd, values);
            IDataReader dataReader = cmd.ExecuteReader();                
                

            while(dataReader.Read())
            {
                // Add the message
                Dictionary<string, string> message = new Dictionary<string, string>();

                for (int i = 0; i < dataReader.FieldCount; i++)
                {
                    string pair = readValue(dataReader, i);
                    // One dictionary per row, keyed by column name; two columns with the same name
                    // would make Add throw.
                    message.Add(dataReader.GetName(i), pair);
                }

                output.Add(message);
            }

            // The reader is closed before the connection, and the whole result is held in memory
            // when returned.
            dataReader.Close();
            conn.Close();
            return output;
        }

        /// <summary>
        /// FatalError and Information map to the short names "Fatal" and "Info"; a level not listed
        /// gives an empty string, which generateMessageLine still prefixes with " : ".
        /// </summary>
        protected static string getErrorLevelString(ErrorLevel level)
        {
            switch (level)
            {
                case ErrorLevel.Notice:
                    return "Notice";
                case ErrorLevel.Warning:
                    return "Warning";
                case ErrorLevel.Error:
                    return "Error";
                case ErrorLevel.FatalError:
                    return "Fatal";
                case ErrorLevel.Information:
                    return "Info";

                case ErrorLevel.SelectQuery:
                    return "SelectQuery";
                case ErrorLevel.ModifyQuery:
                    return "ModifyQuery";
            }

            return "";
        }

        protected static string getTimeStamp()
        {
            // Reads the current static format, so a value loaded by setup applies to every later
            // message.
            return DateTime.Now.ToString(timestampFormat);
        }

        /// <summary>
        /// The config lookup runs on every call; with alwaysLogModifyQueries true, its default, a
        /// ModifyQuery is written even when its bit is clear in errorLevel.
        /// </summary>
        public static void write(string rawMessage, ErrorLevel level, ErrorType type, Exception ex)
        {
            // Check for it being a modify query and if user wants modify queries to always be logged
            if (Config.get("Debug", "alwaysLogModifyQueries", true) && level == ErrorLevel.ModifyQuery)
            {
                writeMessage(rawMessage, level, type, ex);
            } else if ((errorLevel & (int) level) > 0 )
            {
                writeMessage(rawMessage, level, type, ex);
            }
        }

        public static void write(string rawMessage, ErrorLevel level, ErrorType type)
        {
            // The shorter overloads fill in Notice for a missing level, Unknown for a missing type
            // and null for a missing exception.
            write(rawMessage, level, type, null);
        }

        public static void write(string message, ErrorType type)
        {
            write(message, ErrorLevel.Notice, type);
        }

        public static void write(string message, ErrorLevel level)
        {
            write(message, level, ErrorType.Unknown);
        }

        public static void write(string message)
        {
            write(message, ErrorLevel.Notice, ErrorType.Unknown);
        }

        public static void write(string message, ErrorType type, Exception ex)
        {
            write(message, ErrorLevel.Notice, type, ex);
        }

        public static void write(string message, ErrorLevel level, Exception ex)
        {
            write(message, level, ErrorType.Unknown, ex);
        }
   
        public static void write(string message, Exception ex)
        {
            write(message, ErrorLevel.Notice, ErrorType.Unknown, ex);
        }
  
        public static void writeLine(string message, ErrorLevel level, ErrorType type)
        {
            // The writeLine variants append Environment.NewLine and otherwise match the write
            // overload with the same arguments.
            write(message+Environment.NewLine, level, type);
        }

        public static void writeLine(string message, ErrorLevel level)
        {
            write(message + Environment.NewLine, level, ErrorType.Unknown);
        }

        public static void writeLine(string message, ErrorType type)
        {
            write(message + Environment.NewLine, ErrorLevel.Notice, type);
        }

        public static void writeLine(string message)
        {
            write(message + Environment.NewLine, ErrorLevel.Notice, ErrorType.Unknown);
        }

        public static void writeLine(string message, ErrorLevel level, ErrorType type, Exception ex)
        {
            write(message+Environment.NewLine, level, type, ex);
        }

        public static void writeLine(string message, ErrorLevel level, Exception ex)
        {
            write(message + Environment.NewLine, level, ErrorType.Unknown, ex);
        }

        public static void writeLine(string message, ErrorType type, Exception ex)
        {
            write(message + Environment.NewLine, ErrorLevel.Notice, type, ex);
        }

        public static void writeLine(string message, Exception ex)
        {
            write(message + Environment.NewLine, ErrorLevel.Notice, ErrorType.Unknown, ex);
        }
    }
}
