using System;
using System.Collections.Generic;

namespace DalleVo
{
    // called for each row of selectIncremental with the caller's arguments
    public delegate void SelectIncrementalCallBack(Dictionary<string, string> row, Object arguments);

    // called for each batch of rows of selectIncremental with the caller's arguments
    public delegate void SelectIncrementalBatchCallBack(List<Dictionary<string, string>> rows, Object arguments);

    /// <summary>
    /// The operations every database offers to FennoTro.Database and the DatabaseConverter
    /// </summary>
    public interface IDatabase
    {
        List<Dictionary<string, string>> select(string query);

        void selectIncremental(string query, int batchSize, SelectIncrementalBatchCallBack callback, Object arguments);

        int insert(string query);

        int update(string query);

        int delete(string query);

        Object[] clean(Object[] arguments);

        Dictionary<string, string> getJSONConnectionDetails();

        List<String> getTableNames();

        List<DatabaseColumn> getColumns(string tableName);

        void dropTable(string tableName);

        void createTable(string tableName, List<DatabaseColumn> columns);
    }
}
