/*
 * Asset holding the bundled cook book data and version text assets.
 */
using UnityEngine;

[System.Serializable]
public class IncludedSourceData : ScriptableObject
{
	public TextAsset CookBookData;
	public TextAsset CookBookVersion;
}
