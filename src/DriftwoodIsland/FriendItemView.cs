/*
 * Explore view for a friend's location. Setting Connection asks SocialManager for the friend's
 * picture and then refreshes. The model is treated as a FriendExplore whose slot id places the
 * view, and Refresh deactivates the whole object when no slot is found. Clear removes the image
 * listener.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DorneVo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DriftwoodIsland 
{
    public class FriendItemView : ExploreView
    {
        [SerializeField] private RawImage rawImage;
        public RectTransform area;
        FriendConnection connection;
        Slot targetSlot;

        private FriendExplore friendExplore;

        public FriendConnection Connection
        {
            get
            {
                return connection;
            }
            set
            {
                connection = value;
                UpdateImage();
                Refresh();
            }
        }

        public override void OnModelChange()
        {
            base.OnModelChange();

            if(model == null)
            {
                return;
            }

            friendExplore = model as FriendExplore;

            if(friendExplore != null)
            {
                // Set after the base OnModelChange has cleared the slot, so the base Refresh uses
                // this slot instead of resolving it again.
                Slot = friendExplore.GetSlotBySlotId();
            }
        }

        void UpdateImage() {
            if (SocialManager.instance != null) {
                SocialManager.instance.onImageLoad.AddListener(OnImageUpdated);
                SocialManager.instance.LoadImage(connection);
            }
        }
        void OnImageUpdated(FriendConnection fc) {
            // Images for other connections are ignored. The listener stays attached until this
            // connection's image arrives.
            if(fc != connection) {
                return;
            }
            if(fc.image != null) {
                rawImage.texture = fc.image;
            }
            if(SocialManager.instance != null) {
                SocialManager.instance.onImageLoad.RemoveListener(OnImageUpdated);
            }
        }
        public override void Refresh()
        {
            base.Refresh();

            if (Slot == null) {
                // The view stays inactive until a later Refresh finds a slot and reactivates it.
                gameObject.SetActive(false);
                return;
            } else if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }
        }
        public override void Clear()
        {
            if(SocialManager.instance != null)
            {
                SocialManager.instance.onImageLoad.RemoveListener(OnImageUpdated);
            }
            base.Clear();
        }
    }
}
