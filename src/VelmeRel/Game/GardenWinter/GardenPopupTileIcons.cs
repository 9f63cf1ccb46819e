/*
 * Builds a row of GardenChainIcon views for a GardenChain and points arrows between them. Init
 * spawns icons from the pool into items and sets a flag, so that the next LateUpdate reads the
 * icons' anchored positions to pick each arrow. Destroy returns the icons and empties the list,
 * which Init never does, so a reused object needs Destroy before its next Init.
 */
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using UnityEngine;

namespace VelmeRel.Game.GardenWinter
{
    /// <summary>
    /// A chain's states in a row of icons, each with the icon of the step that leads to the next one.
    /// </summary>
    public class GardenPopupTileIcons : Poolable
    {
        private List<GardenChainIcon> items = new List<GardenChainIcon>();
        private bool doupdate;

        public GardenPopupTileIcons Init(GameGarden garden, GardenChain chain)
        {
            // The first icon pairs the chain's source state, found in the garden, with the state
            // its source transition reaches.
            GardenState state = chain.GetState(chain.sourceTransition.state);
            items.Add(Pooler.Spawn<GardenChainIcon>("GardenChainIcon", transform).Init(garden.GetState(chain.sourceState), state));

            List<GardenState> visited = new List<GardenState>();
            // A state seen before ends the walk, so plain steps that loop back still give a finite
            // row.
            while (state != null && !visited.Contains(state))
            {
                visited.Add(state);

                // The next state is the one reached by a plain step (no repeat count, no chance)
                GardenState next = null;
                foreach (GardenStateTransition t in state.transitions)
                {
                    // A step with loopTrigger 2 or chanceTrigger 0.5 is skipped; if none
                    // qualifies, next is null and the walk ends.
                    if (t != null && t.loopTrigger == -1 && t.chanceTrigger >= 1)
                    {
                        next = chain.GetState(t.state);
                        break;
                    }
                }

                if (state.showInChain)
                {
                    items.Add(Pooler.Spawn<GardenChainIcon>("GardenChainIcon", transform).Init(state, next));
                }
                state = next;
            }

            doupdate = true;
            return this;
        }

        private void LateUpdate()
        {
            if (!doupdate) return;
            doupdate = false;

            for (int i = 0; i < items.Count - 1; i++)
            {
                GardenChainIcon current = items[i];
                GardenChainIcon following = items[i + 1];

                Vector2 diff = (following.transform as RectTransform).anchoredPosition - (current.transform as RectTransform).anchoredPosition;

                // Shifts of one unit or less count as none; an icon above gets no arrow, nor does
                // the last icon.
                if (diff.x > 1)
                {
                    current.arrowRight.gameObject.SetActive(true);
                }
                else if (diff.x < -1)
                {
                    current.arrowLeft.gameObject.SetActive(true);
                }
                else if (diff.y < -1)
                {
                    current.arrowDown.gameObject.SetActive(true);
                }
            }
        }

        public override void Destroy()
        {
            foreach (GardenChainIcon item in items)
            {
                item.Destroy();
            }
            items.Clear();
            base.Destroy();
        }
    }
}
