/*
 * A confirmation dialog whose title, description and single visible button depend on
 * descriptionId. UpdateTexts hides all six buttons and then enables the one matching the id. The
 * upload, download, switch-account and end-game ids use fixed built-in texts, NORMAL_CONFIRM keeps
 * whatever texts the caller set, and any other id builds the description from three localized
 * strings. SetData sets the id, optionally with caller texts, and calls Show. Show refreshes the
 * texts and grows the dialog's height with a tween. Texts are rebuilt again whenever Localization
 * reports an update.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using PathologicalGames;
using DriftwoodIsland.Data;
using DG.Tweening;

namespace DriftwoodIsland
{
    public class RecoveryView : DialogView
    {
        /// <summary>
        /// Assigned in Awake before base.Awake runs.
        /// </summary>
        public static RecoveryView instance;
        public  TextMeshProUGUI description;
        public  TextMeshProUGUI title;
        public  GameObject      ButtonRecovery;
        public  GameObject      ButtonUpload;
        public  GameObject      ButtonDownload;
        public  GameObject      ButtonSwitch;
        public  GameObject      ButtonEndGameConfirm;
        public  GameObject      ButtonNormalConfirm;

        /// <summary>
        /// Values below UPLOAD_TEXT are used as localization ids in the default branch of
        /// UpdateTexts. The larger values pick a fixed layout and button instead.
        /// </summary>
        public const int FOUND_FB_GAME =333;
        public const int FOUND_DEVICE_GAME =334;
        public const int RECOVER_TEXT =335;
        public const int WARNING_TEXT =336;
        public const int UPLOAD_TEXT = 1000;
        public const int DOWNLOAD_TEXT = 1001;
        public const int SWITCH_ACCOUNT_TEXT = 1003;
        public const int END_GAME_CONFIRM = 1004;
        public const int NORMAL_CONFIRM = 2000;


        /// <summary>
        /// Defaults to FOUND_DEVICE_GAME, so the texts built in Start use the localized "found
        /// device game" layout until SetData changes the id.
        /// </summary>
        public int descriptionId =FOUND_DEVICE_GAME;

        public RecoveryView():base()
        {
        }

        protected override void Awake()
        {
            instance = this;
            base.Awake();
        }
        protected override void Start()
        {
            base.Start();
            // Remove-then-add keeps one UpdateTexts subscription even if Start runs again;
            // UpdateTexts is then called once to fill the texts right away.
            Localization.OnUpdate.RemoveListener(UpdateTexts);
            Localization.OnUpdate.AddListener(UpdateTexts);
            UpdateTexts();
        }



        /// <summary>
        /// Every branch of UpdateTexts starts from all six buttons hidden, so at most one confirm
        /// button is ever left visible.
        /// </summary>
        void CloseAll()
        {
            ButtonSwitch.SetActive(false);
            ButtonRecovery.SetActive(false);
            ButtonDownload.SetActive(false);
            ButtonUpload.SetActive(false);
            ButtonEndGameConfirm.SetActive(false);
            ButtonNormalConfirm.SetActive(false);
        }

        void UpdateTexts()
        {
            CloseAll();
            if(descriptionId == UPLOAD_TEXT)
            {
                ButtonUpload.SetActive(true);
                description.text = "注意： 手动上传存档，会覆盖该账号下已有的云存档，确定操作吗？";
                title.text = "<i><b><sprite name=popup_title_ornament_single></b></i><space=7>上传存档<space=7><i><b><sprite name=popup_title_ornament_single></b></i>";
            }
            else if(descriptionId == DOWNLOAD_TEXT)
            {
                ButtonDownload.SetActive(true);
                description.text = "注意： 手动下载存档，会覆盖当前本机进度，确定操作吗？";
                title.text = "<i><b><sprite name=popup_title_ornament_single></b></i><space=7>下载存档<space=7><i><b><sprite name=popup_title_ornament_single></b></i>";

            }
            else if(descriptionId == SWITCH_ACCOUNT_TEXT)
            {
                ButtonSwitch.SetActive(true);
                title.text = "<i><b><sprite name=popup_title_ornament_single></b></i><space=7>切换账号<space=7><i><b><sprite name=popup_title_ornament_single></b></i>";
                description.text = "注意： 切换账号后，仍然使用当前本机的游戏进度";
            }
            else if(descriptionId == END_GAME_CONFIRM)
            {
                ButtonEndGameConfirm.SetActive(true);
                title.text = "<i><b><sprite name=popup_title_ornament_single></b></i><space=7>退出游戏<space=7><i><b><sprite name=popup_title_ornament_single></b></i>";
                description.text = "是否要退出游戏?";
            }
            else if(descriptionId == NORMAL_CONFIRM)
            {
                ButtonNormalConfirm.SetActive(true);
            }
            else
            {
                // For example, FOUND_FB_GAME gives Get(333) + " " + Get(335), then two line
                // breaks, then Get(336). The title is not touched in this branch.
                description.text = Localization.Get(descriptionId) + " " + Localization.Get(RECOVER_TEXT) + "\n\n" + Localization.Get(WARNING_TEXT);
            }
        }

        public void SetData(int viewId)
        {
            descriptionId = viewId;
            Show();
        }

        /// <summary>
        /// The texts are set before Show, and Show calls UpdateTexts. They therefore survive only
        /// when viewId is NORMAL_CONFIRM; any other id overwrites the description, and the fixed
        /// ids overwrite the title as well.
        /// </summary>
        public void SetData(int viewId, string normalViewTitle, string normalViewDescription)
        {
            descriptionId = viewId;
            title.text = string.Format("<i><b><sprite name=popup_title_ornament_single></b></i><space=7>{0}<space=7><i><b><sprite name=popup_title_ornament_single></b></i>", normalViewTitle);
            description.text = normalViewDescription;
            Show();
        }

        /// <summary>
        /// Replaces the base show with a height tween and calls the show start and end hooks
        /// itself.
        /// </summary>
        public override void Show()
        {
            UpdateTexts();
            OnShowStart();
            var rect = transform as RectTransform;
            // Stops any running size tween so a new one always starts from the reset height of 62.
            rect.DOKill();
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, 62);

            // Grows the height from 62 to 260 over 0.5 seconds with an overshooting ease, and
            // calls OnShowEnd only when the tween completes.
            rect.DOSizeDelta(new Vector2(rect.sizeDelta.x, 260), 0.5f).SetEase(Ease.OutBack).OnComplete(OnShowEnd);
        }

        protected override void OnShowStart()
        {
            base.OnShowStart();
        }

        protected override void OnShowEnd()
        {
            base.OnShowEnd();

        }

        protected override void OnHideStart()
        {
            base.OnHideStart();
        }

        protected override void OnHideEnd()
        {
            base.OnHideEnd();

        }
    }
}
