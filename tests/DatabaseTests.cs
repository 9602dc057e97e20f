/*
 * Tests the static Database registry on a MariaDB notes table that the constructor drops,
 * recreates and registers before each test, so ids start at 1. The tests cover queries whose {n}
 * arguments are cleaned, what an unregistered name returns and logs, sending queries through a
 * network relay, and DatabaseConverter.processRow copying rows into a prefixed table.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DalleVo;
using FennoTro;
using SyriRel;
using Xunit;
using Debug = SyriRel.Debug;

namespace Tests
{
    public class DatabaseTests
    {
        MysqlDatabase mariaDb;

        public DatabaseTests()
        {
            Servers.useMariaDb();
            mariaDb = new MysqlDatabase();
            mariaDb.dropTable("notes");
            mariaDb.update("CREATE TABLE notes (id INT AUTO_INCREMENT PRIMARY KEY, text VARCHAR(80))");
            Database.add("notes", mariaDb);
        }

        [Fact]
        public void DatabaseRunsQueriesWithCleanedArgumentsOnTheNamedDatabase()
        {
            Assert.True(Database.has("notes"));
            Assert.Same(mariaDb, Database.get("notes"));

            // The text holds both kinds of quote, which must be cleaned for the SQL to stay valid,
            // and the call returns the new id 1.
            Assert.Equal(1, Database.insert("notes", "INSERT INTO notes (text) VALUES ('{0}')", "it's a \"note\""));
            Assert.Equal(2, Database.insert("notes", "INSERT INTO notes (text) VALUES ('{0}')", "b"));
            Assert.Equal(1, Database.update("notes", "UPDATE notes SET text = '{0}' WHERE id = {1}", "c\\d", 2));
            Assert.Equal(1, Database.delete("notes", "DELETE FROM notes WHERE id = {0}", 1));

            // "c\\d" is c, a backslash and d. Finding it with the same value shows the backslash
            // was escaped both when written and when searched.
            List<Dictionary<string, string>> rows = Database.select("notes", "SELECT text FROM notes WHERE text = '{0}'", "c\\d");
            Assert.Single(rows);
            Assert.Equal("c\\d", rows[0]["text"]);
        }

        [Fact]
        public void DatabaseUnknownNameLogsAndReturnsTheEmptyResult()
        {
            // Logging switches to memory so the message can be read back, and the old stream is
            // restored in finally so later tests log as before.
            int stream = Debug.debugStream;
            Debug.debugStream = (int)DebugStream.Memory;
            Debug.clearMemoryLog();
            try
            {
                // An unknown name yields an empty list from select and 0 from insert, update and
                // delete, with a logged message instead of an exception.
                Assert.Empty(Database.select("nowhere", "SELECT 1"));
                Assert.Equal(0, Database.insert("nowhere", "INSERT INTO notes (text) VALUES ('{0}')", "a"));
                Assert.Equal(0, Database.update("nowhere", "UPDATE notes SET text = '{0}'", "a"));
                Assert.Equal(0, Database.delete("nowhere", "DELETE FROM notes"));
                Assert.Contains("Unknown database was attempted to be queried. 'nowhere'", Debug.getMemoryLog());
            }
            finally
            {
                Debug.debugStream = stream;
            }
        }

        [Fact]
        public void DatabaseRedirectedToTheNetworkRunsQueriesThroughTheRelay()
        {
            Process relay = Servers.startHttpStandIn(8091, "");
            // Pointing the registry at the relay on port 8091 with redirectToNetwork set sends
            // these queries through the relay process. The finally block turns redirection off and
            // kills the relay even when an assertion fails.
            Database.server = "127.0.0.1";
            Database.port = "8091";
            Database.redirectToNetwork = true;
            try
            {
                Assert.Equal(1, Database.insert("notes", "INSERT INTO notes (text) VALUES ('{0}')", "over the wire"));
                Assert.Equal(2, Database.insert("notes", "INSERT INTO notes (text) VALUES ('{0}')", "second"));
                Assert.Equal(1, Database.update("notes", "UPDATE notes SET text = '{0}' WHERE id = {1}", "changed", 2));
                Assert.Equal(1, Database.delete("notes", "DELETE FROM notes WHERE id = {0}", 1));

                List<Dictionary<string, string>> rows = Database.select("notes", "SELECT id, text FROM notes");
                Assert.Single(rows);
                Assert.Equal("2", rows[0]["id"]);
                Assert.Equal("changed", rows[0]["text"]);
            }
            finally
            {
                Database.redirectToNetwork = false;
                relay.Kill();
            }
            // Reading the table directly shows that the relayed queries reached the same MariaDB
            // table.
            Assert.Equal("changed", mariaDb.select("SELECT text FROM notes")[0]["text"]);
        }

        [Fact]
        public void DatabaseConverterProcessRowWritesTheRowsIntoTheTarget()
        {
            mariaDb.dropTable("copy_people");
            mariaDb.update("CREATE TABLE copy_people (name VARCHAR(40), town VARCHAR(40))");
            // The prefix copy_ turns the table name people into copy_people, and no source
            // database is given because processRow receives the rows directly.
            DatabaseConverter converter = new DatabaseConverter(null, mariaDb, "copy_");

            converter.processRow(new List<Dictionary<string, string>> {
                new Dictionary<string, string> { { "name", "O'Neil" }, { "town", "C:\\Perth" } },
                new Dictionary<string, string> { { "name", "Ames" }, { "town", "York" } }
            }, "people");

            // Ordering by name fixes the positions checked, and O'Neil and C:\Perth show that
            // quotes and backslashes are escaped on the way in.
            List<Dictionary<string, string>> rows = mariaDb.select("SELECT name, town FROM copy_people ORDER BY name");
            Assert.Equal(2, rows.Count);
            Assert.Equal("Ames", rows[0]["name"]);
            Assert.Equal("O'Neil", rows[1]["name"]);
            Assert.Equal("C:\\Perth", rows[1]["town"]);
        }
    }
}
