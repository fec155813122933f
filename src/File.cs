/// <summary>
/// Serializable shapes for a JSON app list holding id and name entries.
/// </summary>
[System.Serializable]
public class AppListResponse
{
    public AppList applist;
}

[System.Serializable]
public class AppList
{
    public System.Collections.Generic.List<App> apps;
}

[System.Serializable]
public class App
{
    public uint appid;
    public string name;
}
