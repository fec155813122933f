/*
 * Lazily created singleton that keeps named version rows in a SQLite table through the shared
 * SQLiteHelper. The constructor opens the connection if needed and creates the table. Each write
 * and read reopens the connection first if it is closed, so CloseConnection can be called between
 * uses. UpdateDBVersion stores the database name with the current DATABASE_VERSION, while
 * RefreshUpdateTime stores a table name with version 0. GetVersion reads back the first row that
 * matches a name.
 */
using Mono.Data.Sqlite;

public class DBVersionDao
{
    private const string TABLE_NAME = "VersionTable";
    private SQLiteHelper _SqliteHelper;
    private static DBVersionDao _Instance;
    public static DBVersionDao Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new DBVersionDao();
            }
            return _Instance;
        }
    }

    private DBVersionDao()
    {
        _SqliteHelper = SQLiteHelper.Instance;
        if (!_SqliteHelper.IsOpen)
        {
            _SqliteHelper.OpenConnection(Common.DATABASE_URI);
        }
        // The constructor runs only when Instance first finds no cached object, so the table setup
        // happens once per cached instance.
        _SqliteHelper.CreateTable(TABLE_NAME, DBVersionBean.GetColNames(), DBVersionBean.GetColTypes());
    }

    public void UpdateDBVersion()
    {
        // SteamAppDao compares the stored version against the same DATABASE_VERSION.
        DBVersionBean updateVersion = new DBVersionBean(Common.DATABASE_NAME, Common.DATABASE_VERSION);
        BuildAdapter.Log.Info("UpdateDBVersion " + updateVersion.ToString());
        InsertValues(updateVersion.ToSqliteParameters());
    }

    public void RefreshUpdateTime(string tableName)
    {
        // Version 0 marks this as a refresh record rather than a schema version; SteamAppDao reads
        // this row back by table name and checks its updateTime.
        DBVersionBean refreshVersion = new DBVersionBean(tableName, 0);
        BuildAdapter.Log.Info("RefreshUpdateTime " + refreshVersion.ToString());
        InsertValues(refreshVersion.ToSqliteParameters());
    }

    public void InsertValues(SqliteParameter[] updateDBVersionParameter)
    {
        if (!_SqliteHelper.IsOpen)
        {
            _SqliteHelper.OpenConnection(Common.DATABASE_URI);
        }
        _SqliteHelper.InsertValues(TABLE_NAME, updateDBVersionParameter);
        BuildAdapter.Log.Info("InsertValues: ");
    }

    public void CloseConnection()
    {
        _SqliteHelper.CloseConnection();
    }

    public DBVersionBean GetVersion(string name)
    {
        if (!_SqliteHelper.IsOpen)
        {
            _SqliteHelper.OpenConnection(Common.DATABASE_URI);
        }
        // The name goes in as a parameter and LIMIT 1 restricts the read to one matching row;
        // SteamAppDao treats a null result here as no row stored.
        SqliteDataReader reader = _SqliteHelper.ReadTable(TABLE_NAME, DBVersionBean.GetDBNameParameter(name), "LIMIT 1");
        return DBVersionBean.FromSqliteDataReader(name, reader);
    }
}
