/*
 * Maps one JSON game entry's ID, title and RelativePath onto fields.
 */
using Newtonsoft.Json;

[System.Serializable]
public class BaseAppBean
{
    [JsonProperty("ID")]
    public int appId;
    [JsonProperty("title")]
    public string name;
    [JsonProperty("RelativePath")]
    public string relativePath;
}
