/*
 * Draws a labor location's card from the inherited model and selection state. Refresh stops early
 * for a missing or locked model. Otherwise it switches the background and icon-shadow images to
 * match selection, shows the people element only while someone is assigned, and fills one person
 * slot stat. That slot is created lazily in changableStats. Clear drops the slot reference so the
 * next Refresh adds a new one.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland
{
    public class BirdCageView : LaborView
    {
        private PersonSlotStatView slot;

        public override void Refresh ()
        {
            // With no model, or a locked model, nothing is updated and the card keeps whatever it
            // showed before.
            if ( model == null ) {
                return;
            }

            if ( model.IsLocked() ) {
                return;
            }

            if ( selected ) {
                if ( backNormal.gameObject.activeSelf ) {
                    backNormal.gameObject.SetActive ( false );
                }

                if ( !backSelected.gameObject.activeSelf ) {
                    backSelected.gameObject.SetActive ( true );
                }
            } else {
                if ( !backNormal.gameObject.activeSelf ) {
                    backNormal.gameObject.SetActive ( true );
                }

                if ( backSelected.gameObject.activeSelf ) {
                    backSelected.gameObject.SetActive ( false );
                }
            }

            // A null assignment or a null people list counts as empty, so the people element is
            // shown only when at least one person is assigned.
            if (people.gameObject.activeSelf) {
                if (model.Assignment == null || model.Assignment.People == null || model.Assignment.People.Count == 0)
                {
                    people.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!people.gameObject.activeSelf && model.Assignment != null && model.Assignment.People != null &&  model.Assignment.People.Count > 0)
                {
                    people.gameObject.SetActive(true);
                }
            }

            // The slot is added to changableStats once and then reused by every Refresh until
            // Clear forgets it.
            if ( slot == null )
            {
                slot = changableStats.Add<PersonSlotStatView>();
            }

            if (model.Assignment != null && model.Assignment.People != null && model.Assignment.People.Count > 0)
            {
                // Shows occupancy against capacity, e.g. 2 assigned people with Limit 3 gives
                // "2/3".
                slot.OverrideText = model.Assignment.People.Count + "/" + model.Limit;
                // Only the first assigned person is shown in the slot, whatever the count.
                slot.Model = model.Assignment.People[0];
                slot.onClick += this.Remove;
            }
            else
            {
                // When nobody is assigned, the slot is emptied and Remove is unsubscribed from its
                // click.
                slot.Model = null;
                slot.onClick -= this.Remove;
            }

            // Selected cards use the active icon shadow, and unselected cards use the normal one.
            if ( selected ) {
                iconShadowActive.enabled = true;
                iconShadowNormal.enabled = false;

                if ( !backSelected.gameObject.activeSelf ) {
                    backSelected.gameObject.SetActive ( true );
                }

                if ( backNormal.gameObject.activeSelf ) {
                    backNormal.gameObject.SetActive ( false );
                }
            } else {
                iconShadowActive.enabled = false;
                iconShadowNormal.enabled = true;

                if ( backSelected.gameObject.activeSelf ) {
                    backSelected.gameObject.SetActive ( false );
                }

                if ( !backNormal.gameObject.activeSelf ) {
                    backNormal.gameObject.SetActive ( true );
                }
            }
        }

        public override void Clear ()
        {
            if ( slot != null )
            {
                // Forgetting the reference makes the next Refresh add a fresh slot through
                // changableStats instead of reusing the old view.
                slot = null;
            }
            
            base.Clear();
        }
    }
}
