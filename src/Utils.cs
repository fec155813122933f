/*
 * Static helpers that build a GameObject's hierarchy path and turn a Unix seconds string into
 * local time.
 */
using UnityEngine;

public class Utils
{
    public static string GetGameObjectPath(GameObject obj)
    {
        string path = obj.name;
        Transform parent = obj.transform.parent;
        while (parent != null)
        {
            // The path is built from the leaf upward; for example, Button under Panel under Canvas
            // gives Canvas/Panel/Button.
            path = parent.name + "/" + path;
            parent = parent.parent;
        }
        return path;
    }

    public static System.DateTime UnixTimeStampToDateTime(string unixTimeStamp)
    {
        // Unix timestamp is seconds past epoch
        double doubleTime = double.Parse(unixTimeStamp);
        System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Fractional seconds survive because the string is parsed as a double; the UTC result is
        // converted to the machine's local time zone.
        return dateTime.AddSeconds(doubleTime).ToLocalTime();
    }
}
