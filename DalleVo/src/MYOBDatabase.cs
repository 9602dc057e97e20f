/*
 * Opens ODBC connections configured from the "Myob" config section, constructor arguments and the
 * field defaults, with a connection string that also names a host executable and a key file. Each
 * constructor logs the resulting settings with the password masked. Reads use the BaseDatabase
 * query methods unchanged. The insert override runs its write inside an ODBC transaction,
 * committed on success and rolled back on failure.
 */
using System;

using SyriRel;

using System.Data;
using System.Data.Odbc;

namespace DalleVo
{
    public class MYOBDatabase : BaseDatabase, IDatabase
    {
        /// <summary>
        /// Fallback values. Every Config.get call passes the field's current value as its default.
        /// </summary>
        protected string username = "Administrator";
        protected string password = "";
        protected string database = "";
        protected string driver = "MYOAU1001";
        protected string binary = "C:\\Premier19\\Myobp.exe";
        protected string key = "C:\\tmp\\619082807281.key";

        public MYOBDatabase()
        {
            // optional arguments.
            username = Config.get("Myob", "username", username);
            password = Config.get("Myob", "password", password);
            database = Config.get("Myob", "database", database);
            driver = Config.get("Myob", "driver", driver);
            binary = Config.get("Myob", "binary", binary);
            key = Config.get("Myob", "key", key);

            logConnectionSettings();
        }

        public MYOBDatabase(string database)
        {
            // optional arguments.
            username = Config.get("Myob", "username", username);
            password = Config.get("Myob", "password", password);
            driver = Config.get("Myob", "driver", driver);
            binary = Config.get("Myob", "binary", binary);
            key = Config.get("Myob", "key", key);
            // The explicit database name replaces only that setting; the others still come from
            // config.
            this.database = database;

            logConnectionSettings();
        }

        public MYOBDatabase(string username, string password, string database)
        {
            this.username = username;
            this.password = password;
            this.database = database;

            // Credentials and database come from the arguments, but the driver, executable path
            // and key file are still read from config.
            driver = Config.get("Myob", "driver", driver);
            binary = Config.get("Myob", "binary", binary);
            key = Config.get("Myob", "key", key);

            logConnectionSettings();
        }

        private void logConnectionSettings()
        {
            Debug.writeLine("Setting up MsSql database connection", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Credentials: " + username + "@****", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Database: " + database, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Driver: " + driver, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Binary: " + binary, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Key: " + key, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
        }

        protected override IDbConnection getConnection()
        {
            System.Data.Odbc.OdbcConnection connect = null;
            try
            {
                // Each value is inserted without escaping, so a ';' inside one would start another
                // key in the connection string.
                string connectionString = "Driver={" + driver + "}";
                connectionString += ";Database=" + database;
                connectionString += ";TYPE=MYOB;UID=" + username;
                connectionString += ";PWD=" + password;
                connectionString += ";HOST_EXE_PATH=" + binary;
                connectionString += ";KEY=" + key;
                connectionString += ";ACCESS_TYPE=READ_WRITE;DRIVER_COMPLETION=DRIVER_PROMPT;SQL_LOGIN_TIMEOUT=30;";

                connect = new System.Data.Odbc.OdbcConnection(connectionString);
                // The connection is returned already open, and the caller closes it.
                connect.Open();


            }
            catch (Exception ex)
            {
                SyriRel.Debug.writeLine("Failed opening MYOB connection (" + username + "@**** " + database + ") ", SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                throw new Exception("Failed opening MYOB Database" + ex.ToString());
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


            // This local hides the protected field of the same name, so each call has its own
            // transaction.
            IDbTransaction transaction = null;
            IDbConnection dbcon = getConnection();

            try
            {

                transaction = dbcon.BeginTransaction();
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                dbcmd.Transaction = transaction;
                result = dbcmd.ExecuteNonQuery();
                // For an insert, a second statement, "END TRANSACTION", runs inside the same
                // transaction. ExecuteNonQuery's result for that statement replaces the first
                // statement's count.
                if (isInsert)
                {
                    dbcmd = dbcon.CreateCommand();
                    dbcmd.CommandText = "END TRANSACTION"; 
                    dbcmd.Transaction = transaction;
                    result = dbcmd.ExecuteNonQuery();
                }
                transaction.Commit();
                dbcon.Close();
            }
            catch (Exception ex)
            {
                Debug.writeLine("Database failed executing query '" + query, SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                // If BeginTransaction failed, transaction is still null, so a rollback is only
                // tried when one exists. The connection is closed either way.
                if (transaction != null)
                    transaction.Rollback();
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
            // base.insert is BaseDatabase's version, so updates and deletes through this class run
            // without the transaction used by the override above and return the affected-row
            // count.
            return base.insert(query, false);
        }

        public new int delete(string query)
        {
            return base.insert(query, false);
        }
    }
}
