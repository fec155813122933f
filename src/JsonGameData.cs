/*
 * Top-level JSON document holding a version number and the game entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class JsonGameData
{
    [JsonProperty("version")]
    public int versions { get; set; }
    [JsonProperty("games")]
    public List<BaseAppBean> games { get; set; }
}
