using UnityEngine.Networking;
using System.IO;

public class Common
{
    public const int DATABASE_VERSION = 4;
    public const string DATABASE_NAME = "Launcher.db";
    /// <summary>
    /// These paths are built once when the class first loads and do not follow later changes to the
    /// launcher path.
    /// </summary>
    public static string DATABASE_PATH 
        = XrostellaLink.Path.LauncherPath() + "/" + DATABASE_NAME;
    public static string DATABASE_URI 
        = "URI=file:" + DATABASE_PATH;
    public static string IMAGE_CACHE_PATH = XrostellaLink.Path.LauncherPath() + "/ImageCache/";
    /// <summary>
    /// Uses APP_LIST_JSON_FILE, so the local file name tracks that constant with ".json" appended.
    /// </summary>
    public static string APP_LIST_JSON_FILE_LOCAL_PATH 
        = XrostellaLink.Path.LauncherPath() + "/" + APP_LIST_JSON_FILE + ".json";

    public const string DEFAULT_LANGUAGE = "japanese";
    public const string DEFAULT_COUNTRY_CODE = "JP";

    /// <summary>
    /// パラメータ：アプリ番号、言語、国コード
    /// 
    /// 返却値：
    /// 数値型（Int64型）
    /// ${id},
    /// object型
    /// ${id}.
    /// success,--成功は true
    /// data,    --参照先タグ
    /// .type,  --アプリタイプ
    /// .name,  --アプリ名
    /// .steam_appid,   --Steam_ID
    /// .required_age,  --プレイに必要な推奨年齢
    /// .is_free,   --無料の場合はtrue
    /// .pc_requirements, --PCの必要動作環境
    /// .release_date,   --リリース日
    /// .capsule_image,  --アプリ小画像
    /// .price_overview  --価格表示用
    /// .currency,   --通貨単位
    /// .initial,    --価格（未割引）
    /// .initial_formatted,  --割引前値段
    /// .final,  -- 価格（割引後）
    /// .final_formatted,--割引後値段
    /// .discount_percent,--割引率(％)
    /// recommendations  --アプリ評価数
    /// .total,  --低評価数＋高評価数
    /// </summary>
    public const string APP_DETAIL_URL = "https://store.steampowered.com/api/appdetails?appids={0}&l={1}&cc={2}";

    /// <summary>
    /// The {0} slot takes a JSON object as the input_json query value.
    /// </summary>
    public const string APP_REVIEW_URL = "https://api.steampowered.com/IUserReviewsService/GetAppReviews/v1/?input_json={0}";

    public const string APP_LIST_URL = "https://updates.example/support/xrostella/public/reccomendation/xrostellalink_wl.json";

    public const string APP_LIST_JSON_FILE = "xrostellalink_wl";

    public const float CHECK_INTERVAL_1S = 1.0f;
    public const float CHECK_INTERVAL_5S = 5.0f;
    public const int CHECK_PROCESS_RUNNING_AFTER = 5;

    /// <summary>
    /// The narrowest and widest grid cell in CellItemControl.
    /// </summary>
    public const float CELL_SIZE_MIN_WIDTH = 220;
    public const float CELL_SIZE_MAX_WIDTH = 330;
    public enum MenuState
    {
        VR,
        STORE,
        MENU
    }

    public const int SCREEN_MIN_HEIGHT = 800;
    public const int SCREEN_MIN_WIDTH = 1000;

    /// <summary>
    /// Milliseconds: 24 * 60 * 60 * 1000 = 86,400,000, which fits in int.
    /// </summary>
    public const int REFRESH_TIME_LIMIT = 24 * 60 * 60 * 1000; //First-time refresh data is 24h cache
    public const string STORE_APP_LIST_TITLE = "最適に動作するSteamアプリ";
    public const string MY_APP_LIST_TITLE = "インストールアプリ";
    public const string SEARCH_APP_LIST_TITLE_FORMAT = "{0}件の検索結果";
}
