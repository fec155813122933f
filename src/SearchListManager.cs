/*
 * Renders a list of SteamAppBean entries as clickable items under this GameObject.
 * UpLoadSearchList replaces the list and rebuilds the view: old children are destroyed, and one
 * prefab instance per non-null bean is created with its name and image. A click on an item
 * forwards its bean to OnItemClickCallBack.
 */
using System.Collections.Generic;

using LogPlugin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BuildAdapter;

public class SearchListManager : MonoBehaviour
{
    private List<SteamAppBean> _SearchList;

    public delegate void OnItemClickDelegate(SteamAppBean bean);
    public OnItemClickDelegate OnItemClickCallBack;
    
    public void UpLoadSearchList(List<SteamAppBean> list)
    {
        BuildAdapter.Log.Info("Tester-UpLoadSearchList");
        // Clears the previous list object itself before holding the new one.
        _SearchList?.Clear();
        _SearchList = list;
        
        OnLoadListView();
    }
    
    public void OnLoadListView()
    {
        BuildAdapter.Log.Info("Tester-OnLoadListView");
        
        ClearItems();
        
        // If the prefab is not found, no items are created.
        GameObject prefab = Resources.Load("Prefabs/SearchListItem") as GameObject;

        foreach (var bean in _SearchList)
        {
            if (prefab != null && bean != null)
            {
                GameObject obj = Instantiate(prefab);
                obj.name = bean.appId.ToString();
                obj.transform.SetParent(gameObject.transform, false);
                obj.transform.localScale = new Vector3(1f, 1f, 1f);
                
                Button btn = obj.GetComponent<Button>();
                // Each listener captures its own bean from the loop.
                btn.onClick.AddListener(() =>
                {
                    OnItemClick(bean);
                });
                
                TMP_Text txt = obj.GetComponentInChildren<TextMeshProUGUI>();
                txt.text = bean.name;
                Image img = obj.transform.Find("Image").GetComponent<Image>();
                LoadImage.Instance.SetAsyncImage(bean.imageUrl, img);
            }
        }
    }
    
    private void OnItemClick(SteamAppBean bean)
    {
        BuildAdapter.Log.Info("OnItemClick:" + bean.appId.ToString());
        OnItemClickCallBack.Invoke(bean);
    }
    
    public void ClearItems()
    {
        BuildAdapter.Log.Info("Tester-ClearItems");
        // Children are copied to a list first; Destroy takes effect at the end of the frame, so
        // they remain children until then.
        var listTs = FindChilds(this.gameObject.transform);
        for (int i = 0; i < listTs.Count; i++)
        {
            var tranform = listTs[i];
            if (tranform != null && tranform.gameObject != null)
            {
                Destroy(tranform.gameObject);
            }
        }
    }
    
    List<Transform> FindChilds(Transform parent)
    {
        List<Transform> childs = new List<Transform>();
        foreach (Transform s in parent)
        {
            childs.Add(s);
        }
        return childs;
    }
}
