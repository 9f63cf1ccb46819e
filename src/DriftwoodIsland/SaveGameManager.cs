/*
 * A save-game panel exposed through a static instance. It is hidden from Awake by deactivating its
 * object and refreshed on each Show. UpdateXML starts a coroutine that disables the update button
 * and downloads from the configured url; when the request succeeds, it runs the collection factory
 * upgrade and restores the button label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using TMPro;
using UnityEngine.UI;

namespace DriftwoodIsland {

public class SaveGameManager : BasicView {

	public static SaveGameManager instance;

	[SerializeField]
	protected RectTransform content;

	[SerializeField]
	protected TextMeshProUGUI updateXMLText;

	[SerializeField]
	protected Button updateXMLButton;

	[SerializeField]
	private string url = "http://data.studio.example/driftwoodisland/driftwoodisland.xml";

	protected List<SaveGameItem> viewList = new List<SaveGameItem>();

	protected override void Awake()
	{
		instance = this;
		// Because the object is deactivated here, Unity defers Start, and its Refresh, until the
		// panel is first shown.
		Hide();
	}

	protected override void Start()
	{
		Refresh();
	}

	public void Save()
	{
		Refresh();
	}

	public void UpdateXML(){
		StartCoroutine(UpdateXMLCoroutine());
	}

	IEnumerator UpdateXMLCoroutine(){
		updateXMLButton.interactable = false;
		updateXMLText.text = "UPDATING...";
		print("starting download");
		WWW www = new WWW(url);
		yield return www;
		print("download complete");

		// Only a download that finishes without an error upgrades the data and resets the label.
		if (www != null && www.error == null) {
			Collection.Factory.Upgrade();
			updateXMLText.text = "UPDATE XML";
		}

		yield return null;
	}

	public override void Refresh()
	{
		base.Refresh();
	}

	public void Hide() {

		(transform as RectTransform).anchoredPosition = default(Vector2);

		if (gameObject.activeSelf) {
			gameObject.SetActive(false);
		}
	}

	public void Show() {

		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}

		Refresh();
	}
}

}
