/*
 * Singleton access to the SteamApps SQLite table through the shared SQLiteHelper, with freshness
 * tracked in DBVersionDao rows. IsNeedUpdate and RefreshUpdeteTime use a row keyed by the table
 * name, separate from the schema row keyed by DATABASE_NAME. After an upgrade in the constructor,
 * LoadSteamApp returns null for every app, so callers get no rows from the old data. Reads and
 * inserts reopen the connection if CloseConnection has closed it.
 */
using Mono.Data.Sqlite;
using System;

/// <summary>
/// Constructing this migrates the apps table: it creates it when no version row exists, and adds
/// missing columns when the version is below DATABASE_VERSION.
/// </summary>
public class SteamAppDao
{
    public const string TABLE_NAME = "SteamApps";
    private SQLiteHelper _SqliteHelper;
    /// <summary>
    /// Set to true only by a schema upgrade in the constructor; nothing here resets it.
    /// </summary>
    private bool _NeedUpLoadData = false;
    private static SteamAppDao _Instance;
    public static SteamAppDao Instance
    {
        get
        {
            if (_Instance == null) { _Instance = new SteamAppDao(); }
            return _Instance;
        }
    }

    private SteamAppDao()
    {
        _SqliteHelper = SQLiteHelper.Instance;
        if (!_SqliteHelper.IsOpen) { _SqliteHelper.OpenConnection(Common.DATABASE_URI); }

        DBVersionBean version = DBVersionDao.Instance.GetVersion(Common.DATABASE_NAME);
        if (version == null)
        {
            // A missing version row is taken to mean a new database, so the table is created with
            // every current column before the version is recorded.
            _SqliteHelper.CreateTable(TABLE_NAME, SteamAppBean.GetColNames(), SteamAppBean.GetColTypes());
            DBVersionDao.Instance.UpdateDBVersion();
        }
        else if (version.version < Common.DATABASE_VERSION)
        {
            string[] cols = _SqliteHelper.GetTableColumns(TABLE_NAME);
            string[] colsInDb = SteamAppBean.GetColNames();
            foreach (string col in colsInDb)
            {
                // Example: if the table has columns a and b and the bean lists a, b and c, only c
                // is added, using the type at c's index in GetColTypes.
                if (Array.IndexOf(cols, col) == -1)
                {
                    _SqliteHelper.AddColumn(TABLE_NAME, col, SteamAppBean.GetColTypes()[Array.IndexOf(SteamAppBean.GetColNames(), col)]);
                }
            }
            DBVersionDao.Instance.UpdateDBVersion();
            _NeedUpLoadData = true;
        }
    }

    public void RefreshUpdeteTime()
    {
        DBVersionDao.Instance.RefreshUpdateTime(TABLE_NAME);
    }

    public bool IsNeedUpdate()
    {
        DBVersionBean version = DBVersionDao.Instance.GetVersion(TABLE_NAME);
        // A missing row or a zero updateTime means the table was never refreshed. Times are Unix
        // milliseconds: a row refreshed 25 hours ago is 90,000,000 ms old, which is past a 24-hour
        // limit.
        if (version == null || version.updateTime == 0) { return true; }

        // 如果数据库内容超过24小时则需要联网刷新数据。
        return System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - version.updateTime > Common.REFRESH_TIME_LIMIT;
    }

    public void InsertSteamApp(SteamAppBean steamApp)
    {
        // A null bean is ignored without any error.
        if (steamApp == null) { return; }
        if (!_SqliteHelper.IsOpen) { _SqliteHelper.OpenConnection(Common.DATABASE_URI); }
        _SqliteHelper.InsertValues(TABLE_NAME, steamApp.ToSqliteParameters());
    }

    internal void CloseConnection()
    {
        _SqliteHelper.CloseConnection();
    }

    public SteamAppBean LoadSteamApp(int appId)
    {
        // 内容是新的，需要更新数据库
        if (_NeedUpLoadData) { return null; }
        if (!_SqliteHelper.IsOpen) { _SqliteHelper.OpenConnection(Common.DATABASE_URI); }
        // The null extra clause leaves the query without a limit; the bean for appId is then built
        // from the reader.
        SqliteDataReader reader = _SqliteHelper.ReadTable(TABLE_NAME, SteamAppBean.GetAppidParameter(appId), null);
        return SteamAppBean.GetSteamAppBeanFromReader(appId, reader);
    }
}
