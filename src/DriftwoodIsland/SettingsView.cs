/*
 * The settings dialog. Awake restores the sound and notification toggles from PlayerPrefs (both
 * default to on) and applies them. Start subscribes to language updates and to the user-id
 * callback. Each Show, when the tutorial allows it, re-runs the menu layout, which depends on
 * whether a user id exists and on a global setting. The remaining handlers open web pages, start
 * cloud save upload or download through a confirmation view, log out, quit, or compose a support
 * e-mail.
 */
using UnityEngine;
using System.Collections;
using DriftwoodIsland;

using DriftwoodIsland.Logic;
using DriftwoodIsland.Data;
using TMPro;

namespace DriftwoodIsland {

public class SettingsView : DialogView {

	#region Debug	
	[Header("Debug")]
	[SerializeField]
	GameObject developmentObject;

	[SerializeField]
	ButtonToggle soundToggle;

	[SerializeField]
	ButtonToggle notificationToggle;

	[SerializeField]
	GameObject uploadGo;

	[SerializeField]
	GameObject downloadGo;

	public GameObject switchAccountBtn;
	public GameObject qqZoneBtn;
	public TextMeshProUGUI userid;
	public TextMeshProUGUI versionInfo;

	public void SwitchMenuItemByChannel()
	{
		// An empty or null user id hides the id label here, but the setting check below sets the
		// label's visibility again, so its final state follows that check.
		bool isChina = string.IsNullOrEmpty(DaoyuSDKManager.Instance.userid);
		userid.gameObject.SetActive(!isChina);

		if(!isChina)
		{
			userid.text = "用户ID: " + DaoyuSDKManager.Instance.userid;
		}

		int hideSaveNum = GlobalSettings.GetValue(GlobalSettings.Category.AD_PARADROP_LIMIT);
		Debug.Log("settings view hidesaveNum: "+ hideSaveNum);

		if(hideSaveNum == 10){//hide save
			qqZoneBtn.SetActive(false);
			userid.gameObject.SetActive(false);
		}
		else{
			qqZoneBtn.SetActive(true);
			userid.gameObject.SetActive(true);
		}

		// The upload and download entries are hidden on every pass.
		uploadGo.SetActive(false);
		downloadGo.SetActive(false);
	}

	static System.Action<string> zn;
	#endregion

	protected override void Awake()
	{
		base.Awake();
		bool soundON = PlayerPrefs.GetInt("sound_toggle", 1) == 1;
		soundToggle.isOn = soundON;

		bool notificationON = PlayerPrefs.GetInt("notifications_toggle", 1) == 1;
		notificationToggle.isOn = notificationON;

		// Applying the loaded values through the click handlers sets audio volume and notification
		// state to the saved preference from the start; it also writes the same values back to
		// PlayerPrefs.
		OnSoundToggle(soundON);
		OnNotificationToggle(notificationON);

		uploadGo.SetActive(false);
		downloadGo.SetActive(false);

		versionInfo.text = "v"+ Application.version;
	}

	protected override void Start()
	{
		// Removing the listener before adding it keeps a single subscription even if one is
		// already registered.
		Localization.OnUpdate.RemoveListener(OnLanguageUpdate);
		Localization.OnUpdate.AddListener(OnLanguageUpdate);
		OnLanguageUpdate();

		GHomeManager.Instance.SetUseridCallback = SetUserid;

		SwitchMenuItemByChannel();
	}


	void OnLanguageUpdate()
	{
		soundToggle.SetText(Localization.Get(101), Localization.Get(102));
		notificationToggle.SetText(Localization.Get(693), Localization.Get(694));
	}


	protected override void OnBackButtonClick()
	{
		base.OnBackButtonClick();
	}



	public void OnNotificationToggle(bool ON) {
		
		PlayerPrefs.SetInt("notifications_toggle", ON ? 1 : 0);
		PlayerPrefs.Save();

		// Turning notifications off also clears those already scheduled.
		if (!ON) {
			Notifications.ClearAllNotifications();
		}

		notificationToggle.SetText(Localization.Get(693), Localization.Get(694));
	}

	public void OnSoundToggle(bool ON) {
		// Volume 0 mutes all audio through the global listener, and the choice is stored as 1 or 0
		// and flushed at once.
		AudioListener.volume = (ON ? 1f : 0f);
		PlayerPrefs.SetInt("sound_toggle", ON ? 1 : 0);
		PlayerPrefs.Save();
	}

	public override void Show() {
		if (!Game.Instance.TutorialCanOpen("settings")) return;
		base.Show();

		ShowInfo();
		SwitchMenuItemByChannel();
	}


	private void SetUserid(){
		// A callback that arrives while the dialog is hidden is skipped, since Show re-runs the
		// layout anyway.
		if(!IsVisible){
			return;
		}
	
		SwitchMenuItemByChannel();
	}

	public void ShowInfo() {
		string playerID = Game.Instance.PlayfabId;
	}

	public void OnHelp() {
	}

	public void OnTermsOfService() {
		Application.OpenURL("http://www.studio.example/index.php/terms-of-use/");
	}

	public void OnPrivacyPolicy() {
		Application.OpenURL("http://publisher.example/policy");
	}

	public void OnDownloadClick(){
		Debug.Log("OnDownloadClick");
		
		RecoveryView.instance.descriptionId = 1001; //下载云存档
		RecoveryView.instance.Show();
	}

	public void Downloading(){
		Debug.Log("Downloading");
		
		string localSaveDataPath = Collection.SaveLoad.Config.LastGoodSavePath;
		GHome.DownloadSavedata(localSaveDataPath);
		
	}

	public void OnUploadClick(){
		Debug.Log("OnUploadClick");

		RecoveryView.instance.descriptionId = 1000; //上传云存档
		RecoveryView.instance.Show();
	}

	public void Uploading(){
		Debug.Log("Uploading");
		
		Game.Instance.CNUploadTask();
	}

	public void OnCommunityClick(){
		Debug.Log("OnDaoyuClick");
		
		DaoyuSDKManager.ShowDaoyuUI();
	}

	public void OnLogOutClick(){
		Debug.Log("OnLogOutClick");
		
		RecoveryView.instance.descriptionId = 1003; //退出登陆
		RecoveryView.instance.Show();
	}

	public void OnEndGameClick(){
		Debug.Log("Sure to End Game !");
		Application.Quit();
	}

	public void SwitchAccount(){
		Debug.Log("OnSwitchAccount");
		
		GHome.Logout((json) => {
			
		});
	}

	IEnumerator OnApplicationPause(bool pause){
		// Pauses all audio while the application is paused and resumes it when it returns.
		AudioListener.pause = pause;
		yield return null;
	}

	public void OnReportIssue()
	{
		string storyId = "N/A";
		// If LastStoryId throws, the report falls back to "N/A".
		try {
			storyId = StoryManager.LastStoryId;
		}catch {}

		string playerId = !string.IsNullOrEmpty(Game.Instance.userId) ? Game.Instance.userId : "N/A";

		string email = "support@publisher.example";

		// The body uses %0A as encoded line breaks because it travels inside a mailto URL; spaces
		// are replaced with %20 at the end.
		string emailBody = string.Format("账号信息 %0APlayerId: {0}%0A", playerId);

		// A non-empty tag is joined to the id with an underscore, so id "A1" and tag "b" give
		// "A1_b"; otherwise the id is used alone.
		string gameId = !string.IsNullOrEmpty(Game.Instance.Tag) ? 
			string.Format("{0}_{1}", Game.Instance.PlayfabId, Game.Instance.Tag) 
			: Game.Instance.PlayfabId;

		emailBody += string.Format("Game Id: {0}%0A", gameId);
		emailBody += string.Format("Game version: {0}%0A", Application.version);
		emailBody += string.Format("Current story: {0}%0A", storyId);
		emailBody += string.Format("Client OS: {0}%0A", SystemInfo.operatingSystem);
		emailBody += string.Format("%0A%0A请描述您遇到了什么问题. 谢谢!");

		Application.OpenURL(string.Format("mailto:{0}?subject=流浪者小岛问题反馈&body={1}", email, emailBody).Replace(" ","%20"));
	}
}

}
