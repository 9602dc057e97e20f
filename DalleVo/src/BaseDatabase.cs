/*
 * Provides the shared query plumbing for the database classes: a subclass supplies an open
 * connection through getConnection, and select, both selectIncremental overloads and insert,
 * update and delete each open one, run a single SQL string and close it again. Result rows become
 * dictionaries from column name to the text readValue produces, with binary values hex-encoded by
 * convertBytes. The three write methods all pass through the virtual insert(query, isInsert), so a
 * subclass changes write behaviour in one place. Failures are logged through SyriRel.Debug and
 * rethrown as a plain Exception carrying the original's text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using SyriRel;

namespace DalleVo
{
    public abstract class BaseDatabase : IDatabase
    {
        protected IDbTransaction transaction = null;

        /// <summary>
        ///  this is used to convert bytes into a string rep
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string convertBytes(byte[] bytes)
        {
            // Writes each byte as two uppercase hex digits in array order, so {0x0A, 0xFF} becomes
            // "0AFF" and an empty array gives an empty string; a null array throws as soon as the
            // loop starts.
            string outputString = "";

            foreach (byte onebyte in bytes)
            {
                outputString += onebyte.ToString("X2");
            }
            return outputString;
        }

        // this is used to convert the string back into bytes
        public static byte[] convertStringBytes(string bytes)
        {
            // Reverses convertBytes. The input must have an even length, two hex digits per byte,
            // in upper or lower case. For "0AFF" the array gets 4 / 2 = 2 slots: i = 0 reads "0A"
            // into slot 0 as 10, and i = 2 reads "FF" into slot 1 as 255. With an odd length the
            // last Substring runs past the end and throws.
            byte[] outputBytes = new byte[bytes.Length / 2];

            for (int i = 0; i < bytes.Length; i = i + 2)
            {
                string byteString = bytes.Substring(i, 2);
                outputBytes[i / 2] = Convert.ToByte(byteString, 16);
            }
            return outputBytes;
        }

        // read a particular value from the result set
        protected string readValue(IDataReader dataReader, int i)
        {
            // SQL NULL becomes an empty string, so callers see NULL and empty text alike. The
            // branches below choose a conversion by the column's .NET type, not by the stored
            // value.
            if (dataReader.IsDBNull(i)) return "";

            Type columnType = dataReader.GetFieldType(i);
            if (columnType == typeof(Int32))
            {
                // integer
                return dataReader.GetInt32(i).ToString();
            }
            else if (columnType == typeof(string))
            {
                return dataReader.GetString(i);
            }
            else if (columnType == typeof(DateTime))
            {
                try
                {
                    DateTime time = dataReader.GetDateTime(i);
                    return time.ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception)
                {
                    // Fallback when the provider cannot produce a DateTime: DateTime's default
                    // value plus 100 years, which formats as "0101-01-01 00:00:00".
                    DateTime time = new DateTime() ;
                    time = time.AddYears(100) ;
                    return time.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            else if (columnType == typeof(Byte[]))
            {
                // Binary columns come back as hex text; convertStringBytes turns that text back
                // into the original bytes.
                return convertBytes((byte[])dataReader.GetValue(i));
            }
            else
            {
                // convert the value to a string.
                return dataReader.GetValue(i).ToString();
            }
        }

        /// <summary>
        ///  run a select query and return the results
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public List<Dictionary<string, string>> select(string query)
        {
            // report
            SyriRel.Debug.writeLine(query, SyriRel.ErrorLevel.SelectQuery, SyriRel.ErrorType.Database);

            // Every row is collected here before anything is returned, so memory grows with the
            // result size. The selectIncremental overloads hand rows out while they are being read
            // instead. A query with no rows returns an empty list, not null.
            List<Dictionary<string, string>> output = new List<Dictionary<string, string>>();

            // get a connection
            IDbConnection dbcon = getConnection();
            // getConnection is called outside this try, so a connection failure propagates as the
            // subclass throws it and skips the query log line in the catch.
            try
            {
                // perform the query
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                IDataReader reader = dbcmd.ExecuteReader();

                // while we can read more data
                while (reader.Read())
                {
                    Dictionary<string, string> oneRow = new Dictionary<string, string>();

                    // generate the next row
                    for (int i = 0; i < reader.FieldCount; ++i)
                    {
                        // Keys are the result's column names in reader order. If two result
                        // columns share a name, such as two id columns from a join, Add throws,
                        // and the catch below reports it as a query failure.
                        oneRow.Add(reader.GetName(i), readValue(reader, i));
                    }

                    output.Add(oneRow);
                }

                // cleanup
                reader.Close();
                dbcon.Close();
            }
            catch (Exception ex)
            {
                Debug.writeLine("Database failed executing query '" + query, SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                dbcon.Close();
                // Only the original exception's ToString text survives, inside the message; it is
                // not attached as InnerException, so callers can only catch a plain Exception.
                throw new Exception("Failed Executing query: " + ex.ToString());
            }

            return output;
        }

        /// <summary>
        ///  run a select query and call the even
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public void selectIncremental(string query, SelectIncrementalCallBack callback, Object arguments)
        {
            // report
            SyriRel.Debug.writeLine(query, SyriRel.ErrorLevel.SelectQuery, SyriRel.ErrorType.Database);

            // get a connection
            IDbConnection dbcon = getConnection();
            try
            {
                // perform the query
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                IDataReader reader = dbcmd.ExecuteReader();

                // while we can read more data
                while (reader.Read())
                {
                    // A new dictionary is built for each row, so the callback may keep a reference
                    // to it.
                    Dictionary<string, string> oneRow = new Dictionary<string, string>();

                    // generate the next row
                    for (int i = 0; i < reader.FieldCount; ++i)
                    {
                        oneRow.Add(reader.GetName(i), readValue(reader, i));
                    }

                    // The callback runs once per row while the reader and connection are still
                    // open. An exception it throws is caught below and rethrown as a query
                    // failure, and no later rows are read.
                    callback(oneRow, arguments);
                }

                // cleanup
                reader.Close();
                dbcon.Close();
            }
            catch (Exception ex)
            {
                Debug.writeLine("Database failed executing query '" + query, SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                dbcon.Close();
                throw new Exception("Failed Executing query: " + ex.ToString());
            }
        }


        /// <summary>
        ///  run a select query and call the even
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public void selectIncremental(string query, int batchSize, SelectIncrementalBatchCallBack callback, Object arguments)
        {
            // report
            SyriRel.Debug.writeLine(query, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);

            // Rows accumulate here until a batch is full.
            List<Dictionary<string, string>> output = new List<Dictionary<string, string>>();

            // get a connection
            IDbConnection dbcon = getConnection();
            try
            {
                // perform the query
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;
                IDataReader reader = dbcmd.ExecuteReader();

                // while we can read more data
                while (reader.Read())
                {
                    Dictionary<string, string> oneRow = new Dictionary<string, string>();

                    // generate the next row
                    for (int i = 0; i < reader.FieldCount; ++i)
                    {
                        oneRow.Add(reader.GetName(i), readValue(reader, i));
                    }

                    output.Add(oneRow);

                    // Example: batchSize 3 over 7 rows calls back with 3 rows, then 3 more, and
                    // the last row goes out through the tail block below. A batchSize of zero or
                    // less passes this test after every row, giving batches of one.
                    if (output.Count >= batchSize)
                    {
                        callback(output, arguments);
                        // A new list is started rather than clearing the old one, so the list
                        // already handed to the callback stays intact.
                        output = new List<Dictionary<string, string>>();
                    }
                }

                // export any remaining ones
                if (output.Count > 0)
                {
                    // Sends the rows left after the last full batch. With no rows at all the
                    // callback is never called.
                    callback(output, arguments);
                    output = new List<Dictionary<string, string>>();
                }

                // cleanup
                reader.Close();
                dbcon.Close();
            }
            catch (Exception ex)
            {
                Debug.writeLine("Database failed executing query '" + query, SyriRel.ErrorLevel.Error, SyriRel.ErrorType.Database, ex);
                dbcon.Close();
                throw new Exception("Failed Executing query: " + ex.ToString());
            }
        }

        /// <summary>
        ///  performs an insert operation, including last insert id
        /// </summary>
        /// <returns></returns>
        protected virtual int insert(string query, bool isInsert)
        {
            SyriRel.Debug.writeLine(query, SyriRel.ErrorLevel.Information, SyriRel.ErrorType.Database);

            int result = 0;
            IDbConnection dbcon = getConnection();
            try
            {
                IDbCommand dbcmd = dbcon.CreateCommand();
                dbcmd.CommandText = query;

                // The base returns ExecuteNonQuery's affected-row count whatever isInsert says.
                // The subclass overrides read a generated id when isInsert is true.
                result = dbcmd.ExecuteNonQuery();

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


        public int insert(string query)
        {
            // insert, update and delete all dispatch to the virtual insert(query, isInsert),
            // passing true only for inserts, so the subclass override decides what each returns.
            return insert(query, true);
        }

        /// <summary>
        ///  performs an update operation, including last modified rows
        /// </summary>
        /// <returns></returns>
        public int update(string query)
        {
            return insert(query, false);
        }

        public int delete(string query)
        {
            return insert(query, false);
        }

        protected virtual IDbConnection getConnection()
        {
            // The subclasses override this to build and open a connection. The query methods call
            // it once per query and rely on getting back an already open connection.
            return null;
        }

        public virtual Object[] clean(Object[] arguments)
        {
            // The base passes arguments back unchanged. The MySQL and Access subclasses override
            // this to escape string values before they are embedded in SQL text.
            return arguments;
        }


        public virtual Dictionary<string, string> getJSONConnectionDetails()
        {
            // Empty unless a subclass describes its own connection.
            return new Dictionary<string, string>();
        }

        public virtual List<String> getTableNames()
        {
            // The schema operations throw NotImplementedException unless a subclass overrides
            // them; the Access class overrides the two readers, the MySQL class dropTable and
            // createTable.
            throw new NotImplementedException();
        }

        public virtual List<DatabaseColumn> getColumns(string tableName)
        {
            throw new NotImplementedException();
        }
        public virtual void dropTable(string tableName)
        {
            throw new NotImplementedException();
        }

        public virtual void createTable(string tableName, List<DatabaseColumn> columns)
        {
            throw new NotImplementedException();
        }


        public virtual void close()
        {
            // Closes the connection that a new getConnection call returns. The query methods above
            // already close their own connections when they finish.
            getConnection().Close();
        }

    }

}
