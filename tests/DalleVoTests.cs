/*
 * Exercises the DalleVo database classes against a MariaDB server, with Servers.useMariaDb run
 * before each test because xUnit builds a new class instance for every test. Most tests make a
 * table, register the MysqlDatabase in the static Database registry under a name, and run queries
 * through the registry, filling {0} style placeholders from the extra parameters. They check the
 * values that insert, update and delete return, that connections are released after failures, how
 * selectIncremental calls back per row and per batch, how constructors read settings, escaping,
 * table creation and hex conversion, and then the ODBC MYOB and PostgreSQL classes.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using DalleVo;
using FennoTro;
using SyriRel;
using Xunit;

namespace Tests
{
    public class DalleVoTests
    {
        public DalleVoTests()
        {
            Servers.useMariaDb();
        }

        // a table of fruit in MariaDB, registered as "fruit"
        static MysqlDatabase fruitTable(params string[] names)
        {
            MysqlDatabase database = new MysqlDatabase();
            database.dropTable("fruit");
            database.update("CREATE TABLE fruit (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40))");
            Database.add("fruit", database);
            foreach (string name in names) Database.insert("fruit", "INSERT INTO fruit (name) VALUES ('{0}')", name);
            return database;
        }

        [Fact]
        public void MysqlInsertReturnsTheNewIdAndUpdateAndDeleteTheRowsTheyChange()
        {
            MysqlDatabase database = fruitTable("apple");

            // apple took id 1, so insert returns 2, the new row's id.
            Assert.Equal(2, Database.insert("fruit", "INSERT INTO fruit (name) VALUES ('{0}')", "pear"));
            // With no WHERE both rows change and 2 is returned, leaving apples and pears, so the
            // delete then matches only apples.
            Assert.Equal(2, Database.update("fruit", "UPDATE fruit SET name = CONCAT(name, '{0}')", "s"));
            Assert.Equal(1, Database.delete("fruit", "DELETE FROM fruit WHERE name = '{0}'", "apples"));

            List<Dictionary<string, string>> rows = database.select("SELECT id, name FROM fruit");
            Assert.Single(rows);
            Assert.Equal("2", rows[0]["id"]);
            Assert.Equal("pears", rows[0]["name"]);
        }

        [Fact]
        public void MysqlReleasesItsConnectionWhenAQueryOrACallbackFails()
        {
            MysqlDatabase database = fruitTable("apple", "pear");
            // Threads_connected counts open server connections, so comparing it before and after
            // the failures shows whether any failing call left its connection open.
            Func<int> connected = () => int.Parse(database.select("SHOW STATUS LIKE 'Threads_connected'")[0]["Value"]);
            int before = connected();

            for (int i = 0; i < 3; i++)
            {
                // Assert.Throws<Exception> passes only for exactly Exception, not a subclass, so
                // both query errors and exceptions from the callbacks must surface as plain
                // Exception. Three rounds make a leak of one connection per call show as a rise of
                // several.
                Assert.Throws<Exception>(() => database.select("SELECT nothing FROM fruit"));
                Assert.Throws<Exception>(() => database.update("UPDATE fruit SET nothing = 1"));
                Assert.Throws<Exception>(() => database.selectIncremental("SELECT name FROM fruit", (row, arguments) => { throw new Exception("callback"); }, null));
                Assert.Throws<Exception>(() => database.selectIncremental("SELECT name FROM fruit", 1, (rows, arguments) => { throw new Exception("callback"); }, null));
            }

            Assert.Equal(before, connected());
        }

        [Fact]
        public void MysqlSelectIncrementalCallsBackForEachRow()
        {
            MysqlDatabase database = fruitTable("apple", "pear", "plum");
            List<string> names = new List<string>();

            // The last argument is handed unchanged to each callback as its arguments, so every
            // name gets the "a " prefix. ORDER BY id fixes the order.
            database.selectIncremental("SELECT name FROM fruit ORDER BY id", (row, arguments) => names.Add(arguments + row["name"]), "a ");

            Assert.Equal(new[] { "a apple", "a pear", "a plum" }, names);
        }

        [Fact]
        public void MysqlSelectIncrementalBatchesUpToTheBatchSizeAndSendsTheRest()
        {
            MysqlDatabase database = fruitTable("apple", "pear", "plum", "fig", "lime");
            List<int> batches = new List<int>();
            SelectIncrementalBatchCallBack count = (rows, arguments) => batches.Add(rows.Count);

            database.selectIncremental("SELECT name FROM fruit", 2, count, null);
            // Five rows in batches of 2 give 2, 2 and a final short batch of 1, while a batch size
            // equal to the row count gives one batch with no empty batch after it.
            Assert.Equal(new[] { 2, 2, 1 }, batches);

            batches.Clear();
            database.selectIncremental("SELECT name FROM fruit", 5, count, null);
            Assert.Equal(new[] { 5 }, batches);
        }

        [Fact]
        public void MysqlConstructorsReadTheSettingsAndTheConnectionDomains()
        {
            // connection7 in the Mysql section names another section, OtherMysql, whose keys hold
            // that connection's server, port, credentials and database.
            Config.set("Mysql", "connection7", "OtherMysql");
            Config.set("OtherMysql", "server", "127.0.0.1");
            Config.set("OtherMysql", "port", "3307");
            Config.set("OtherMysql", "username", "root");
            Config.set("OtherMysql", "password", "");
            Config.set("OtherMysql", "database", "mysql");

            // The default constructor still reports the MariaDB test database, while connection 7
            // opens the mysql database named in OtherMysql. A second argument overrides that
            // database, and a lone string selects the database to use.
            Dictionary<string, string> details = new MysqlDatabase().getJSONConnectionDetails();
            Assert.Equal("mysql", details["type"]);
            Assert.Equal("127.0.0.1", details["server"]);
            Assert.Equal("3307", details["port"]);
            Assert.Equal("root", details["username"]);
            Assert.Equal(Servers.mariaDbDatabase, details["database"]);

            Assert.Equal("mysql", new MysqlDatabase(7).select("SELECT DATABASE() AS name")[0]["name"]);
            Assert.Equal(Servers.mariaDbDatabase, new MysqlDatabase(7, Servers.mariaDbDatabase).select("SELECT DATABASE() AS name")[0]["name"]);
            Assert.Equal("mysql", new MysqlDatabase("mysql").select("SELECT DATABASE() AS name")[0]["name"]);
        }

        [Fact]
        public void MysqlConnectionIdMissingFromTheSettingsThrows()
        {
            // No connection99 key has been set, so asking for connection 99 throws.
            Assert.Throws<Exception>(() => new MysqlDatabase(99));
        }

        [Fact]
        public void MysqlCleanEscapesBackslashesAndQuotesOfStringsOnly()
        {
            object[] cleaned = new MysqlDatabase().clean(new object[] { "a\\b'c\"d", 5 });

            // Each backslash, single quote and double quote gets a backslash before it, so a\b'c"d
            // becomes a\\b\'c\"d, while the integer 5 comes back as it was.
            Assert.Equal("a\\\\b\\'c\\\"d", cleaned[0]);
            Assert.Equal(5, cleaned[1]);
        }

        [Fact]
        public void MysqlCreateTableMapsEveryColumnTypeAndDropTableRemovesIt()
        {
            MysqlDatabase database = new MysqlDatabase();
            database.dropTable("every_type");
            database.createTable("every_type", new List<DatabaseColumn> {
                new DatabaseColumn("flag", DatabaseColumn.ColumnType.COLUMNTYPE_BOOLEAN, 1),
                new DatabaseColumn("day", DatabaseColumn.ColumnType.COLUMNTYPE_DATE, 2),
                new DatabaseColumn("moment", DatabaseColumn.ColumnType.COLUMNTYPE_DATETIME, 3),
                new DatabaseColumn("price", DatabaseColumn.ColumnType.COLUMNTYPE_DECIMAL, 4),
                new DatabaseColumn("count", DatabaseColumn.ColumnType.COLUMNTYPE_INTEGER, 5),
                new DatabaseColumn("label", DatabaseColumn.ColumnType.COLUMNTYPE_STRING, 6),
                new DatabaseColumn("hour", DatabaseColumn.ColumnType.COLUMNTYPE_TIME, 7)
            });

            // Registering under types lets the check run through the registry, which fills in the
            // table name. The query lists the columns by ordinal position.
            Database.add("types", database);
            List<Dictionary<string, string>> columns = Database.select("types", "SELECT COLUMN_NAME AS name, COLUMN_TYPE AS type FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{0}' ORDER BY ORDINAL_POSITION", "every_type");
            // The expected mapping is boolean to tinyint(1), decimal to decimal(8,4), integer to
            // mediumint(9) and string to varchar(255), with date, datetime and time kept as the
            // same-named types.
            Assert.Equal(new[] { "flag tinyint(1)", "day date", "moment datetime", "price decimal(8,4)", "count mediumint(9)", "label varchar(255)", "hour time" },
                columns.ConvertAll(column => column["name"] + " " + column["type"]));

            database.dropTable("every_type");
            Assert.Empty(Database.select("types", "SHOW TABLES LIKE '{0}'", "every_type"));
        }

        [Fact]
        public void ConvertBytesWritesHexThatConvertStringBytesReadsBack()
        {
            byte[] bytes = { 0, 15, 160, 255 };

            // Each byte becomes two upper-case hex digits, zero-padded: 0 is 00, 15 is 0F, 160 is
            // A0 and 255 is FF.
            Assert.Equal("000FA0FF", BaseDatabase.convertBytes(bytes));
            Assert.Equal(bytes, BaseDatabase.convertStringBytes("000FA0FF"));
        }

        [Fact]
        public void MyobDatabaseSelectsInsertsUpdatesAndDeletesOverOdbc()
        {
            // The MYOB class reads its ODBC driver, database and user from the Myob section, which
            // here point at a PostgreSQL database.
            Config.set("Myob", "driver", "PostgreSQL Unicode");
            Config.set("Myob", "database", "myob_test");
            Config.set("Myob", "username", "postgres");
            MYOBDatabase database = new MYOBDatabase();
            database.update("DROP TABLE IF EXISTS cards");
            database.update("CREATE TABLE cards (name VARCHAR(40), balance INT)");

            Database.add("myob", database);

            Database.insert("myob", "INSERT INTO cards VALUES ('{0}', {1})", "Acme", 10);
            Database.insert("myob", "INSERT INTO cards VALUES ('{0}', {1})", "Bolt", 20);
            Assert.Equal(1, Database.update("myob", "UPDATE cards SET balance = {0} WHERE name = '{1}'", 15, "Acme"));
            Assert.Equal(1, Database.delete("myob", "DELETE FROM cards WHERE name = '{0}'", "Bolt"));

            List<Dictionary<string, string>> rows = database.select("SELECT name, balance FROM cards");
            Assert.Single(rows);
            Assert.Equal("Acme", rows[0]["name"]);
            Assert.Equal("15", rows[0]["balance"]);
        }
    

        [Fact]
        public void PsqlDatabaseSelectsAndInsertsThroughTheRegistry()
        {
            Database.add("QuotePlusTest", new PSQLDatabase("QuotePlus", "Master", "DB_PASSWORD_PLACEHOLDER"));

            // The apostrophe in O'K must survive the registry's cleaning for the later select,
            // built from the same value, to find the row.
            Database.insert("QuotePlusTest", "INSERT INTO \"COAMAST\" (\"ACCOUNT_CODE\", \"CURRENT_BALANCE\") VALUES ('{0}', {1})", "O'K", 12.5);

            List<Dictionary<string, string>> rows = Database.select("QuotePlusTest", "SELECT \"CURRENT_BALANCE\" FROM \"COAMAST\" WHERE \"ACCOUNT_CODE\" = '{0}'", "O'K");
            Assert.Single(rows);
            // Parsing as decimal keeps the check independent of how many decimal places the text
            // of the stored number carries.
            Assert.Equal(12.5m, decimal.Parse(rows[0]["CURRENT_BALANCE"]));
        }
    }
}
