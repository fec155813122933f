using System.Collections;
using BuildAdapter;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

/// <summary>
/// Fetches the version file, {"version":"1.2.3"}, and keeps the newest launcher version it names.
/// </summary>
public class AppUpdateAnnouncer
{
    private readonly string url;
    private System.Version targetVersion = VersionUtil.ERROR_VERSION;

    public AppUpdateAnnouncer(string url)
    {
        this.url = url;
    }

    public AppUpdateAnnouncer(string url, System.Version version)
    {
        this.url = url;
        targetVersion = version ?? VersionUtil.ERROR_VERSION;
    }

    public IEnumerator GetVersionData()
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                Log.Error("GetVersionData: " + request.error);
                yield break;
            }
            try
            {
                string text = JObject.Parse(request.downloadHandler.text).Value<string>("version");
                VersionUtil.TryParseLinkVersion(text, out targetVersion);
            }
            catch (System.Exception e)
            {
                Log.Error("GetVersionData: " + e.Message);
                targetVersion = VersionUtil.ERROR_VERSION;
            }
        }
    }

    public System.Version GetTargetVersion()
    {
        return targetVersion;
    }

    public System.Version GetVersion()
    {
        Log.Info("AppUpdateAnnouncer version " + targetVersion);
        return targetVersion;
    }
}
