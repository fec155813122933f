/*
 * Builds the store and owned-app lists shown by two AppListManager panels. LoadApps gets the base
 * app list from a cached JSON file, downloading it first when the cache is missing or empty. It
 * then loads every entry's details in parallel: from the local database, or from the web detail
 * and review endpoints when a refresh is due or the row is absent. Results collect in _SteamApps,
 * keyed by the list's app id, and go to the store panel, and _IsLoadFinish marks the end.
 * OnLoadMyAppList waits for that flag, fills in install and purchase state from Steam and pushes
 * both lists.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Steams;
using UnityEngine;
using UnityEngine.Networking;

[DisallowMultipleComponent]
public class LoadAppsManager : MonoBehaviour
{
    [SerializeField] private AppListManager m_StoreAppListManager;
    [SerializeField] private AppListManager m_MyAppListManager;
    
    /// <summary>
    /// Every app that got a bean during the last LoadApps, keyed by the base list's app id;
    /// OnLoadMyAppList updates these beans in place.
    /// </summary>
    private Dictionary<int, SteamAppBean> _SteamApps = new Dictionary<int, SteamAppBean>();
    /// <summary>
    /// Subset of _SteamApps that is installed or has a purchase time, rebuilt on each
    /// OnLoadMyAppList call.
    /// </summary>
    private Dictionary<int, SteamAppBean> _MyApps = new Dictionary<int, SteamAppBean>();
    private List<BaseAppBean> _BaseAppList;
    
    /// <summary>
    /// Set false at the start of LoadApps and true on each of its exit paths; OnLoadMyAppList polls
    /// it.
    /// </summary>
    private bool _IsLoadFinish = false;
    /// <summary>
    /// When true, database rows are ignored, every app is fetched from the web, and the update time
    /// is stored after loading.
    /// </summary>
    private bool _NeedRefresh;
    /// <summary>
    /// Counts apps whose details came from the database or from a successful detail response;
    /// fallback beans built from the base entry are not counted. It is changed with Interlocked
    /// because the per-app tasks run side by side.
    /// </summary>
    private int _DetailLoadedCount;

    /// <summary>
    /// Resets all per-load state first, so a repeated call rebuilds the lists from scratch.
    /// </summary>
    public async Task LoadApps()
    {
        _IsLoadFinish = false;
        _SteamApps.Clear();
        _MyApps.Clear();
        _DetailLoadedCount = 0;
        _NeedRefresh = SteamAppDao.Instance.IsNeedUpdate();

        await LoadAppList(_NeedRefresh);

        // Null here means the cache was missing or unusable and the download gave no usable file
        // either; the store panel gets an empty list and both error texts are shown.
        if(_BaseAppList == null)
        {
            BuildAdapter.Log.Error("LoadAppLst failed");

            SetLoadError(true);

            m_StoreAppListManager.UpLoad(new List<SteamAppBean>());
            _IsLoadFinish = true;
            return;
        }
        
        var count = _BaseAppList.Count;
        // Null entries get a task that is already complete, since WhenAll refuses a null slot.
        Task[] tasks = new Task[count];
        for (int i = 0; i < count; i++)
        {
            if (_BaseAppList[i] != null)
            {
                tasks[i] = LoadApp(_BaseAppList[i]);
            }
            else
            {
                tasks[i] = Task.CompletedTask;
            }
        }

        try
        {
            // WhenAll waits for every task and then rethrows only the first failure; that failure
            // is logged, and the apps whose tasks completed stay in _SteamApps.
            await Task.WhenAll(tasks);
        }
        catch (System.Exception e)
        {
            BuildAdapter.Log.Error(e.ToString());
        }
        
        // The update time is stored after every refresh pass, however many requests succeeded.
        if(_NeedRefresh)
        {
            SteamAppDao.Instance.RefreshUpdeteTime();
        }
        
        // Zero loaded details counts as failure even if fallback beans exist. Example: three apps
        // whose detail requests all fail yield three fallback beans and a count of 0, so the list
        // is cleared and the error texts are shown. An empty base list also ends here with a count
        // of 0.
        var isLoadFiled = _DetailLoadedCount == 0;
        if(isLoadFiled)
        {
            BuildAdapter.Log.Error("Load app details failed");
            _SteamApps.Clear();
        }
        
        SetLoadError(isLoadFiled);
        m_StoreAppListManager.UpLoad(new List<SteamAppBean>(_SteamApps.Values));
        _IsLoadFinish = true;
    }

    /// <summary>
    /// Leaves the parsed list in _BaseAppList, or null.
    /// </summary>
    private async Task LoadAppList(bool needLoadFormWeb = true)
    {
        var path = Common.APP_LIST_JSON_FILE_LOCAL_PATH;
        BuildAdapter.Log.Info("LoadAppList path " + path);

        _BaseAppList = LoadAppListFromCache(path);
        // With no usable cache, the download has to finish before the file is read again; the
        // result can still be null if the download failed.
        if (_BaseAppList == null || _BaseAppList.Count == 0)
        {
            await LoadAppListFromWeb();
            _BaseAppList = LoadAppListFromCache(path);
            return;
        }

        // With a usable cache, the download starts without being awaited: this load uses the
        // cached list, and the refreshed file is read on a later load.
        if (needLoadFormWeb)
        {
            LoadAppListFromWeb();
        }
    }

    /// <summary>
    /// Returns null when the file is absent, empty or unparseable; a file whose list has no entries
    /// returns an empty list.
    /// </summary>
    private List<BaseAppBean> LoadAppListFromCache(string path)
    {
        if (!System.IO.File.Exists(path))
        {
            return null;
        }

        List<BaseAppBean> apps = null;
        var jsonData = System.IO.File.ReadAllText(path);

        if (!string.IsNullOrEmpty(jsonData))
        {
            apps = ParseAppList(jsonData);
        }

        // An unusable cache is deleted so that the next LoadAppList finds no file and awaits a
        // fresh download.
        if (apps == null)
        {
            try
            {
                System.IO.File.Delete(path);
            }
            catch (System.Exception e)
            {
                BuildAdapter.Log.Error("Delete app list cache failed: " + e.Message);
            }
        }

        return apps;
    }

    /// <summary>
    /// Reads the games member of the JSON root; a syntax error or a null root gives null.
    /// </summary>
    private List<BaseAppBean> ParseAppList(string json)
    {
        try
        {
            JsonGameData gameData = JsonConvert.DeserializeObject<JsonGameData>(json);
            return gameData?.games;
        }
        catch (System.Exception e)
        {
            BuildAdapter.Log.Error("JSON Parsing Error: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Downloads the app list JSON and overwrites the local cache file; after a failed request
    /// nothing is written and the old file stays.
    /// </summary>
    private async Task LoadAppListFromWeb()
    {
        string url = "https://vendor.example/support/xrostella/public/reccomendation/xrostellalink_wl.json";
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.timeout = 10000;
            var operation = request.SendWebRequest();
            
            // Yields back to the caller until the request completes instead of blocking it.
            while (!operation.isDone)
            {
                await Task.Yield();
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    string jsonData = request.downloadHandler.text;
                    System.IO.File.WriteAllText(Common.APP_LIST_JSON_FILE_LOCAL_PATH, jsonData);
                }
                catch (System.Exception e)
                {
                    BuildAdapter.Log.Error("JSON Parsing Error: " + e.Message);
                }
            }
        }
    }

    /// <summary>
    /// A database hit counts as loaded; otherwise the web result, which may be a fallback bean, is
    /// stored.
    /// </summary>
    private async Task LoadApp(BaseAppBean app)
    {
        SteamAppBean steamApp = LoadFromDatebase(app);
        if(steamApp != null)
        {
            Interlocked.Increment(ref _DetailLoadedCount);
        }
        else
        {
            // 各アプリのリクエストを非同期で並列実行
            steamApp = await RequestAppFromWeb(app);
        }

        // Keyed by the base entry's id, not by the steam_appid read from the response.
        AddStoreSteamApps(app.appId, steamApp);
    }

    /// <summary>
    /// Returns null while a refresh is due, which sends every app to the web.
    /// </summary>
    private SteamAppBean LoadFromDatebase(BaseAppBean app)
    {
        if(_NeedRefresh)
        {
            return null;
        }
        
        return SteamAppDao.Instance.LoadSteamApp(app.appId);
    }
    
    /// <summary>
    /// Returns a bean built from the base entry when the detail request fails or reports success
    /// false; such beans are neither saved nor counted. A parsed detail is saved and counted even
    /// when the review request fails, just without review totals.
    /// </summary>
    private async Task<SteamAppBean> RequestAppFromWeb(BaseAppBean app)
    {
        string url = string.Format(Common.APP_DETAIL_URL, app.appId, Common.DEFAULT_LANGUAGE, Common.DEFAULT_COUNTRY_CODE);
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.timeout = 10000;
            var operation = request.SendWebRequest();

            while (!operation.isDone)
            {
                await Task.Yield();
            }

            SteamAppBean steamApp = new SteamAppBean();
            if (request.result != UnityWebRequest.Result.Success)
            {
                steamApp = new SteamAppBean(app);
            }
            else
            {
                // JSON解析
                var jsonResponse = JObject.Parse(request.downloadHandler.text);
                // The detail response is an object keyed by the app id as a string.
                var gameInfo = jsonResponse.Value<JToken>(app.appId.ToString());
            
                if (!gameInfo.Value<bool>("success"))
                {
                    return new SteamAppBean(app);
                }

                var data = gameInfo["data"];
            
                steamApp.name = data.Value<string>("name");
                steamApp.appId = data.Value<int>("steam_appid");
                steamApp.isFree = data.Value<bool>("is_free");
                steamApp.shortDescription = data.Value<string>("short_description");
                steamApp.imageUrl = data.Value<string>("header_image");
            
                var price = data.Value<JToken>("price_overview");
                // Price fields are filled only for paid apps whose response includes
                // price_overview.
                if (!steamApp.isFree && price != null)
                {
                    steamApp.initialPrice = price.Value<int>("initial");
                    steamApp.finalPrice = price.Value<int>("final");
                    steamApp.currency = price.Value<string>("currency");
                    steamApp.priceFormatted = price.Value<string>("final_formatted");
                }
                
                // App 評 价
                var query = new JObject
                {
                    ["appid"] = app.appId,
                    ["languages"] = new JArray("all"),
                    ["purchase_type"] = 1,
                    ["num_per_page"] = 1
                };
                // The review query is sent as compact JSON escaped into one URL parameter; it asks
                // for one review per page, and only the summary totals are read.
                var jsonText = query.ToString(Formatting.None);
                url = string.Format(Common.APP_REVIEW_URL, System.Uri.EscapeDataString(jsonText));
                using (UnityWebRequest requestRewiew = UnityWebRequest.Get(url))
                {
                    requestRewiew.timeout = 10000;
                    var reviewOperation = requestRewiew.SendWebRequest();
                    
                    while (!reviewOperation.isDone)
                    {
                        await Task.Yield();
                    }

                    if (requestRewiew.result != UnityWebRequest.Result.Success)
                    {
                        BuildAdapter.Log.Error(requestRewiew.error);
                    }
                    else
                    {
                        string jsonData = requestRewiew.downloadHandler.text;
                        
                        var reviewBean = JObject.Parse(jsonData);
                        // The summary is accepted both under response and at the root.
                        var querySummary = reviewBean.SelectToken("response.query_summary") ?? reviewBean.SelectToken("query_summary");
                        // Totals are copied only when total_reviews exists; otherwise the raw body
                        // is logged and the totals stay unset.
                        if (querySummary != null && querySummary["total_reviews"] != null)
                        {
                            steamApp.totalPositive = querySummary.Value<int>("total_positive");
                            steamApp.totalNegative = querySummary.Value<int>("total_negative");
                            steamApp.totalReviews = querySummary.Value<int>("total_reviews");
                        }
                        else
                        {
                            BuildAdapter.Log.Error(jsonData);
                        }
                    }
                }
                
                SaveToDatebase(steamApp);
                Interlocked.Increment(ref _DetailLoadedCount);
            }
            
            return steamApp;
        }
    }
    
    /// <summary>
    /// A null text clears each panel's error message.
    /// </summary>
    private void SetLoadError(bool isLoadFailed)
    {
        m_StoreAppListManager.SetLoadErrorText(isLoadFailed ? XrostellalinkCaption.AppListLoadErrorStore : null);
        m_MyAppListManager.SetLoadErrorText(isLoadFailed ? XrostellalinkCaption.AppListLoadErrorMyApp : null);
    }
    
    private void SaveToDatebase(SteamAppBean steamApp)
    {
        SteamAppDao.Instance.InsertSteamApp(steamApp);
    }
    
    /// <summary>
    /// Skips null beans; a repeated id replaces the earlier bean.
    /// </summary>
    private void AddStoreSteamApps(int appId, SteamAppBean steamApp)
    {
        if (steamApp == null)
        {
            return;
        }
        
        if (!_SteamApps.ContainsKey(appId))
        {
            _SteamApps.Add(appId, steamApp);
        }
        else
        {
            _SteamApps[appId] = steamApp;
        }
    }
    
    /// <summary>
    /// Can be called before LoadApps ends: it waits in 100 ms steps until _IsLoadFinish is set.
    /// </summary>
    public async Task OnLoadMyAppList()
    {
        while (!_IsLoadFinish)
        {
            await Task.Delay(100);
        }
        
        _MyApps.Clear();

        // Status fields are written on the shared beans, so the store list is uploaded again as
        // well.
        foreach (var app in _SteamApps)
        {
            app.Value.isInstalled = SteamManager.Instance.IsAppInstalled(app.Value.appId);
            app.Value.earliestPurchaseUnixTime = SteamManager.Instance.GetEarliestPurchaseUnixTime(app.Value.appId);
            app.Value.status = AppStatus.GetStatus(app.Value.isInstalled, app.Value.earliestPurchaseUnixTime, SteamManager.Instance.IsRunningBySteamApi, SteamManager.Instance.IsUserLoggedOn());

            // Installed apps also get last played, last updated and install dir from their
            // manifest; missing values become 0 or an empty string, and unparseable numbers become
            // 0 through TryParse.
            if (app.Value.isInstalled && !_MyApps.ContainsKey(app.Value.appId))
            {
                var last = SteamManager.Instance.ParseManifestFile(app.Value.appId, "LastPlayed");
                long.TryParse(string.IsNullOrEmpty(last) ? "0" : last, out app.Value.lastPlayedTime);
            
                var update = SteamManager.Instance.ParseManifestFile(app.Value.appId, "LastUpdated");
                long.TryParse(string.IsNullOrEmpty(update) ? "0" : update, out app.Value.lastUpdatedTime);
                
                var installDir = SteamManager.Instance.ParseManifestFile(app.Value.appId, "installdir");
                app.Value.installDir = string.IsNullOrEmpty(installDir) ? "" : installDir;

                _MyApps.Add(app.Value.appId, app.Value);
            }
            
            // Apps that are not installed but have a purchase time above 0 are added without
            // manifest data.
            if(app.Value.earliestPurchaseUnixTime > 0 && !_MyApps.ContainsKey(app.Value.appId))
            {
                _MyApps.Add(app.Value.appId, app.Value);
            }
        }

        m_StoreAppListManager.UpLoad(new List<SteamAppBean>(_SteamApps.Values));
        m_MyAppListManager.UpLoad(new List<SteamAppBean>(_MyApps.Values));
    }
}
