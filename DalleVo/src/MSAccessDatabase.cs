/*
 * Reaches database files through OLE DB, picking the Jet 4.0 provider for .mdb files and ACE 12.0
 * for .accdb by file extension. The password and file path come from the "MSAccess" config
 * section, from a numbered connection group or from constructor arguments. Queries go through the
 * BaseDatabase methods, each opening its own connection via getConnection. Table and column layout
 * is read once from the provider's Columns schema into the schema cache, which getTableNames and
 * getColumns fill on first use and then serve from memory. Inserts read back @@identity on the
 * same connection to return the new row's id.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using SyriRel;

using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;


namespace DalleVo
{
    public class MSAccessDatabase : BaseDatabase, IDatabase
    {
        /// <summary>
        /// A null password adds no Password entry to the connection string; an empty string still
        /// adds "Password=;".
        /// </summary>
        protected string password = null;
        /// <summary>
        /// Only the extension of this path chooses the provider in getConnection.
        /// </summary>
        protected string database = "test.mdb";

        /// <summary>
        /// Maps each table name to its columns. It stays null until buildSchema first runs, and
        /// this class never resets it, so tables created afterwards do not show up.
        /// </summary>
        protected Dictionary<string, List<DatabaseColumn>> schema = null;

        public MSAccessDatabase()
        {
            // optional arguments.
            password = Config.get("MSAccess", "password", password);
            // Config.get receives the current field value as its fallback, so keys missing from
            // config keep the defaults above.
            database = Config.get("MSAccess", "database", database);
        }

        public MSAccessDatabase(string database)
        {
            // optional arguments.
            password = Config.get("MSAccess", "password", password);
            // The explicit path replaces the configured one, while the password still comes from
            // config.
            this.database = database;
        }

        public MSAccessDatabase(int connectionId)
        {
            // Fills the fields from the numbered config group. The two-argument form then
            // overrides the file path.
            setupUsingConnectionId(connectionId);
        }

        public MSAccessDatabase(int connectionId, string database)
        {
            setupUsingConnectionId(connectionId);
            this.database = database;
        }

        public MSAccessDatabase(string password, string database)
        {
            this.password = password;
            this.database = database;
        }

        protected void setupUsingConnectionId(int connectionId)
        {
            // load connection information for this selection
            string groupName = "connection" + connectionId.ToString();
            // For connectionId 2 the key is "connection2" under "MSAccess". Its value is the name
            // of another config section, which supplies password and database. A missing key stops
            // construction with an exception.
            if (!Config.has("MSAccess", groupName))
            {
                Debug.writeLine("Code attempting to configure based upon connection id '" + connectionId.ToString() + "' which doesnt exist in config.", SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database);
                throw new Exception("Fatal Error: Cannot configure database");
            }

            // load the selection information.
            string connectionSettings = Config.get("MSAccess", groupName, "");
            // Keys absent from that section keep the values the fields already hold.
            password = Config.get(connectionSettings, "password", password);
            database = Config.get(connectionSettings, "database", database);
        }

        private void logConnectionSettings()
        {
            Debug.writeLine("Setting up MSAccess database connection", SyriRel.ErrorLevel.Information);
            Debug.writeLine("Database: " + database, SyriRel.ErrorLevel.Information);
            // The password is masked in the log.
            Debug.writeLine("Credentials: ****", SyriRel.ErrorLevel.Information);
        }

        protected override IDbConnection getConnection()
        {
            System.Data.OleDb.OleDbConnection connect = null;
            try
            {
                // FileInfo only supplies the extension, lower-cased so that "DATA.MDB" also
                // matches; for example "shop.accdb" selects the ACE provider string.
                FileInfo fileInfo = new FileInfo(database);
                string connectionString = "";
                if (fileInfo.Extension.ToLower() == ".mdb")
                    connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database + ";";
                else if (fileInfo.Extension.ToLower() == ".accdb")
                    connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + database + ";";
                else
                    connectionString = "";

                // Any other extension leaves the string without a Provider, so the connection
                // cannot be opened and the catch below reports it. The password is appended
                // without quoting, so it must not contain ';'.
                if (password != null)
                    connectionString +="Password=" + password + ";";



                connect = new OleDbConnection(connectionString);
                // The caller gets an already open connection and must close it.
                connect.Open();
            }
            catch (Exception ex)
            {
                SyriRel.Debug.writeLine("Failed opening MSAccess connection (" + database + " ****) ", SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                throw new Exception("Failed opening Mysql Database: " + ex.ToString());
            }

            return connect;
        }


        public override Object[] clean(Object[] arguments)
        {
            // Doubles single and double quotes in each string so it can sit inside a quoted SQL
            // literal; for example it's becomes it''s. Other values pass through untouched.
            // Elements are matched by exact type, and a null element throws at GetType.
            List<Object> finalArguments = new List<Object>();
            foreach (Object argument in arguments)
            {
                // only clean strings
                if (argument.GetType() == typeof(string))
                {
                    string text = (string)argument;
                    string escapedText = text.Replace("'", "''");
                    escapedText = escapedText.Replace("\"", "\"\"");
                    finalArguments.Add(escapedText);
                }
                else
                {
                    finalArguments.Add(argument);
                }
            }

            // Returns a new array and leaves the caller's array as it was.
            return finalArguments.ToArray();
        }

        public override Dictionary<string,string> getJSONConnectionDetails()
        {
            // Type: access
            // Database: database-name

            Dictionary<string, string> output = new Dictionary<string, string>();
            // The map carries the password in plain text, or null if none was set.
            output.Add("type", "access");
            output.Add("password", password);
            output.Add("database", database);
            return output;
        }

        protected DatabaseColumn.ColumnType getColumnType(string accessType)
        {
            // Maps the OLE DB DATA_TYPE code, received as its decimal text, onto the library's
            // column types. Several codes share one type; for example "2" and "3" both become
            // COLUMNTYPE_INTEGER. A code not listed throws, and that aborts buildSchema.
            switch(accessType)
            { 
                case "2":// DBTYPE_I2 	A two-byte signed integer.  
                    return DatabaseColumn.ColumnType.COLUMNTYPE_INTEGER;

                case "3"://DBTYPE_I4 	A four-byte signed integer.  
                    return DatabaseColumn.ColumnType.COLUMNTYPE_INTEGER;

                case "4"://DBTYPE_R4 	A single-precision floating-point value.  
                    return DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL;
                    
                case "5"://DBTYPE_R8 	A double-precision floating-point value.  
                    return DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL;
                    
                case "6"://DBTYPE_CY 	A currency value. Currency is a fixed-point number with four digits to the right of the decimal point. It is stored in an eight-byte signed integer scaled by 10,000.  
                    return DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL;
                    
                case "7"://DBTYPE_DATE 	A date value. A DBTYPE_DATE is encoded as a double, where the whole part of the double is the number of days since the base date (December 30, 1899), and the fractional part of the double is the fractional part of a day.  
                    return DatabaseColumn.ColumnType.COLUMNTYPE_DATE;
                    
                case "11":// DBTYPE_BOOL 	A Boolean value.  
                    return DatabaseColumn.ColumnType.COLUMNTYPE_BOOLEAN;
                    
                case "130":// DBTYPE_WSTR 	A null-terminated Unicode character string.  
                    return DatabaseColumn.ColumnType.COLUMNTYPE_STRING;

                default:
                    throw new Exception("Unknown access type '" + accessType + "'");
            }
        }


        void buildSchema()
        {
            // Returns at once when the cache already exists, so the schema is read only on the
            // first call.
            if (schema != null) return;

            // open an OleDb connection for its schema
            OleDbConnection connection = (OleDbConnection)getConnection();

            // https://msdn.microsoft.com/en-us/library/system.data.oledb.oledbconnection.getschema.aspx
            // OleDbSchemaGuid.Columns
            //
            // TABLE_CATALOG
            // TABLE_SCHEMA
            // TABLE_NAME
            // COLUMN_NAME
            // COLUMN_GUID
            // COLUMN_PROPID
            // ORDINAL_POSITION
            // COLUMN_HASDEFAULT
            // COLUMN_DEFAULT
            // COLUMN_FLAGS
            // IS_NULLABLE
            // COLUMN_NULLABLE
            // DATA_TYPE
            // TYPE_GUID
            // CHARACTER_MAXIMUM_LENGTH
            // CHARACTER_OCTET_LENGTH
            // NUMERIC_PRECISION
            // NUMERIC_SCALE
            // NUMERIC_SCALE

            DataTable schemaTable = connection.GetSchema("Columns");
            // GetSchema returns a DataTable held fully in memory, so the connection can be closed
            // before the rows are walked.
            connection.Close();
            //
            // since this is numerical there is no documentation.
            int TABLE_NAME = -1;
            int COLUMN_NAME = -1;
            int DATA_TYPE = -1;
            int ORDINAL_POSITION = -1;
            // Finds the position of each needed field by name in the schema table. The loop stops
            // early once all four are known.
            for (int i = 0; i < schemaTable.Columns.Count; i++)
            {
                DataColumn column = schemaTable.Columns[i];
                if (column.ColumnName == "TABLE_NAME") TABLE_NAME = i;
                if (column.ColumnName == "COLUMN_NAME") COLUMN_NAME = i;
                if (column.ColumnName == "DATA_TYPE") DATA_TYPE = i;
                if (column.ColumnName == "ORDINAL_POSITION") ORDINAL_POSITION = i;

                if (TABLE_NAME != -1 && COLUMN_NAME != -1 && DATA_TYPE != -1 && ORDINAL_POSITION != -1)
                {
                    // quick exit
                    break;
                }
            }

            schema = new Dictionary<string, List<DatabaseColumn>>();

            List<DatabaseColumn> allColumns = new List<DatabaseColumn>();

            foreach (DataRow row in schemaTable.Rows)
            {
                // Tables whose names start with MSys are the file's system tables and are skipped.
                string table = row[TABLE_NAME].ToString();

                // skip internal stuff
                if (table.StartsWith("MSys")) continue;

                // Column names are stored trimmed of surrounding spaces.
                string column = row[COLUMN_NAME].ToString().Trim();
                string typeString = row[DATA_TYPE].ToString();

                // The numeric type code arrives as text, such as "130", and getColumnType converts
                // it.
                DatabaseColumn.ColumnType type = getColumnType(typeString);

                // ORDINAL_POSITION is the column's position within its table. It is parsed to int
                // and kept on the DatabaseColumn.
                string orderString = row[ORDINAL_POSITION].ToString();

                // add a new entry for this table if its not already there
                if (!(schema.ContainsKey(table)))
                    schema.Add(table, new List<DatabaseColumn>());

                // add the column and type.
                schema[table].Add(new DatabaseColumn(column, type, int.Parse(orderString)));
            }

            // sort them all.
            foreach(string table in schema.Keys)
            {
                // List.Sort uses the new DatabaseColumn as its IComparer, so each table's column
                // order comes from DatabaseColumn's comparison logic.
                schema[table].Sort(new DatabaseColumn("",DatabaseColumn.ColumnType.COLUMNTYPE_BOOLEAN,0));
            }
        }

        public override List<String> getTableNames()
        {
            buildSchema();
            // Names come straight from the cache keys, so their order is the dictionary's
            // enumeration order, not a sorted one.
            return schema.Keys.ToList();
        }

        public override List<DatabaseColumn> getColumns(string tableName)
        {
            buildSchema();
            // Lookup uses the dictionary's default, case-sensitive comparison. A known table
            // returns the cached list itself, so changes a caller makes to it stay in the cache;
            // an unknown table gets a new empty list.
            if (schema.ContainsKey(tableName))
                return schema[tableName] ;
            else
                return new List<DatabaseColumn>();
        }

        /// <summary>
        ///  performs an insert operation, including last insert id
        /// </summary>
        /// <returns></returns>
        protected override int insert(string query, bool isInsert)
        {
            SyriRel.Debug.writeLine(query, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);

            int result = 0;
            IDbConnection dbcon = getConnection();
            try
            {
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                result = dbcmd.ExecuteNonQuery();
                // For an insert, the new row's id replaces the affected-row count. @@identity is
                // queried on the same command and the still-open connection, because it reports
                // the last identity generated on that connection.
                if (isInsert)
                {
                    dbcmd.CommandText = "select @@identity";
                    result = (int)dbcmd.ExecuteScalar();
                }
                dbcon.Close();
            }
            catch (Exception ex)
            {
                Debug.writeLine("Database failed executing query '" + query, SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                dbcon.Close();
                throw new Exception("Failed Executing query: " + ex.ToString());
            }

            return result;
        }


        /// <summary>
        ///  performs an update operation, including last insert id
        /// </summary>
        /// <returns></returns>
        public new int update(string query)
        {
            // base.insert calls BaseDatabase's version directly and bypasses the override above,
            // so updates and deletes run a plain ExecuteNonQuery and return the affected-row
            // count.
            return base.insert(query, false);
        }

        public new int delete(string query)
        {
            return base.insert(query, false);
        }
    }
}
