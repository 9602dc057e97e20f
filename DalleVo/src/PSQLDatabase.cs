/*
 * Connects to a database through an ODBC data source name with a user name and password, and
 * escapes string arguments for use inside quoted SQL text. The constructor stores the three
 * settings and logs them with the password masked. getConnection overrides the base class's
 * connection hook, building the connection string from the stored settings and returning the
 * connection already opened, or logging and throwing if opening fails. clean passes each argument
 * through in its original order, changing only strings.
 */
using System;
using System.Collections.Generic;

using SyriRel;

using System.Data;
using System.Data.Odbc;

namespace DalleVo
{
    public class PSQLDatabase : BaseDatabase, IDatabase
    {
        protected string dataSource = "";
        protected string username = "";
        protected string password = "";

        public PSQLDatabase(string dataSource, string username, string password)
        {
            this.dataSource = dataSource;
            this.username = username;
            this.password = password;

            logConnectionSettings();
        }

        private void logConnectionSettings()
        {
            Debug.writeLine("Setting up PSQL database connection", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Data Source: " + dataSource, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
            Debug.writeLine("Credentials: " + username + "@****", SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);
        }

        protected override IDbConnection getConnection()
        {
            System.Data.Odbc.OdbcConnection connect = null;
            try
            {
                // With data source "sales", user "u" and password "p" the string becomes
                // "DSN=sales;UID=u;PWD=p;".
                string connectionString = "DSN=" + dataSource;
                connectionString += ";UID=" + username;
                connectionString += ";PWD=" + password + ";";

                connect = new System.Data.Odbc.OdbcConnection(connectionString);
                connect.Open();
            }
            catch (Exception ex)
            {
                SyriRel.Debug.writeLine("Failed opening PSQL connection (" + username + "@**** " + dataSource + ") ", SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                throw new Exception("Failed opening PSQL Database" + ex.ToString());
            }

            return connect;
        }

        public override Object[] clean(Object[] arguments)
        {
            List<Object> finalArguments = new List<Object>();
            foreach (Object argument in arguments)
            {
                // only clean strings
                if (argument.GetType() == typeof(string))
                {
                    // Each single quote is doubled, so "O'Brien" becomes "O''Brien"; non-string
                    // arguments are added unchanged.
                    finalArguments.Add(((string)argument).Replace("'", "''"));
                }
                else
                {
                    finalArguments.Add(argument);
                }
            }

            return finalArguments.ToArray();
        }
    }
}
