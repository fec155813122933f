using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.IO;
using BuildAdapter;

public class LoadImage : MonoBehaviour
{
    static LoadImage _instance;
    public static LoadImage Instance
    {
        get
        {
            if (_instance == null)
            {
                CreateSingleton();
            }
            return _instance;
        }
    }

    public static LoadImage CreateSingleton()
    {
        if (!Directory.Exists(Common.IMAGE_CACHE_PATH))
        {
            Directory.CreateDirectory(Common.IMAGE_CACHE_PATH);
        }
        GameObject obj = new GameObject();
        obj.name = "LoadImageManager";
        obj.AddComponent<LoadImage>();
        // _instance is set to the component just added, so later reads of Instance return it
        // instead of building another object.
        return _instance = obj.GetComponent<LoadImage>();
    }

    public void SetAsyncImage(string url, Image texture)
    {
        if (!Directory.Exists(Common.IMAGE_CACHE_PATH))
        {
            Directory.CreateDirectory(Common.IMAGE_CACHE_PATH);
        }

        if (!File.Exists(Common.IMAGE_CACHE_PATH + url.GetHashCode().ToString()))
        {
            StartCoroutine(DownloadImage(url, texture));
        }
        else
        {
            StartCoroutine(LoadLocalImage(url, texture));
        }
    }

    IEnumerator DownloadImage(string url, Image image)
    {
        using UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(url);
        yield return webRequest.SendWebRequest();
        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Log.Error("downloading new image Error: " + webRequest.error);
        }
        else
        {
            Texture2D tex = DownloadHandlerTexture.GetContent(webRequest);
            byte[] bytes = tex.EncodeToPNG();
            // Only a successful download is written, so after a failure the next call for that URL
            // goes to the network again.
            File.WriteAllBytes(Common.IMAGE_CACHE_PATH + url.GetHashCode().ToString(), bytes);
            // Vector2.zero puts the sprite's pivot at its bottom-left corner.
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            // The Image may have been destroyed while the request was in flight; the cache file is
            // still kept in that case.
            if (image != null && !image.IsDestroyed())
            {
                image.sprite = sprite;
            }
        }
    }

    IEnumerator LoadLocalImage(string url, Image image)
    {
        string path = Common.IMAGE_CACHE_PATH + url.GetHashCode().ToString();
        string localURL = "file:///" + path;
        using UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(localURL);
        yield return webRequest.SendWebRequest();
        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            var tex = DownloadHandlerTexture.GetContent(webRequest);
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            // Ensure the image object still exists
            if (image != null && sprite != null && !image.IsDestroyed())
            {
                image.sprite = sprite;
            }
        }
        else
        {
            Log.Error("Failed to load image: " + webRequest.error);
        }
    }
}
