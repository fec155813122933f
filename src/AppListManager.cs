/*
 * Shows a list of Steam apps as grid items under this object, ordered by the option picked in a
 * dropdown and narrowed by a shared search text. Apps arrive through UpLoad, which keeps an
 * unsorted copy. Each re-sort rebuilds SteamAppBeans from that copy, and OnLoadGridView then
 * reuses or creates one child per app. The search manager gets the same copy as its source and
 * calls OnSearchResult with a key. The matching appIds decide which children stay visible, and the
 * title shows the match count. LoadUI has to run before any sort, because it finds the title and
 * dropdown under m_Category and fills the options from the list type set in the inspector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steams;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class AppListManager : MonoBehaviour
{
    /// <summary>
    /// Unsorted copy made in UpLoad. Every re-sort starts from it, and it is the search manager's
    /// source, so it stays null until UpLoad runs and sorting before that fails.
    /// </summary>
    private List<SteamAppBean> _SteamAppBeansHold { get; set; }

    /// <summary>
    /// Currently displayed order; each re-sort replaces it with a new list rather than sorting it
    /// in place.
    /// </summary>
    private List<SteamAppBean> _SteamAppBeans = new List<SteamAppBean>();

    /// <summary>
    /// Apps whose names matched the last non-empty search, keyed by appId. Null means no search is
    /// active, and OnLoadGridView then leaves child visibility alone.
    /// </summary>
    private Dictionary<int, SteamAppBean> _SearchResultBeans { get; set; }

    public List<SteamAppBean> SteamAppBeans
    {
        get
        {
            return _SteamAppBeans;
        }
        set
        {
            _SteamAppBeans = value;
        }
    }

    [SerializeField]
    private GameObject m_Tips;

    [SerializeField]
    private GameObject m_Category;

    private TMP_Text m_TitleText;

    /** Sort type dropdown*/
    private TMP_Dropdown m_SortTypeDropdown;

    /** List of apps tips text.*/
    private TMP_Text m_TipsText;

    /// <summary>
    /// Text the tips object showed when it was first cached; it is restored whenever no load error
    /// is set.
    /// </summary>
    private string _TipsDefaultText;

    /** App list type.*/
    [SerializeField]
    private ListType.LIST_TYPE_ENUM m_TypeEnum;

    /** App list type.*/
    private ListType _ListType = ListType.STORE;

    /// <summary>
    /// Last search key, kept so SetSearchManager can pass it back to the search manager after a
    /// re-enable or a new upload.
    /// </summary>
    private string _SearchText = "";

    /** Error message when loading the app list.*/
    private string _LoadErrorText;

    /// <summary>
    /// Grid item prefab, loaded from Resources only when the first app with no existing child is
    /// met.
    /// </summary>
    private GameObject _gridItemPrefab;

    /// <summary>
    /// Skips LoadUI when the dropdown is already cached, since an UpLoad before Start reaches
    /// LoadUI through OnSortTypeChanged.
    /// </summary>
    public void Start()
    {
        if (m_SortTypeDropdown == null)
        {
            LoadUI();
        }
    }

    public void OnEnable()
    {
        SetSearchManager();
    }

    public void OnDisable()
    {
        // Pairs with the registration in OnEnable so a disabled list receives no search results;
        // the null check covers a search manager that no longer exists.
        if (SearchManager.Instance != null)
        {
            SearchManager.Instance.RemoveSearchCallback(OnSearchResult);
        }
    }

    /// <summary>Upload the SteamAppBeans list to the app list manager.</summary>
    /// <param name="steamAppBeans">SteamAppBeans list.</param>
    public void UpLoad(List<SteamAppBean> steamAppBeans)
    {
        // A null list is ignored and the apps uploaded earlier stay.
        if (steamAppBeans == null)
        {
            return;
        }

        SteamAppBeans = steamAppBeans;
        // Copies the list so later sorts and searches start from this snapshot even if the
        // caller's list changes afterwards.
        _SteamAppBeansHold = new List<SteamAppBean>(steamAppBeans);

        //Sort by order
        OnSortTypeChanged();

        // Registers again so the search source becomes the new snapshot and the remembered search
        // text is handed over once more.
        SetSearchManager();
    }

    /// <summary>
    /// Set the error message when loading the app list.
    /// </summary>
    /// <param name="message"></param>
    public void SetLoadErrorText(string message)
    {
        _LoadErrorText = message;
    }

    /** Show the tips for the app list.*/
    private void ShowTips()
    {

        if (m_Tips == null)
        {
            return;
        }
        // The first call caches the text component and takes the text it shows at that moment as
        // the default; later calls reuse both.
        if (m_TipsText == null)
        {
            m_TipsText = m_Tips.GetComponent<TMP_Text>();
            if (m_TipsText != null)
            {
                _TipsDefaultText = m_TipsText.text;
            }
        }
        if (m_TipsText != null)
        {
            // A non-empty load error replaces the tips text; a null or empty error puts the
            // default text back.
            m_TipsText.text = string.IsNullOrEmpty(_LoadErrorText) ? _TipsDefaultText : _LoadErrorText;
        }

        m_Tips.SetActive(true);
    }

    /** Set the search manager.*/
    private void SetSearchManager()
    {
        // Registers only while active, because OnSearchResult ignores calls on an inactive object.
        if (this.gameObject.activeInHierarchy && SearchManager.Instance != null)
        {
            SearchManager.Instance.AddSearchCallback(OnSearchResult);
            SearchManager.Instance.SearchSources = _SteamAppBeansHold;
            SearchManager.Instance.SetSearchText(_SearchText);

        }

        // Coroutines cannot start on an inactive GameObject, so the layout refresh is limited to
        // the active case too.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(OnUpdateCategory());
        }
    }

    private IEnumerator OnUpdateCategory()
    {
        // Waits for the end of the frame so content set this frame is in place before layout is
        // rebuilt.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_Category.transform.GetComponent<RectTransform>());
        // ForceMeshUpdate makes TextMeshPro regenerate the title geometry now, so the following
        // rebuild measures the current text rather than the previous one.
        m_TitleText.ForceMeshUpdate();
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_TitleText.GetComponent<RectTransform>());
    }

    /// <summary> Load the app list UI.</summary>
    public void LoadUI()
    {
        // Its Options and SortType arrays share one order, so the dropdown index later maps to a
        // sort type through GetSortType.
        _ListType = ListType.GetByType(m_TypeEnum);

        if (m_TitleText == null)
        {
            // Both children are found by name under m_Category; if a name is missing, Find returns
            // null and GetComponent throws.
            m_TitleText = m_Category.transform.Find("Title").GetComponent<TMP_Text>();
        }

        if (m_SortTypeDropdown == null)
        {
            m_SortTypeDropdown = m_Category.transform.Find("Dropdown").GetComponent<TMP_Dropdown>();
        }
        // Any selection change re-sorts and redraws; the handler reads the selected index back
        // from the dropdown itself.
        m_SortTypeDropdown.onValueChanged.AddListener(a => OnSortTypeChanged());

        m_SortTypeDropdown.ClearOptions();
        m_SortTypeDropdown.AddOptions(_ListType.Options);
        // Selects the first option, which is the list type's first sort type, e.g.
        // PopularityDescending for STORE.
        m_SortTypeDropdown.value = 0;
        m_SortTypeDropdown.RefreshShownValue();
    }

    private void LogAppList(SortType.SORT_TYPE_ENUM type)
    {
        foreach (SteamAppBean p in SteamAppBeans)
        {
            double popular = p.totalReviews == 0 ? 0 : ((double)p.totalPositive / (double)p.totalReviews);
            switch (type)
            {
                case SortType.SORT_TYPE_ENUM.PlayTimeAscending:
                case SortType.SORT_TYPE_ENUM.PlayTimeDescending:
                    break;
                case SortType.SORT_TYPE_ENUM.PriceAscending:
                case SortType.SORT_TYPE_ENUM.PriceDescending:
                    break;
                case SortType.SORT_TYPE_ENUM.InstallDateAscending:
                case SortType.SORT_TYPE_ENUM.InstallDateDescending:
                    break;
                case SortType.SORT_TYPE_ENUM.BoughtDateAscending:
                case SortType.SORT_TYPE_ENUM.BoughtDateDescending:
                    break;
                case SortType.SORT_TYPE_ENUM.PopularityAscending:
                case SortType.SORT_TYPE_ENUM.PopularityDescending:
                    break;
            }
        }
    }

    /// <summary>
    /// Sort order dropdown change event.
    /// </summary>
    private void OnSortTypeChanged()
    {
        // Covers a sort triggered through UpLoad before Start has loaded the UI.
        if (m_SortTypeDropdown == null)
        {
            LoadUI();
        }

        // An index past the list type's options yields None, which keeps the upload order.
        SortType.SORT_TYPE_ENUM type = _ListType.GetSortType(m_SortTypeDropdown.value);
        LogAppList(type);
        ReSortListByOrder(type);
        LogAppList(type);
        OnLoadGridView();
    }

    /// <summary>
    /// Sort the app list.
    /// </summary>
    /// <param name="type">Sort type.</param>
    private void ReSortList(SortType.SORT_TYPE_ENUM type)
    {
        SteamAppBeans.Sort((p1, p2) =>
        {
            switch (type)
            {
                case SortType.SORT_TYPE_ENUM.PlayTimeAscending:
                    return p1.lastPlayedTime.CompareTo(p2.lastPlayedTime);
                case SortType.SORT_TYPE_ENUM.PlayTimeDescending:
                    return p2.lastPlayedTime.CompareTo(p1.lastPlayedTime);
                case SortType.SORT_TYPE_ENUM.PriceAscending:
                    return p1.finalPrice.CompareTo(p2.finalPrice);
                case SortType.SORT_TYPE_ENUM.PriceDescending:
                    return p2.finalPrice.CompareTo(p1.finalPrice);
                case SortType.SORT_TYPE_ENUM.InstallDateAscending:
                    return p1.lastUpdatedTime.CompareTo(p2.lastUpdatedTime);
                case SortType.SORT_TYPE_ENUM.InstallDateDescending:
                    return p2.lastUpdatedTime.CompareTo(p1.lastUpdatedTime);
                case SortType.SORT_TYPE_ENUM.BoughtDateAscending:
                    return p1.lastPlayedTime.CompareTo(p2.lastPlayedTime);
                case SortType.SORT_TYPE_ENUM.BoughtDateDescending:
                    return p2.lastPlayedTime.CompareTo(p1.lastPlayedTime);
                case SortType.SORT_TYPE_ENUM.PopularityAscending:
                    if (p1.totalReviews == 0 || p2.totalReviews == 0)
                    {
                        return p1.totalPositive.CompareTo(p2.totalPositive);
                    }
                    else
                    {
                        double pp1 = (double)p1.totalPositive / (double)p1.totalReviews;
                        double pp2 = (double)p2.totalPositive / (double)p2.totalReviews;
                        return pp1.CompareTo(pp2);
                    }

                case SortType.SORT_TYPE_ENUM.PopularityDescending:
                    if (p1.totalReviews == 0 || p2.totalReviews == 0)
                    {
                        return p2.totalPositive.CompareTo(p1.totalPositive);
                    }
                    else
                    {
                        double popular1 = (double)p1.totalPositive / (double)p1.totalReviews;
                        double popular2 = (double)p2.totalPositive / (double)p2.totalReviews;
                        return popular2.CompareTo(popular1);
                    }

                case SortType.SORT_TYPE_ENUM.None:
                default:
                    return 0;
            }
        });
    }

    /// <summary>
    /// Always builds a new list from the unsorted snapshot, with ties ordered by name, so the
    /// result never depends on the previous sort or search.
    /// </summary>
    private void ReSortListByOrder(SortType.SORT_TYPE_ENUM type)
    {
        switch (type)
        {
            case SortType.SORT_TYPE_ENUM.PlayTimeAscending:
                // Example: apps played at times 100 and 50 come out 50, 100, and two apps both at
                // 50 are ordered by name.
                SteamAppBeans = _SteamAppBeansHold.OrderBy(p => p.lastPlayedTime).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.PlayTimeDescending:
                SteamAppBeans = _SteamAppBeansHold.OrderByDescending(p => p.lastPlayedTime).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.PriceAscending:
                SteamAppBeans = _SteamAppBeansHold.OrderBy(p => p.finalPrice).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.PriceDescending:
                SteamAppBeans = _SteamAppBeansHold.OrderByDescending(p => p.finalPrice).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.InstallDateAscending:
                SteamAppBeans = _SteamAppBeansHold.OrderBy(p => p.lastUpdatedTime).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.InstallDateDescending:
                SteamAppBeans = _SteamAppBeansHold.OrderByDescending(p => p.lastUpdatedTime).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.BoughtDateAscending:
                // Bought-date sorts use earliestPurchaseUnixTime.
                SteamAppBeans = _SteamAppBeansHold.OrderBy(p => p.earliestPurchaseUnixTime).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.BoughtDateDescending:
                SteamAppBeans = _SteamAppBeansHold.OrderByDescending(p => p.earliestPurchaseUnixTime).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.PopularityAscending:
                // Popularity is the share of positive reviews; for example, 80 positive of 100
                // reviews gives 0.8. An app with zero reviews is keyed by its raw totalPositive
                // instead, which avoids dividing by zero.
                SteamAppBeans = _SteamAppBeansHold.OrderBy(p => p.totalReviews != 0 ? (double)p.totalPositive / (double)p.totalReviews : p.totalPositive).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.PopularityDescending:
                SteamAppBeans = _SteamAppBeansHold.OrderByDescending(p => p.totalReviews != 0 ? (double)p.totalPositive / (double)p.totalReviews : p.totalPositive).ThenBy(p => p.name).ToList();
                break;
            case SortType.SORT_TYPE_ENUM.None:
            default:
                // None and any unlisted type copy the snapshot in upload order.
                SteamAppBeans = _SteamAppBeansHold.ToList();
                break;
        }
    }

    /** Load the app list.*/
    public void OnLoadGridView()
    {
        // A null or empty list shows the tips or the load error and leaves existing children
        // untouched.
        if (SteamAppBeans == null || SteamAppBeans.Count == 0)
        {
            ShowTips();
            return;
        }

        if (m_Tips != null)
        {
            m_Tips.SetActive(false);
        }

        //Add apps
        for (int n = 0; n < SteamAppBeans.Count; n++)
        {
            SteamAppBean p = _SteamAppBeans[n];
            // Looks for a child named after the appId so items are reused across redraws; only
            // apps without such a child get a new instance.
            Transform t = transform.Find(p.appId.ToString());
            if (t != null)
            {
                GridItemAdapter gridItemAdapter = t.GetComponent<GridItemAdapter>();
                gridItemAdapter.SetData(p);
                // n is the app's position in the current sort order.
                gridItemAdapter.SetView(n);
            }
            else if (p != null)
            {
                if (_gridItemPrefab == null)
                {
                    _gridItemPrefab = Resources.Load("Prefabs/GridItem") as GameObject;
                }
                if (_gridItemPrefab == null)
                {
                    Debug.LogError("Can not find GridItem prefab");
                    // A missing prefab ends the whole load, so later apps get no item and the
                    // title is not updated.
                    return;
                }

                GameObject item = GameObject.Instantiate(_gridItemPrefab);

                // Passing false keeps the prefab's local layout values under this parent instead
                // of preserving its world position; scale is then set to 1.
                item.transform.SetParent(gameObject.transform, false);
                item.transform.localScale = new Vector3(1, 1, 1);

                GridItemAdapter gridItemAdapter = item.GetComponent<GridItemAdapter>();
                gridItemAdapter.SetData(p);
                gridItemAdapter.SetView(n);
            }
        }
        // While a search is active, a child is shown only when its name parses as an int that is a
        // key in the results, so any child with a non-numeric name is hidden.
        if (_SearchResultBeans != null)
        {
            foreach (Transform p in gameObject.transform)
            {
                if (int.TryParse(p.name, out int n))
                {
                    if (_SearchResultBeans.ContainsKey(n))
                    {
                        p.gameObject.SetActive(true);
                    }
                    else
                    {
                        p.gameObject.SetActive(false);
                    }
                }
                else
                {
                    p.gameObject.SetActive(false);
                }
            }

            // The match count is the format argument, e.g. 3 matches put 3 into the title.
            m_TitleText.text = string.Format(Common.SEARCH_APP_LIST_TITLE_FORMAT, _SearchResultBeans.Count);
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_TitleText.GetComponent<RectTransform>());


            return;
        }

        // Without a search the list type's title is shown; for INSTALLED, BOUGHT and LAST_PLAYED
        // that title is null.
        m_TitleText.text = _ListType.Title;
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_TitleText.GetComponent<RectTransform>());
    }

    /// <summary>
    /// App item click event that opens the app or opens the app's steam page.
    /// </summary>
    /// <param name="app">App to open.</param>
    private void OnItemClick(SteamAppBean app)
    {
        if (app == null || app.appId == 0)
        {
            return;
        }

        AppStatus status = app.status;
        switch (status.Status)
        {
            case AppStatus.APP_STATUS.INSTALL:
            case AppStatus.APP_STATUS.BUY:
            case AppStatus.APP_STATUS.NOT_INSTALL:
                SteamManager.Instance.LaunchAppDetail(app.appId);
                break;
            case AppStatus.APP_STATUS.PLAY:
            case AppStatus.APP_STATUS.INSTALLED:
                SteamManager.Instance.LaunchApp(app);
                break;
        }
    }

    /** Clear all items in the app list.*/
    public void ClearItems()
    {
        // Hides items instead of destroying them, so OnLoadGridView can find them by name again;
        // children are collected first so the loop runs over a fixed list.
        List<Transform> childs = FindChilds(this.gameObject.transform);
        for (int n = 0; n < childs.Count; n++)
        {
            Transform p = childs[n];
            if (p != null)
            {
                if (p.gameObject != null)
                {
                    p.gameObject.SetActive(false);
                }
            }
        }
    }

    private List<Transform> FindChilds(Transform parent)
    {
        List<Transform> childs = new List<Transform>();
        foreach (Transform c in parent)
        {
            childs.Add(c);
        }

        return childs;
    }

    /// <summary>
    /// search callback
    /// </summary>
    /// <param name="key"></param>
    private void OnSearchResult(String key)
    {
        // While inactive the key is ignored and not remembered either.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        _SearchText = key;
        if (!string.IsNullOrEmpty(key))
        {
            String lowerKey = key.ToLower();
            // Case-insensitive substring match on names, e.g. "port" matches "Portal 2". appIds
            // must be unique among the matches, since ToDictionary throws on a repeated key.
            _SearchResultBeans = SteamAppBeans.Where(p => p.name.ToLower().Contains(lowerKey)).ToDictionary(item => item.appId, item => item);
        }
        else
        {
            // An empty key ends the search, so all children keep their state and the normal title
            // returns.
            _SearchResultBeans = null;
        }

        //Sort by order
        SortType.SORT_TYPE_ENUM type = _ListType.GetSortType(m_SortTypeDropdown.value);
        LogAppList(type);
        // The re-sort rebuilds the full list from the snapshot; the search only decides which grid
        // items are visible.
        ReSortListByOrder(type);
        LogAppList(type);
        OnLoadGridView();
    }
}
