/*
 * Connects to MySQL through the MySql.Data connector. Host, port, credentials and database come
 * from the "Mysql" config section, a numbered connection group or constructor arguments. As in
 * BaseDatabase, each query opens a new connection and closes it afterwards. clean
 * backslash-escapes string arguments for SQL text, insert returns the id generated for a new row,
 * and dropTable and createTable build DDL from DatabaseColumn lists using backtick-quoted names
 * and a fixed type mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SyriRel;

using System.Data;
using MySql.Data.MySqlClient;

namespace DalleVo
{
    public class MysqlDatabase : BaseDatabase, IDatabase
    {
        protected string server = "localhost";
        /// <summary>
        /// UInt16 keeps the port within 0 to 65535.
        /// </summary>
        protected UInt16 port = 3306;
        protected string username = "root";
        protected string password = "YOUR_PASSWORD";
        protected string database = "";

        public MysqlDatabase(string database)
        {
            // optional arguments.
            server = Config.get("Mysql", "server", server);
            // Config.get gets each current value as its fallback, so missing keys keep the field
            // defaults. The argument then replaces the configured database.
            port = Config.get("Mysql", "port", port);
            username = Config.get("Mysql", "username", username);
            password = Config.get("Mysql", "password", password);
            this.database = database;

            logConnectionSettings();
        }

        public MysqlDatabase()
        {
            server = Config.get("Mysql", "server", server);
            port = Config.get("Mysql", "port", port);
            username = Config.get("Mysql", "username", username);
            password = Config.get("Mysql", "password", password);
            database = Config.get("Mysql", "database", database);

            logConnectionSettings();
        }

        public MysqlDatabase(int connectionId)
        {
            // Settings come only from the numbered group, falling back to the field defaults.
            setupUsingConnectionId(connectionId);
            logConnectionSettings();
        }

        public MysqlDatabase(int connectionId, string database)
        {
            setupUsingConnectionId(connectionId);
            // The explicit database replaces the group's value. It is set before logging, so the
            // log shows it.
            this.database = database;
            logConnectionSettings();
        }


        public MysqlDatabase(string username, string password, string database)
        {
            // Host and port still come from config; credentials and database come from the caller.
            server = Config.get("Mysql", "server", server);
            port = Config.get("Mysql", "port", port);
            this.username = username;
            this.password = password;
            this.database = database;

            logConnectionSettings();
        }

        public MysqlDatabase(string server, UInt16 port, string username, string password, string database)
        {
            this.server = server;
            this.port = port;
            this.username = username;
            this.password = password;
            this.database = database;

            logConnectionSettings();
        }


        protected void setupUsingConnectionId(int connectionId)
        {
            // load connection information for this selection
            string groupName = "connection" + connectionId.ToString();
            // For connectionId 3 the key "connection3" must exist under "Mysql", or construction
            // fails with an exception. Its value names another config section that holds the five
            // settings listed below.
            if (!Config.has("Mysql", groupName))
            {
                Debug.writeLine("Code attempting to configure based upon connection id '" + connectionId.ToString() + "' which doesnt exist in config.", SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database);
                throw new Exception("Fatal Error: Cannot configure database");
            }

            // load the selection information.
            // server
            // port
            // username
            // password
            // database
            string connectionSettings = Config.get("Mysql", groupName, "");
            // Each key missing from that section keeps the value the field already has.
            server = Config.get(connectionSettings, "server", server);
            port = Config.get(connectionSettings, "port", port);
            username = Config.get(connectionSettings, "username", username);
            password = Config.get(connectionSettings, "password", password);
            database = Config.get(connectionSettings, "database", database);
        }

        private void logConnectionSettings()
        {
            Debug.writeLine("Setting up MySql database connection", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Server: " + server + ":" + port.ToString(), SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Credentials: " + username + "@****", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Database: " + database, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
        }

        protected override IDbConnection getConnection()
        {
            MySqlConnection connect = null;
            try
            {
                MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
                builder.Server = server;
                // The builder quotes values as needed, so a password containing ';' does not break
                // the connection string.
                builder.Port = port;
                builder.Database = database;
                builder.UserID = username;
                builder.Password = password;
                string connectionString = builder.ToString();

                connect = new MySqlConnection(connectionString);
                // The connection is returned open; the BaseDatabase methods close it.
                connect.Open();
            }
            catch (Exception ex)
            {
                SyriRel.Debug.writeLine("Failed opening Mysql connection (" + server + ":" + port.ToString() + " " + username + "@**** " + database + ") ", SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                throw new Exception("Failed opening Mysql Database" + ex.ToString());
            }

            return connect;
        }

        public override Object[] clean(Object[] arguments)
        {
            // Prepares strings for single- or double-quoted MySQL literals. Null elements and
            // non-strings pass through unchanged, and the result is a new array.
            List<Object> finalArguments = new List<Object>();
            foreach (Object argument in arguments)
            {
                // only clean strings
                if (argument != null && argument.GetType() == typeof(string))
                {
                    string text = (string)argument;
                    // Backslashes must be doubled first; otherwise the backslashes added in front
                    // of quotes would be doubled too. Example: a\b becomes a\\b, and it's becomes
                    // it\'s.
                    string escapedText = text.Replace("\\", "\\\\");
                    escapedText = escapedText.Replace("'", "\\'");
                    escapedText = escapedText.Replace("\"", "\\\"");
                    finalArguments.Add(escapedText);
                }
                else
                {
                    finalArguments.Add(argument);
                }
            }

            return finalArguments.ToArray() ;
        }

        /// <summary>
        ///  performs an insert operation, including last insert id
        /// </summary>
        /// <returns></returns>
        protected override int insert(string query, bool isInsert)
        {
            SyriRel.Debug.writeLine("Running Insert query '" + query + "' ", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database) ;

            int result = 0;
            // dropTable and createTable also reach this method, through update.
            IDbConnection dbcon = getConnection();
            try
            {
                // create the command
                MySqlCommand command = (MySqlCommand)dbcon.CreateCommand();

                // add the query text.
                command.CommandText = query;

                // execute
                result = command.ExecuteNonQuery();

                // an insert returns the new row's id, the others the rows they changed
                if (isInsert) result = (int)command.LastInsertedId;

                // disconnect
                dbcon.Close();
            }
            catch (Exception ex)
            {
                Debug.writeLine("Database failed executing query '" + query + "' ", SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                dbcon.Close();
                throw new Exception("Failed Executing query: " + ex.ToString());
            }

            return result;
        }

        public override Dictionary<string, string> getJSONConnectionDetails()
        {
            // Type: mysql
            // Credentials: username@password
            // Database: database-name
            // Port #port.ToString()
            // Server: server
            Dictionary<string, string> output = new Dictionary<string, string>();
            // The map carries the password in plain text. The port is written as decimal text, for
            // example "3306".
            output.Add("type", "mysql");
            output.Add("username", username);
            output.Add("password", password);
            output.Add("database", database);
            output.Add("server", server);
            output.Add("port", port.ToString());
            return output;
        }

        private string getMysqlType(DatabaseColumn.ColumnType columnType)
        {
            // Fixed mapping onto MySQL column types. DECIMAL(8,4) allows 4 digits before and 4
            // after the point, so the largest value is 9999.9999, and strings are capped at 255
            // characters. Any other enum value throws.
            switch (columnType)
            {
                case DatabaseColumn.ColumnType.COLUMNTYPE_BOOLEAN: return "TINYINT(1)";
                case DatabaseColumn.ColumnType.COLUMNTYPE_DATE: return "DATE";
                case DatabaseColumn.ColumnType.COLUMNTYPE_DATETIME: return "DATETIME";
                case DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL: return "DECIMAL(8,4)";
                case DatabaseColumn.ColumnType.COLUMNTYPE_INTEGER: return "MEDIUMINT(9)";
                case DatabaseColumn.ColumnType.COLUMNTYPE_STRING: return "VARCHAR(255)";
                case DatabaseColumn.ColumnType.COLUMNTYPE_TIME : return "TIME" ; 
                default: throw new Exception("Unknown type");
            }
        }

        private static string quoteIdentifier(string name)
        {
            // Wraps the name in backticks and doubles any backtick inside it, so the name cannot
            // end the quoted identifier early.
            return "`" + name.Replace("`", "``") + "`";
        }

        public override void dropTable(string tableName)
        {
            // IF EXISTS turns dropping a missing table into a no-op. update sends the statement
            // through the insert override, which returns ExecuteNonQuery's result.
            string query = "DROP TABLE IF EXISTS " + quoteIdentifier(tableName) + ";";
            update(query);
        }


        public override void createTable(string tableName, List<DatabaseColumn> columns) 
        {
            // For table people with columns id (COLUMNTYPE_INTEGER) and name (COLUMNTYPE_STRING),
            // the query is CREATE TABLE with the quoted table name followed by (id MEDIUMINT(9)
            // NULL, name VARCHAR(255) NULL). Each name is in backticks, and a CRLF follows each
            // NULL. An empty column list gives "()", which MySQL rejects, and that surfaces as the
            // exception from insert. A table that already exists also makes the statement fail, so
            // callers replacing a table run dropTable first.
            List<string> columnText = new List<string>();

            foreach (DatabaseColumn column in columns)
            {
                string mysqlType = getMysqlType(column.type);

                // Every created column accepts NULL. An unmapped type throws in getMysqlType
                // before any SQL runs.
                columnText.Add(quoteIdentifier(column.name) + " " + mysqlType + " NULL\r\n");
            }

            // join
            string columnTextFinal = string.Join(",", columnText.ToArray());

            // build the final query
            string query = "CREATE TABLE " + quoteIdentifier(tableName) + " (" + columnTextFinal + ")";

            // perform
            this.update(query);
        }
    }
}
