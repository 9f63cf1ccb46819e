/*
 * Base for location cards in the side list, generic over a Location type. After the base model
 * change, it sizes the icon, both shadows and the optional group icon to their sprites' native
 * sizes. Refresh swaps the normal and selected backgrounds and controls the people marker with one
 * rule for Labor and another for all other locations.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class SideLocationView<T> : DialLocationView<T> where T : DriftwoodIsland.Data.Location
    {
        [SerializeField]
        protected Image iconShadowActive;

        [SerializeField]
        protected Image iconShadowNormal;

        [SerializeField]
        protected RectTransform backNormal;

        [SerializeField]
        protected RectTransform backSelected;

        [SerializeField]
        protected Image groupIconImage;

        public override void OnModelChange()
        {
            base.OnModelChange();

            // Subclasses set these sprites before calling base.OnModelChange, as LaborView does,
            // so the sizes match the new icons.
            DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);

            DisplayUtil.SetNativeSizeFromSprite(iconShadowActive, iconShadowActive.sprite);
            DisplayUtil.SetNativeSizeFromSprite(iconShadowNormal, iconShadowNormal.sprite);

            // The group icon is optional and is skipped when it is not assigned.
            if (groupIconImage != null)
            {
                DisplayUtil.SetNativeSizeFromSprite(groupIconImage, groupIconImage.sprite);
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            // Toggles only when the state differs, so repeated refreshes leave active objects
            // alone.
            if (selected)
            {
                if (backNormal.gameObject.activeSelf)
                {
                    backNormal.gameObject.SetActive(false);
                }
                if (!backSelected.gameObject.activeSelf)
                {
                    backSelected.gameObject.SetActive(true);
                }
            }
            else
            {
                if (!backNormal.gameObject.activeSelf)
                {
                    backNormal.gameObject.SetActive(true);
                }
                if (backSelected.gameObject.activeSelf)
                {
                    backSelected.gameObject.SetActive(false);
                }
            }

            // Other locations show the marker while occupied and hide it otherwise. For Labor this
            // method only hides it, when there is no assignment or no people, and never turns it
            // on.
            if (model.IsOccupied() && !(model is Labor) && !people.gameObject.activeSelf)
            {
                people.gameObject.SetActive(true);
            }
            else if (people.gameObject.activeSelf && model is Labor &&
                (model.Assignment == null || model.Assignment.People == null || model.Assignment.People.Count == 0))
            {
                people.gameObject.SetActive(false);
            }
            else if (people.gameObject.activeSelf && !(model is Labor) && !model.IsOccupied())
            {
                people.gameObject.SetActive(false);
            }
        }
    }
}
