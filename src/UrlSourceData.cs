/*
 * Asset holding editable download addresses for the data, map and camp XML, with the field
 * initializers as defaults.
 */
using UnityEngine;

[System.Serializable]
public class UrlSourceData : ScriptableObject
{
    public string DataUrl = "http://www.gamedata.example/data/driftwoodisland/driftwoodisland.xml";
    public string MapUrl = "http://www.gamedata.example/data/driftwoodisland/map.xml";
    public string CampUrl = "http://www.gamedata.example/data/driftwoodisland/camp.xml";
}
