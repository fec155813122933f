using System;
using System.Data;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using System.IO;
using BuildAdapter;

public class SQLiteHelper 
{
     static SQLiteHelper _Instance;
     SqliteConnection _DbConnection;
     SqliteCommand _DbCommand;
     /// <summary>
     /// Holds the most recent reader from ExecuteQuery so CloseConnection can close it; readers
     /// returned by earlier calls stay with their callers.
     /// </summary>
     SqliteDataReader _DataReader;
 
     public static SQLiteHelper Instance
     {
         get
         {
             if (_Instance == null)
             {
                 _Instance = new SQLiteHelper(Common.DATABASE_URI);
             }
 
             return _Instance;
         }
     }
 
     public bool IsOpen
     {
         get
         {
             if (_DbConnection == null)
             {
                 return false;
             }
             else
             {
                 // If Open threw, the field still holds a connection object that is not Open, so
                 // this reads false; after CloseConnection the field is null.
                 return _DbConnection.State == ConnectionState.Open;
             }
         }
     }
 
     SQLiteHelper(string connectionString)
     {
         OpenConnection(connectionString);
     }
 
     /// <summary>
     /// An integrity failure, or a file that is not a database, deletes the database file and
     /// reopens, rebuilding an empty database; any other failure, such as a locked file or a folder
     /// that can't be written, keeps the file and returns false.
     /// </summary>
     public bool OpenConnection(string connectionString)
     {
        bool ret = false;
        bool corrupt = false;
         try
         {
             _DbConnection = new SqliteConnection(connectionString);
             _DbConnection.Open();
             ret = DBCheck();
             // An integrity result without OK counts as corruption, the same as the two error
             // codes caught below.
             corrupt = !ret;
         }
         catch (Exception ex)
         {
            ret = false;
            corrupt = ex is SqliteException se && (se.ErrorCode == SQLiteErrorCode.Corrupt || se.ErrorCode == SQLiteErrorCode.NotADatabase);
            Log.Error(ex.ToString());
         }
        if (corrupt) {
             // The second OpenConnection call creates a new file at the same path, and its result
             // becomes this call's result.
             DeleteDB(Common.DATABASE_PATH);
             ret = OpenConnection(connectionString); 
         }
             return ret;
     }

    private void DeleteDB(string path) {
        // The connection is closed first so no handle held by this helper remains on the file when
        // it is deleted.
        CloseConnection();
        if (File.Exists(path)) {
            File.Delete(path); 
        }
    }
 
     public SqliteDataReader ExecuteQuery(string queryString)
     {
         _DbCommand = _DbConnection.CreateCommand();

         _DbCommand.Parameters.Add(new SqliteParameter());
         _DbCommand.CommandText = queryString;
         // Every builder below ends here, including UPDATE, DELETE and CREATE statements, so those
         // callers also receive an open reader they must close.
         _DataReader = _DbCommand.ExecuteReader();
 
         return _DataReader;
     }

     public void ExecuteNonQuery(string queryString)
     {
         _DbCommand = _DbConnection.CreateCommand();

         _DbCommand.Parameters.Add(new SqliteParameter());
         _DbCommand.CommandText = queryString;
         _DbCommand.ExecuteNonQuery();
     }
 
     public SqliteDataReader ExecuteQuery(string queryString, SqliteParameter[] parameters)
     {
         _DbCommand = _DbConnection.CreateCommand();
         // Parameters are bound by name, so each ParameterName must match a placeholder in
         // queryString, such as @appId.
         _DbCommand.Parameters.AddRange(parameters);
         _DbCommand.CommandText = queryString;
         _DataReader = _DbCommand.ExecuteReader();
         return _DataReader;
     }

     public void ExecuteNonQuery(string queryString, SqliteParameter[] parameters)
     {
         _DbCommand = _DbConnection.CreateCommand();
         _DbCommand.Parameters.AddRange(parameters);
         _DbCommand.CommandText = queryString;
         _DbCommand.ExecuteNonQuery();
     }
 
     public object ExecuteScalar(string queryString)
     {
         _DbCommand = _DbConnection.CreateCommand();
         _DbCommand.CommandText = queryString;

         return _DbCommand.ExecuteScalar();
     }

     public void CloseConnection()
     {
         if (_DbCommand != null)
         {
             _DbCommand.Cancel();
         }
 
         _DbCommand = null;
 
         if (_DataReader != null)
         {
             _DataReader.Close();
         }
 
         _DataReader = null;
 
         if (_DbConnection != null)
         {
             _DbConnection.Close();
         }
 
         _DbConnection = null;

         // Runs pending finalizers before returning, so objects from earlier calls that were
         // dropped without being closed are finalized before DeleteDB goes on to delete the file.
         GC.Collect();
         GC.WaitForPendingFinalizers();
     }
 
    public SqliteDataReader UpdateValues(string tableName, string[] colNames, string[] colValues, string key, string operation, string value)
    {
        if (colNames.Length != colValues.Length)
        {
            throw new SqliteException("colNames.Length!=colValues.Length");
        }

        // Values go in as raw SQL text, so strings need their own quotes: colNames name, colValues
        // 'Foo', key appId, operation =, value 10 give UPDATE t SET name='Foo' WHERE appId=10.
        string queryString = "UPDATE " + tableName + " SET " + colNames[0] + "=" + colValues[0];
        for (int i = 1; i < colValues.Length; i++)
        {
            queryString += ", " + colNames[i] + "=" + colValues[i];
        }

        queryString += " WHERE " + key + operation + value;
        return ExecuteQuery(queryString);
    }

    public SqliteDataReader DeleteValuesOR(string tableName, string[] colNames, string[] operations, string[] colValues)
    {
        if (colNames.Length != colValues.Length || operations.Length != colNames.Length
            || operations.Length != colValues.Length)
        {
            throw new SqliteException("colNames.Length!=colValues.Length || operations.Length!=colNames.Length || operations.Length!=colValues.Length");
        }

        // Example: colNames appId and name, operations = and =, colValues 10 and 'Foo' give DELETE
        // FROM t WHERE appId=10 OR name='Foo', removing rows that match either condition.
        string queryString = "DELETE FROM " + tableName + " WHERE " + colNames[0] + operations[0] + colValues[0];
        for (int i = 1; i < colValues.Length; i++)
        {
            queryString += " OR " + colNames[i] + operations[i] + colValues[i];
        }

        return ExecuteQuery(queryString);
    }
 
    public SqliteDataReader DeleteValuesAND(string tableName, string[] colNames, string[] operations, string[] colValues)
    {
        if (colNames.Length != colValues.Length || operations.Length != colNames.Length
            || operations.Length != colValues.Length)
        {
            throw new SqliteException("colNames.Length!=colValues.Length || operations.Length!=colNames.Length || operations.Length!=colValues.Length");
        }

        // Same as DeleteValuesOR except that a row is removed only when it matches every
        // condition.
        string queryString = "DELETE FROM " + tableName + " WHERE " + colNames[0] + operations[0] + colValues[0];
        for (int i = 1; i < colValues.Length; i++)
        {
            queryString += " AND " + colNames[i] + operations[i] + colValues[i];
        }

        return ExecuteQuery(queryString);
    }

    public SqliteDataReader CreateTable(string tableName, string[] colNames, string[] colTypes)
    {        
        // colTypes is indexed by the colNames position, so it needs at least as many entries; IF
        // NOT EXISTS leaves an existing table and its columns unchanged.
        string queryString = "CREATE TABLE IF NOT EXISTS " + tableName + "( " + colNames[0] + " " + colTypes[0];
        
        for (int i = 1; i < colNames.Length; i++)
        {
            queryString += ", " + colNames[i] + " " + colTypes[i];
        }
        queryString += "  ) ";
        
        return ExecuteQuery(queryString);
    }

    public SqliteDataReader ReadTable(string tableName, string[] items, string[] colNames, string[] operations, string[] colValues)
    {
        // Each WHERE term joins colNames[i], operations[i] and colValues[i] with spaces, and items
        // and colNames each need at least one entry: items name, colNames appId, operations >,
        // colValues 10 give SELECT name FROM t WHERE appId > 10.
        string queryString = "SELECT " + items[0];
        for (int i = 1; i < items.Length; i++)
        {
            queryString += ", " + items[i];
        }

        queryString += " FROM " + tableName + " WHERE " + colNames[0] + " " + operations[0] + " " + colValues[0];
        for (int i = 1; i < colNames.Length; i++)
        {
            queryString += " AND " + colNames[i] + " " + operations[i] + " " + colValues[i] + " ";
        }

        return ExecuteQuery(queryString);
    }

    /// <summary>
    /// NOTE: 結果のカーソル.CLOSE()したほうがいいよ！
    /// </summary>
    public SqliteDataReader InsertValues(string tableName, SqliteParameter[] parameters)
     {
         string queryString = "INSERT OR REPLACE INTO {0} ({1})  VALUES ({2})";
         string cols = "";
         string vals = "";
         string col_vals = "";
 
         for(int i = 0; i < parameters.Length; i++)
         {
             // The first character, normally @, is stripped to get the column name: @appId and
             // @name give INSERT OR REPLACE INTO t (appId, name) VALUES (@appId, @name), and a row
             // with the same primary key is replaced.
             cols += parameters[i].ParameterName.Remove(0, 1); //去掉@符号
             vals += parameters[i].ParameterName;
             
             col_vals += parameters[i].Value == null ? "" : parameters[i].Value.ToString();
 
             if (i < parameters.Length - 1)
             {
                 cols += ", ";
                 vals += ", ";
                 col_vals += ", ";
             }
         }
 
         queryString = string.Format(queryString, tableName, cols, vals);
         return ExecuteQuery(queryString, parameters);
     }
    public int ReadCountInTable(string tableName, SqliteParameter[] parameters) {
        string queryString = "SELECT COUNT(*) FROM {0} WHERE {1}";
        string cols = "";
        for(int i = 0; i < parameters.Length; i++)
        {
            // Each parameter adds one equality term, so @appId gives appId = @appId; an empty
            // array leaves WHERE with no condition, so at least one parameter is needed.
            cols = cols + parameters[i].ParameterName.Remove(0, 1) + " = " + parameters[i].ParameterName;
            if (i < parameters.Length - 1)
            {
                cols = cols + " AND ";
            }
        }
        queryString = string.Format(queryString, tableName, cols);
        using (SqliteDataReader reader = ExecuteQuery(queryString, parameters))
        {
            // COUNT(*) returns exactly one row, so the single Read lands on it; the using block
            // closes the reader on return.
            reader.Read();
            return reader.GetInt32(0);
        }
    }

    public SqliteDataReader ReadTable(string tableName, SqliteParameter[] parameters, string otherArgs)
    {
        string queryString = "SELECT * FROM " + tableName;
        string log = "SELECT * FROM " + tableName;
        // Null or empty parameters select the whole table; otherArgs is appended as raw SQL, such
        // as an ORDER BY or LIMIT clause.
        if (parameters != null && parameters.Length > 0)
        {
            queryString = queryString + " WHERE ";
            log = log + " WHERE ";
            for (int i = 0; i < parameters.Length; i++)
            {
                queryString = queryString + parameters[i].ParameterName.Remove(0, 1)
                    + " = " + parameters[i].ParameterName;
                log = log + parameters[i].ParameterName.Remove(0, 1)
                    + " = " + parameters[i].Value;

                if (i < parameters.Length - 1)
                {
                    queryString = queryString + " AND ";
                    log = log + " AND ";
                }
            }
        }

        queryString = queryString + " " + otherArgs;
        return ExecuteQuery(queryString, parameters);
    }

    /// <summary>
    /// テーブルのカラムを取得する
    /// </summary>
    /// <param name="tableName">Table name.</param>
    public string[] GetTableColumns(string tableName)
    {
        List<string> column = new List<string>();
        string queryString = "PRAGMA table_info(" + tableName + ");"; 
        using (SqliteDataReader reader = ExecuteQuery(queryString))
        {
            while (reader.Read())
            {
                column.Add(reader["name"].ToString());
            }
        }
        return column.ToArray();
    }

    /// <summary>
    /// テーブルのカラムを追加する
    /// </summary>
    /// <param name="tableName">Table name.</param>
    /// <param name="columnName">Column name.</param>
    /// <param name="columnType">Column type.</param>
    public void AddColumn(string tableName, string columnName, string columnType)
    {
        // SQLite rejects a column name the table already has, so GetTableColumns can be used first
        // to see which columns exist.
        string queryString = "ALTER TABLE " + tableName + " ADD COLUMN " + columnName + " " + columnType + ";";
        ExecuteNonQuery(queryString);
    }

    public bool DBCheck()
    {
        string sql = "PRAGMA integrity_check;";
        // integrity_check returns a single row reading ok when no problem is found, and otherwise
        // rows that describe the problems; the cast takes the first of these, and a null or empty
        // value counts as a failure.
        string s = (string)ExecuteScalar(sql);
        bool ok = !string.IsNullOrEmpty(s) && s.ToUpper().Contains("OK");
        return ok;
    }

}
