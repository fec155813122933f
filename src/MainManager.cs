/*
 * Startup driver: subscribes to Steam logon, starts Steam, starts the app load, and builds the
 * owned-app list on logon; on quit it closes the database and the log manager.
 */
using BuildAdapter;

using Steams;
using UnityEngine;

public class MainManager : MonoBehaviour
{
    private LoadAppsManager _LoadManager;
    
    private void Start()
    {
        _LoadManager = FindAnyObjectByType<LoadAppsManager>();
        
        SteamManager.Instance.OnLoggedOn += OnLoggedOn;
        SteamManager.Instance.Init();
        
        _LoadManager.LoadApps();
    }
    
    private void OnApplicationQuit()
    {
        // close db connection when quit app
        SQLiteHelper.Instance.CloseConnection();
        LogPlugin.LogManager.Instance.Quit();
    }
    
    private void OnLoggedOn()
    {
         _LoadManager.OnLoadMyAppList();
    }
}
