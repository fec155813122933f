using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum TabType
{
    Home,
    DeviceInfo,
}

/// <summary>
/// Holds one tab Toggle per TabType, indexed by its value; further toggles are the other tabs,
/// which are locked together with them while an update or pairing runs.
/// </summary>
public class TabGroupManager : MonoBehaviour
{
    public static TabGroupManager Instance;

    [SerializeField]
    private List<Toggle> tabs;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void OnChangeTab(TabType type)
    {
        for (int i = 0; i < tabs.Count; i++)
        {
            if (i != (int)type)
            {
                tabs[i].isOn = false;
            }
        }
        tabs[(int)type].isOn = true;
    }

    public void TabButtonAnyInteractable(TabType type)
    {
        for (int i = 0; i < tabs.Count; i++)
        {
            tabs[i].interactable = i == (int)type;
        }
    }

    public void TabsButtonAllInteractableTrue(TabType type)
    {
        foreach (var tab in tabs)
        {
            tab.interactable = true;
        }
    }
}
