/*
 * Shows a modal tutorial card with localized text and an optional image loaded from Resources. It
 * completes when the player closes it. Begin registers listeners for back navigation and language
 * changes, loads the image, and scales the card in through Show. A close button or a back action
 * aimed at this card calls OnClick, which sets closeClick, and Check then reports the step done.
 * The card allows no select, open, deploy or use actions. End unregisters the listeners and
 * unloads the sprite.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland.Tutorial
{
    public class TutorialPopup : TutorialPart
    {
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private Image image;
        [SerializeField]
        private GameObject imageHolder;
        [SerializeField]
        private string imagePath;

        public bool isShow;
        private bool closeClick;

        [SerializeField]
        public int textTranslationId = -1;

        private bool isClickLogin;

        protected override bool CheckEndCondition() => closeClick;
      
        public override bool CanDeploy(DriftwoodIsland.Data.Location location, DriftwoodIsland.Data.Person person) => false;

        public override bool CanOpen(string ID) => false;

        public override bool CanUse(string ID) => false;

        public override bool CanSelect(string ID) => false;

        public override void Begin()
        {
            base.Begin();

            isClickLogin = false;

            // A back action is routed to OnClick only when its target is this card's object.
            Game.Navigation.onBack.AddListener(OnNavigation);
            if (!string.IsNullOrEmpty(imagePath))
            {
                imageHolder.SetActive(true);
                // Exceptions from the load are swallowed, and the image holder stays active.
                try
                {                   
                    image.sprite = Resources.Load<Sprite>(imagePath);
                }
                catch { }
            }
            else
            {
                imageHolder.SetActive(false);
            }

            Localization.OnUpdate.AddListener(OnLocalization);
            // Fills the text now. The listener refreshes it whenever the language changes.
            OnLocalization();

            transform.localScale = Vector3.zero;
            Show();
        }

        protected virtual void OnNavigation(GameObject view)
        {
            if (view == gameObject)
            {
                OnClick();
            }
        }
        private void OnLocalization()
        {
            if(textTranslationId > -1)
                text.text = Localization.Get(textTranslationId);
        }

        public override void Show()
        {
            Game.Navigation.Add(gameObject);
            isShow = true;
            base.Show();
            // With textTranslationId 762, the card scales in after 0.2 seconds; with any other id,
            // after 2 seconds. The pop itself takes 0.3 seconds.
            var timeDit = textTranslationId == 762 ? 0.2f : 2f;
            transform.DOScale(Vector3.one, 0.3f)
                .SetEase(Ease.OutBack)
                .SetDelay(timeDit);
        }
        public void OnClick()
        {
            AudioController.Play("button_click");
            closeClick = true;
            // For id 762, the first click also starts the login call. isClickLogin blocks repeat
            // calls until Begin resets it.
            if (textTranslationId == 762)
            {
                if (isClickLogin) return; 
                PurchaseManager.Instance.CurrentPurchaseController.LoginGHome();
                isClickLogin = true;
            }
        }
        public void LoginSuccess()
        {
            gameObject.SetActive(false);
        }

        public override void Hide()
        {
            base.Hide();
            Game.Navigation.Remove(gameObject);
            Game.Navigation.onBack.RemoveListener(OnNavigation);
        } 
        public override void End()
        {
            // Unregisters here too, so a card ended without Hide does not stay in navigation or
            // keep its listeners.
            Game.Navigation.Remove(gameObject);
            Game.Navigation.onBack.RemoveListener(OnNavigation);
            Localization.OnUpdate.RemoveListener(OnLocalization);
            if (image.sprite != null)
            {
                // Releases the sprite that Begin loaded through Resources, then clears the
                // reference so a second End skips this.
                Resources.UnloadAsset(image.sprite);
                image.sprite = null;
            }

            transform.DOKill(false);
            base.End();
        }
    }
}
