/*
 * Holds one Steam app's store data and maps it to and from a SQLite row. GetColNames and
 * GetColTypes are paired by index in the shape SQLiteHelper.CreateTable takes, ToSqliteParameters
 * gives the named parameters InsertValues expects, and GetAppidParameter gives an appId = @appId
 * filter for the reading and counting helpers. GetSteamAppBeanFromReader turns the resulting
 * reader back into an object. Install state, the three times, status and installDir are not among
 * the stored columns.
 */
using System.Data;
using Mono.Data.Sqlite;

[System.Serializable]
public class SteamAppBean : BaseAppBean
{
    public bool isFree;
    public string imageUrl;
    public int initialPrice;
    public int finalPrice;
    public string currency;
    public string priceFormatted;
    public string shortDescription;
    public bool isInstalled;

    public long earliestPurchaseUnixTime;
    public long lastPlayedTime;
    public long lastUpdatedTime;

    public int totalReviews;
    public int totalPositive;
    public int totalNegative;

    /// <summary>
    /// Starts as Unknown, and since it is not stored, a bean read back from the table also carries
    /// Unknown.
    /// </summary>
    public AppStatus status = AppStatus.Unknown;
    public string installDir;

    public SteamAppBean() { }
    /// <summary>
    /// Copies only the base fields name and appId; every other field keeps its default.
    /// </summary>
    public SteamAppBean(BaseAppBean app)
    {
        name = app.name;
        appId = app.appId;
    }

    public SqliteParameter[] ToSqliteParameters()
    {
        // The order differs from GetColNames, which does not matter because InsertValues builds
        // its column list from the parameter names; isFree is stored as 1 or 0 and read back with
        // GetBoolean.
        return new SqliteParameter[]
        {
            new SqliteParameter("@appId", appId),
            new SqliteParameter("@name", name),
            new SqliteParameter("@isFree", isFree ? 1 : 0),
            new SqliteParameter("@imageUrl", imageUrl),
            new SqliteParameter("@initialPrice", initialPrice),
            new SqliteParameter("@finalPrice", finalPrice),
            new SqliteParameter("@currency", currency),
            new SqliteParameter("@priceFormatted", priceFormatted),
            new SqliteParameter("@shortDescription", shortDescription),
            new SqliteParameter("@totalReviews", totalReviews),
            new SqliteParameter("@totalPositive", totalPositive),
            new SqliteParameter("@totalNegative", totalNegative),
        };
    }

    public static SqliteParameter[] GetAppidParameter(int appId) {
          return new SqliteParameter[]
          {
            new SqliteParameter("@appId", appId)
          };
      }

    public static string[] GetColNames()
    {
        return new string[]
        {
            "appId",
            "name",
            "isFree",
            "imageUrl",
            "priceFormatted",
            "initialPrice",
            "finalPrice",
            "currency",
            "shortDescription",
            "totalReviews",
            "totalPositive",
            "totalNegative",
        };
    }

    public static string[] GetColTypes()
    {
        // Index 0 makes appId the INTEGER PRIMARY KEY, which lets INSERT OR REPLACE overwrite an
        // existing app's row; each type lines up with the name at the same index in GetColNames.
        return new string[]
        {
           "INTEGER PRIMARY KEY",
           "TEXT",
           "INTEGER",
           "TEXT",
           "TEXT",
           "INTEGER",
           "INTEGER",
           "TEXT",
           "TEXT",
           "INTEGER",
           "INTEGER",
           "INTEGER"
        };
    }

    public static SteamAppBean GetSteamAppBeanFromReader(int appId, SqliteDataReader reader)
    {
        // Returns null for a null reader or a result with no columns or no rows; the first Read is
        // spent here, so the loop body starts on that row.
        if (reader == null || reader.FieldCount == 0 || !reader.Read())
        {
            return null;
        }

        SteamAppBean steamAppBean = new SteamAppBean();
        // Every row overwrites the fields, so with several rows the last one wins, and any row
        // whose appId differs from the requested one yields null.
        do
        {
            // A NULL column leaves its field at the default, such as 0 for prices; GetOrdinal
            // needs every listed column to be present in the result, as with SELECT *.
            if (!reader.IsDBNull(reader.GetOrdinal("appId")))
            {
                steamAppBean.appId = reader.GetInt32(reader.GetOrdinal("appId"));
                if (steamAppBean.appId != appId)
                {
                    return null;
                }
            }

            if (!reader.IsDBNull(reader.GetOrdinal("name")))
            {
                steamAppBean.name = reader.GetString(reader.GetOrdinal("name"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("isFree")))
            {
                steamAppBean.isFree = reader.GetBoolean(reader.GetOrdinal("isFree"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("imageUrl")))
            {
                steamAppBean.imageUrl = reader.GetString(reader.GetOrdinal("imageUrl"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("initialPrice")))
            {
                steamAppBean.initialPrice = reader.GetInt32(reader.GetOrdinal("initialPrice"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("finalPrice")))
            {
                steamAppBean.finalPrice = reader.GetInt32(reader.GetOrdinal("finalPrice"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("currency")))
            {
                steamAppBean.currency = reader.GetString(reader.GetOrdinal("currency"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("priceFormatted")))
            {
                steamAppBean.priceFormatted = reader.GetString(reader.GetOrdinal("priceFormatted"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("shortDescription")))
            {
                steamAppBean.shortDescription = reader.GetString(reader.GetOrdinal("shortDescription"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("totalReviews")))
            {
                steamAppBean.totalReviews = reader.GetInt32(reader.GetOrdinal("totalReviews"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("totalPositive")))
            {
                steamAppBean.totalPositive = reader.GetInt32(reader.GetOrdinal("totalPositive"));
            }

            if (!reader.IsDBNull(reader.GetOrdinal("totalNegative")))
            {
                steamAppBean.totalNegative = reader.GetInt32(reader.GetOrdinal("totalNegative"));
            }
        }
        while (reader.Read());

        // The reader is not closed here; the caller that ran the query still owns it.
        return steamAppBean;
    }

    public override string ToString()
    {
        // Only lastUpdatedTime is converted, through Utils.UnixTimeStampToDateTime on its string
        // form; the other two times print as raw numbers.
        return string.Format("SteamAppBean [name={0}, appId={1}, isFree={2}, imageUrl={3}, initialPrice={4}, finalPrice={5}, currency={6}, priceFormatted={7}, shortDescription={8}, isInstalled={9}, earliestPurchaseUnixTime={10}, lastPlayedTime={11}, lastUpdatedTime={12}], totalReviews={13}, totalPositive={14}, totalNegative={15}, status={16}]",
        name, appId, isFree, imageUrl, initialPrice, finalPrice, currency, priceFormatted, shortDescription, isInstalled, earliestPurchaseUnixTime, lastPlayedTime, Utils.UnixTimeStampToDateTime(lastUpdatedTime.ToString()), totalReviews, totalPositive, totalNegative, status.ToString());
    }
}
