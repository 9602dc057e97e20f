using System;
using System.Collections.Generic;
using System.Linq;
using SyriRel;
using DalleVo;
using System.IO;

namespace FennoTro
{
  public class DatabaseConverter
  {

    protected IDatabase from = null;
    protected IDatabase to = null;
    protected String toTableNamePrefix = "";
    protected bool toFile = false;

    public DatabaseConverter(IDatabase from, IDatabase to)
    {
      this.from = from;
      this.to = to;
    }

    public DatabaseConverter(IDatabase from, IDatabase to, string toTableNamePrefix)
    {
      this.from = from;
      this.to = to;
      this.toTableNamePrefix = toTableNamePrefix;
    }

    //Recreates the tables of the source database in the target database
    public void convertStructureOnly()
    {

      Debug.writeLine("Creating structure for converting database");
      List<string> tableNames = from.getTableNames();

      foreach (string tableName in tableNames)
      {

        string toTableName = toTableNamePrefix+tableName;

        Debug.writeLine("Creating table '" + toTableName + "'");
        to.dropTable(toTableName);
        List<DatabaseColumn> columns = from.getColumns(tableName);
        to.createTable(toTableName, columns);
      }
    }

    protected List<string> getColumnNames(List<Dictionary<string, string>> rows)
    {
      if (rows.Count == 0)
        return new List<string>();

      Dictionary<string, string> firstRow = rows[0];
      return firstRow.Keys.ToList();
    }



    protected List<string> getValues(Dictionary<string, string> row)
    {
      List<string> values = new List<string>();

      foreach (string key in row.Keys)
      {
        string value = row[key];
        value = value.Replace("\\", "\\\\");
        value = value.Replace("'", "\\'");
        values.Add(value);
      }

      return values;
    }



    public void processRow(List<Dictionary<string, string>> rows, object arguments)
    {

      //No rows - no need to cont
      if (rows.Count == 0)
        return;

      //Zee Arguments - table name 
      string toTable = (string)arguments;

      Debug.writeLine("Processing '" + rows.Count + "' rows for table '" + toTable + "'");

      //We use the first cycle of rows to acquire a list of all table rows
      //this is highly unlikely to cause a problem unless this query is returning
      //mixed column data
      List<string> colNames = getColumnNames(rows);

      //Now we have a new list each call
      //so we cant (pretty much) do a multi insert
      //this could be all changed to use the "toFile" boolean
      //to write out as many multi accepting inserts as we can per query
      //and then limiting the length
      List<string> rowBlocks = new List<string>();

      //For each row in a call we'll add to our row blocks
      //this reaches "incremental" progress on a csv read
      foreach (Dictionary<string, string> row in rows)
      {
        List<string> values = getValues(row);
        string rowBlock = "('" + String.Join("','", values.ToArray()) + "')";
        rowBlocks.Add(rowBlock);
      }
      
      string valueBlock = String.Join(",", rowBlocks.ToArray());
      string columnNames = String.Join("`,`", colNames.ToArray());
        
      //Differences - there will not be a limit on the data
      string sql = "insert into `" + toTableNamePrefix + toTable + "` (`" + columnNames + "`) values " + valueBlock + ";";

      if (toFile)
      {
        File.AppendAllText("out.sql",sql);
      }

      try
      {
        to.insert(sql);
      }
      catch (Exception e)
      {
        throw new Exception("Failed Inserting query " + e.ToString());
      }

  }







    public void convertDataOnly()
    {
      Debug.writeLine("Starting to convert data.");
      List<string> tableNames = from.getTableNames();

      foreach(string tableName in tableNames)
      {
        Debug.writeLine("Processing Table '" + tableName + "'");
        string sql = "select * from `" + tableName + "`;";
        //Select it all
        from.selectIncremental(sql, 1000, processRow, tableName);
      }


      Debug.writeLine("Completed converting data.");
    }

    public void convert()
    {
      Debug.writeLine("Starting database conversion.");
      convertStructureOnly();
      convertDataOnly();
    }

  }
}
