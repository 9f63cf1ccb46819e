/*
 * One row in a save list. Setting Path derives the displayed name from the path. Setting Path,
 * SaveGameName or IsAutosave refreshes the row, which colours the background by autosave state and
 * copies the name into the input field.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using UnityEngine.UI;

namespace DriftwoodIsland {
public class SaveGameItem : BasicView {

	[SerializeField]
	protected Image background;

	[SerializeField]
	protected Color autosaveColor;

	[SerializeField]
	protected Color customColor;

	[SerializeField]
	protected InputField inputField;

	string path;
	public string Path {
		get { return path; }
		set { 
			path = value; 
			// Assigning through the property rather than the field is what triggers Refresh.
			SaveGameName = SaveLoadUtil.GetNameFromPath(path);
		}
	}

	string saveGameName;
	public string SaveGameName {
		get { return saveGameName; }
		set { saveGameName = value; Refresh();}
	}

	bool isAutosave;
	public bool IsAutosave {
		get { return isAutosave; }
		set { isAutosave = value; Refresh();}
	}

	public override void Refresh()
	{
		base.Refresh();

		background.color = IsAutosave ? autosaveColor : customColor;
		inputField.text = saveGameName;
	}

	public void Delete() {
	}

	public void Save() {
	}

	public void Load() {
	}
}

}
