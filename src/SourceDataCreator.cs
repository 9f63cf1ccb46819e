/*
 * Asset grouping included source data with data, old data, map and camp XML text assets.
 */
using UnityEngine;

[System.Serializable]
public class SourceDataCreator : ScriptableObject
{
    public IncludedSourceData SourceData;
    public TextAsset DataXML;
    public TextAsset OldDataXML;
    public TextAsset MapXML;
    public TextAsset CampXML;
}
