/*
 * Declares an editor asset describing one data version. It holds a tag and revision, an action
 * chosen from three options, a spreadsheet address template with named sheet ids, and directory
 * and file strings. SpreadsheetPair is marked serializable so Unity can show and save the list in
 * the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpreadsheetPair
{
	public string Name;
	public int Id;
}

public class VersionData : ScriptableObject
{
	public SourceDataCreator SourceDataCreator;
	public string Tag;
	public int Revision = 1;
	public enum VersionDataAction
	{
		Export, Assemble, XML
	}
	public VersionDataAction Action;
	/// <summary>
	/// The {0} placeholder sits in the gid query value, so string.Format must supply it when
	/// building a sheet address.
	/// </summary>
	public string SpreadSheetUrl = "https://docs.google.com/spreadsheets/d/YOUR_SPREADSHEET_ID/pub?gid={0}&output=csv";
	public List<SpreadsheetPair> SpreadSheetPair = new List<SpreadsheetPair>()
	{
		new SpreadsheetPair(){
			Name = "Explore",
			Id = 0
		},
		new SpreadsheetPair(){
			Name = "Forage",
			Id = 1662674284
		},
		new SpreadsheetPair(){
			Name = "Build",
			Id = 78019829
		},
		new SpreadsheetPair(){
			Name = "Tools",
			Id = 1427883518
		},
		new SpreadsheetPair(){
			Name = "Hats",
			Id = 2021339934
		},
		new SpreadsheetPair(){
			Name = "Buffs",
			Id = 1050735146
		},
		new SpreadsheetPair(){
			Name = "Labor",
			Id = 1234288737
		},
		new SpreadsheetPair(){
			Name = "People",
			Id = 1794873101
		},
                new SpreadsheetPair(){
                        Name = "Shop",
                        Id = 1259072006
                }
};
	public string ExportDirString;
	public string AssembleDirString;
	public string AssembleFileString;
}
