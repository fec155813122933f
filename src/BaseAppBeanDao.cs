/*
 * Unity asset holding a serializable list of app beans, creatable from the editor's asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SteamAppsDB")]
public class BaseAppBeanDao : ScriptableObject
{
    public List<BaseAppBean> SteamAppBeans;
}
