/*
 * Connects to SQL Server through SqlClient with SQL login credentials. Server, user, password and
 * database come from the "Mssql" config section or from constructor arguments, and the chosen
 * settings are logged with the password masked. Queries run through the BaseDatabase methods. The
 * insert override returns the identity value the insert generated instead of the affected-row
 * count.
 */
using System;

using SyriRel;

using System.Data;
using System.Data.SqlClient;

namespace DalleVo
{
    public class MsSqlDatabase : BaseDatabase, IDatabase
    {
        /// <summary>
        /// Fallback values, passed as the default to Config.get by the constructors that read
        /// config.
        /// </summary>
        protected string server = ".\\SQLEXPRESS";
        protected string username = "CQUSER";
        protected string password = "YOUR_PASSWORD";
        protected string database = "";

        public MsSqlDatabase()
        {
            // optional arguments.
            server = Config.get("Mssql", "server", server);
            username = Config.get("Mssql", "username", username);
            password = Config.get("Mssql", "password", password);
            database = Config.get("Mssql", "database", database);

            logConnectionSettings();
        }

        public MsSqlDatabase(string database)
        {
            // optional arguments.
            server = Config.get("Mssql", "server", server);
            username = Config.get("Mssql", "username", username);
            password = Config.get("Mssql", "password", password);
            // Only the database name comes from the argument; server and credentials come from
            // config.
            this.database = database;

            logConnectionSettings();
        }

        public MsSqlDatabase(string username, string password, string database)
        {
            // The server still comes from config, while credentials and database come from the
            // caller.
            server = Config.get("Mssql", "server", server);
            this.username = username;
            this.password = password;
            this.database = database;

            logConnectionSettings();
        }

        public MsSqlDatabase(string server, string username, string password, string database)
        {
            this.server = server;
            this.username = username;
            this.password = password;
            this.database = database;

            logConnectionSettings();
        }

        private void logConnectionSettings()
        {
            Debug.writeLine("Setting up MsSql database connection", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Server: " + server, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Credentials: " + username + "@****", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Database: " + database, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
        }

        protected override IDbConnection getConnection()
        {
            System.Data.SqlClient.SqlConnection connect = null;
            try
            {
                // The builder quotes each value as needed, so a password containing ';' or quotes
                // stays intact.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = server;
                // With no database name, InitialCatalog is left unset and the login's default
                // database is used.
                if (!string.IsNullOrEmpty(database))
                    builder.InitialCatalog = database;
                builder.UserID = username;
                builder.Password = password;
                string connectionString = builder.ToString();

                connect = new SqlConnection(connectionString);
                connect.Open();
            }
            catch (Exception ex)
            {
                SyriRel.Debug.writeLine("Failed opening Mssql connection (" + server + " " + username + "@**** " + database + ") ", SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                throw new Exception("Failed opening Mssql Database" + ex.ToString());
            }

            return connect;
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
                // Example: "INSERT INTO t (a) VALUES (1)" is sent as "INSERT INTO t (a) VALUES
                // (1);SELECT SCOPE_IDENTITY()". The INSERT yields no result set, so ExecuteScalar
                // returns the SELECT's value, for example 42.
                if (isInsert)
                {
                    // the identity must be read in the same batch as the insert
                    dbcmd.CommandText = query + ";SELECT SCOPE_IDENTITY()";
                    object identity = dbcmd.ExecuteScalar();
                    // SCOPE_IDENTITY yields NULL when the statement generated no identity; that
                    // arrives as DBNull and maps to 0. Otherwise the numeric value is converted to
                    // int.
                    result = (identity == null || identity is DBNull) ? 0 : Convert.ToInt32(identity);
                }
                else
                {
                    // Updates and deletes return the affected-row count.
                    result = dbcmd.ExecuteNonQuery();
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
            // Calls BaseDatabase's insert directly. For non-inserts that matches the else branch
            // of the override above and returns the affected-row count.
            return base.insert(query, false);
        }

        public new int delete(string query)
        {
            return base.insert(query, false);
        }
    }
}
