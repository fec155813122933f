/*
 * Drives a search box over a list of SteamAppBean set through SearchSources. Typing is debounced:
 * each change restarts a 0.5 second coroutine that shows the apps whose names contain the text,
 * ignoring case, in the result panel. Pressing Enter, picking a result or clearing the box reports
 * the key, or null, to OnSearchResult subscribers. _IsSearching lets code set the field text
 * through SetSearchText without that change starting a search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BuildAdapter;
using LogPlugin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class SearchManager : MonoBehaviour
{
    public delegate void SearchKeyCallback(string searchKey);

    [SerializeField] private GameObject _SearchPanel;
    [SerializeField] private GameObject _SearchResultPanel;
    [SerializeField] private SearchListManager _SearchListManager;
    
    /// <summary>
    /// Only the first instance to wake is kept; later ones leave it unchanged.
    /// </summary>
    public static SearchManager Instance;
    
    public SearchKeyCallback OnSearchResult;
    
    private Button _ClearSearchButton;
    private TMP_InputField _SearchInputField;
    private Coroutine _SearchCoroutine;
    /// <summary>
    /// False means the next value change came from SetSearchText; that change is skipped once and
    /// the flag goes back to true.
    /// </summary>
    private bool _IsSearching = true;

    private List<SteamAppBean> _SearchSources;

    /// <summary>
    /// Settable from outside, but only read here for filtering.
    /// </summary>
    public List<SteamAppBean> SearchSources
    {
        set
        {
            _SearchSources = value;
            BuildAdapter.Log.Info("SearchSources updated " + value?.Count);
        }
        private get
        {
            return _SearchSources;
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Start()
    {
        _ClearSearchButton = _SearchPanel.transform.Find("Clear").GetComponent<Button>();
        _SearchInputField = _SearchPanel.GetComponent<TMP_InputField>();
        _SearchInputField.onValueChanged.AddListener(Search);
        _SearchInputField.onEndEdit.AddListener(SearchEndEdit);
        _SearchResultPanel.SetActive(false);
        _ClearSearchButton.gameObject.SetActive(false);
        
        _SearchListManager.OnItemClickCallBack += OnSearchResultClick;
    }

    
    /// <summary>
    /// Runs on every end of edit but reports only when Enter or keypad Enter went down this frame;
    /// losing focus in any other way does nothing. Any pending debounced search is stopped and the
    /// raw text is reported.
    /// </summary>
    private void SearchEndEdit(string arg0)
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (_SearchCoroutine != null)
            {
                StopCoroutine(_SearchCoroutine);
            }
            
            _SearchResultPanel.SetActive(false);
            OnSearchResult?.Invoke(arg0);
        }
    }

    private void Search(string text)
    {
        if(_IsSearching == false)
        {
            _IsSearching = true;
            return; //选择のあと、検索欄が変わるので
        }
        
        if (_SearchCoroutine != null)
        {
            StopCoroutine(_SearchCoroutine);
        }
        // Debounce example: typing a and then b within 0.5 s stops the first coroutine, so only ab
        // is filtered.
        _SearchCoroutine = StartCoroutine(SearchCoroutine(text, 0.5f));
    }

    private IEnumerator SearchCoroutine(string searchText, float delay)
    {
        yield return new WaitForSeconds(delay);

        // An empty field hides the clear button and the results and reports null.
        if (string.IsNullOrEmpty(searchText))
        {
            _ClearSearchButton.gameObject.SetActive(false);
            _SearchResultPanel.SetActive(false);
            OnSearchResult?.Invoke(null);
            yield break;
        }

        _ClearSearchButton.gameObject.SetActive(true);
        _SearchResultPanel.SetActive(true);
        updateSearchResults(searchText);
    }

    /// <summary>
    /// Does nothing until SearchSources has been set.
    /// </summary>
    private void updateSearchResults(string searchText)
    {
        if (SearchSources == null)
        {
            return;
        }
        
        var list = SearchSources
            .Where(app => app.name.ToLower().Contains(searchText.ToLower()))
            .ToList();
        
        _SearchListManager.UpLoadSearchList(list);
    }
    
    /// <summary>
    /// When this changes the field text, the value change schedules a new search; stopping
    /// _SearchCoroutine right after cancels it, so the panel stays closed.
    /// </summary>
    public void OnSearchResultClick(SteamAppBean steamAppBean)
    {
        _SearchInputField.text = steamAppBean.name;
        _SearchResultPanel.SetActive(false);
        StopCoroutine(_SearchCoroutine);
        OnSearchResult?.Invoke(steamAppBean.name);
    }
    
    public void SetSearchText(string searchKey)
    {
        if (_SearchInputField != null)
        {
            if(!string.IsNullOrEmpty(searchKey) && searchKey != _SearchInputField.text)
            {
                // An empty key leaves the flag untouched, so clearing the field still runs the
                // search normally; so does the key already in the field, which raises no change.
                _IsSearching = false;
            }
            
            _SearchInputField.text = searchKey;
            _SearchResultPanel.SetActive(false);
        }
    }
    
    public void AddSearchCallback(SearchKeyCallback callback)
    {
        OnSearchResult += callback;
   }

    internal void RemoveSearchCallback(SearchKeyCallback callback)
    {
        OnSearchResult -= callback;
    }
    
    /// <summary>
    /// Clears the field and reports null at once instead of waiting for the debounced empty search.
    /// </summary>
    public void ClearSearch()
    {
        _SearchInputField.text = "";
        _SearchResultPanel.SetActive(false);
        _ClearSearchButton.gameObject.SetActive(false);
        OnSearchResult?.Invoke(null);
    }
}
