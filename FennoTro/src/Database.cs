using System;
using System.Collections.Generic;
using SyriRel;
using DalleVo;

namespace FennoTro
{
  /**
   * The database object that will provide decoupling and performing any callbacks necessary
   * as well as holding connections for applications
   * 
   * Calls for query methods use String.Format to combine the query string with arguments
   * variable argument types are promised by curly brace ordering {0}{1}{2}
   * 
   **/
  public class Database
  {
    private static Dictionary<string, IDatabase> databaseList = new Dictionary<string, IDatabase>();

    /**
     * Global network request options - set at bootstrap
     */
    public static bool redirectToNetwork = false;
    public static string server = null;
    public static string port = null;

    public static void add(string name, IDatabase database)
    {
      if (databaseList.ContainsKey(name))
      {
        Debug.writeLine("Replacing Database Connection '" + name + "'");
        databaseList[name] = database;
      }
      else
      {
        Debug.writeLine("Adding Database Connection '" + name + "'");
        databaseList.Add(name, database);
      }
    }

    public static bool has(string name)
    {
      return databaseList.ContainsKey(name);
    }

    public static IDatabase get(string name)
    {
      return databaseList[name];
    }

    /**
     * Database Related Methods
     * queryType can be 
     *   select
     *   insert
     *   update
     *   delete
     * return JSON object containing
        "success"
        "statement"
        "result"
     * Success will only fail if the network is absent
     * The queries are prone to failing due to development typos
     * and improper connection details
     */
    protected static string makeNetworkDatabaseCall(string name, string queryType, string query)
    {
      IDatabase db = databaseList[name];
      Dictionary<string, string> parameters = db.getJSONConnectionDetails();
      parameters["action"] = queryType;
      parameters["query"] = query;

      return Network.post("http://" + server + ":" + port + "/", parameters);
    }

    /**
     * Runs a query against the database and returns a set of rows
     */
    public static List<Dictionary<string, string>> select(string name, string query, params object[] arguments)
    {
      //Create query
      query = formatString(name, query, arguments);

      //Query
      if (has(name))
      {
        if (redirectToNetwork)
        {
          //we have to do a bunch of stuff now
          string json = makeNetworkDatabaseCall(name, "select", query);

          //{[{},{},{}]}
          return JSON.decode<List<Dictionary<string, string>>>(json);
        }
        else
        {
          return databaseList[name].select(query);
        }
      }

      Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.Error);
      return new List<Dictionary<string, string>>();
    }

    /**
    * Returns the id of the inserted row
    */
    public static int insert(string name, string query, params object[] arguments)
    {

      //Create query
      query = formatString(name, query, arguments);

      if (has(name))
      {
        if (redirectToNetwork)
        {
          string json = makeNetworkDatabaseCall(name, "insert", query);
          return JSON.decode<int>(json);
        }
        else
        {
          return databaseList[name].insert(query);
        }
      }

      Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.Error);
      return 0;
    }


    public static int update(string name, string query, params object[] arguments)
    {

      //Create query
      query = formatString(name, query, arguments);

      //Query
      if (has(name))
      {
        if (redirectToNetwork)
        {
          string json = makeNetworkDatabaseCall(name, "update", query);
          return JSON.decode<int>(json);
        }
        else
        {
          return databaseList[name].update(query);
        }
      }

      Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.Error);
      return 0;
    }

    public static int delete(string name, string query, params object[] arguments)
    {

      //Create query
      query = formatString(name, query, arguments);

      if (has(name))
      {
        if (redirectToNetwork)
        {
          string json = makeNetworkDatabaseCall(name, "delete", query);
          return JSON.decode<int>(json);
        }
        else
        {
          return databaseList[name].delete(query);
        }
      }

      Debug.writeLine("Unknown database was attempted to be queried. '" + name + "'", ErrorLevel.Error);
      return 0;
    }

    protected static string formatString(string name, string query, object[] arguments)
    {
      try
      {
        for (int i = 0; i < arguments.Length; i++)
        {
          if (arguments[i] == null)
            arguments[i] = "";
        }

        if (arguments.Length > 0)
        {
          return String.Format(query, databaseList[name].clean(arguments));
        }
        else
        {
          return query;
        }
      }
      catch (Exception e)
      {
        Debug.writeLine("Error in query string format: "+e.ToString(), ErrorLevel.Error);
        Debug.writeLine("Query: " + query, ErrorLevel.Error);
        Debug.writeLine("Arguments Count: " + arguments.Length, ErrorLevel.Error);

        for (int i = 0; i < arguments.Length; i++)
        {
          Debug.writeLine("Argument " + i + ": " + arguments[i].ToString(), ErrorLevel.Error);
        }

        return query;
      }
    }


  }

}
