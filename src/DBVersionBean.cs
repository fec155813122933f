/*
 * Holds one row of a SQLite table that records a database's name, its version number and its last
 * update time in Unix milliseconds. It also supplies the column names, column types and named
 * parameters used to read and write that row.
 */
using System;
using Mono.Data.Sqlite;

/// <summary>
/// 数据库的初始版本，创建数据库时的版本
/// </summary>
public class DBVersionBean
{
    /// <summary>
    /// 数据库名称
    /// </summary>
    public string dbName;

    /// <summary>
    /// 数据库版本号
    /// </summary>
    public int version;
    /// <summary>
    /// 时间-戳毫秒
    /// </summary>
    public long updateTime;

    public DBVersionBean()
    {

    }

    /// <summary>
    /// Stamps the current UTC time in milliseconds, so a new instance records when it was created.
    /// </summary>
    public DBVersionBean(string name, int version)
    {
        this.dbName = name;
        this.version = version;
        this.updateTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public SqliteParameter[] ToSqliteParameters()
    {
        return new SqliteParameter[]
        {
            new SqliteParameter("@dbName", dbName),
            new SqliteParameter("@version", version),
            new SqliteParameter("@updateTime", updateTime),
        };
    }

    public static SqliteParameter[] GetDBNameParameter(string DBName)
    {
        return new SqliteParameter[]
        {
            new SqliteParameter("@dbName", DBName),
        };
    }

    /// <summary>
    /// Names and types are parallel arrays in the same order; dbName is the primary key, so the
    /// table holds one row per database.
    /// </summary>
    public static string[] GetColNames()
    {
        return new string[]
        {
                "dbName",
                "version",
                "updateTime"
        };
    }

    public static string[] GetColTypes()
    {
        return new string[]
        {
                "TEXT PRIMARY KEY",
                "INTEGER",
                "INTEGER"
        };
    }


    public static DBVersionBean FromSqliteDataReader(string DBName, SqliteDataReader reader)
    {
        // Returns null when there is no reader, no column or no row.
        if (reader == null || reader.FieldCount == 0 || !reader.Read())
        {
            return null;
        }

        DBVersionBean baseData = new DBVersionBean();
        // Reads every remaining row into the same object, so the last row's values win; a NULL
        // column keeps the value it had before.
        do
        {
            if (!reader.IsDBNull(reader.GetOrdinal("dbName")))
            {
                baseData.dbName = reader.GetString(reader.GetOrdinal("dbName"));
                // A row whose name differs from the requested one, or an empty name on either
                // side, makes the whole result null.
                if (String.IsNullOrEmpty(baseData.dbName) || String.IsNullOrEmpty(DBName) || !baseData.dbName.Equals(DBName))
                {
                    return null;
                }
            }
            if (!reader.IsDBNull(reader.GetOrdinal("version")))
            {
                baseData.version = reader.GetInt32(reader.GetOrdinal("version"));
            }
            if (!reader.IsDBNull(reader.GetOrdinal("updateTime")))
            {
                baseData.updateTime = reader.GetInt64(reader.GetOrdinal("updateTime"));
            }
        } while (reader.Read());
        return baseData;
    }

    public override string ToString()
    {
        return $"dbName={dbName}, version={version}, updateTime={updateTime}";
    }
}
