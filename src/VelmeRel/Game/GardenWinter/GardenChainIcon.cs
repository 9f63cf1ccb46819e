/*
 * Shows one step of a state chain: the state's sprite and, when a next state is given, a small
 * icon for each transition from this state to that next state that has an icon. All three arrow
 * images are hidden on every Init; this code does not show them.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter
{
    public class GardenChainIcon : Poolable
    {
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Image background;
        [SerializeField]
        public Image arrowLeft;
        [SerializeField]
        public Image arrowRight;
        [SerializeField]
        public Image arrowDown;
        private List<GardenTileIcon> icons = new List<GardenTileIcon>();

        /// <summary>
        /// Icons are spawned under the background and added to the list without clearing it first,
        /// so Destroy has to run between uses or icons from earlier calls stay.
        /// </summary>
        public GardenChainIcon Init(GardenState state, GardenState nextState)
        {
            gameObject.SetActive(true);
            icon.sprite = state.sprite;
            icon.SetNativeSize();

            arrowLeft.gameObject.SetActive(false);
            arrowRight.gameObject.SetActive(false);
            arrowDown.gameObject.SetActive(false);
            if (nextState != null)
            {
                foreach (var tr in state.transitions)
                {
                    if (tr.icon == null) continue;
                    // Only transitions that lead to nextState's id count; several matching
                    // transitions each add their own icon.
                    if (tr.state != nextState.id) continue;
                    var ficon = Pooler.Spawn<GardenTileIcon>("GardenTileIcon", background.rectTransform);
                    ficon.icon.sprite = tr.icon;
                    ficon.icon.SetNativeSize();
                    icons.Add(ficon);
                    ficon.Show();
                }
            }
            return this;
        }

        /// <summary>
        /// Destroys the spawned transition icons before the base cleanup, so they do not stay
        /// behind under a reused chain icon.
        /// </summary>
        public override void Destroy()
        {
            foreach (var item in icons)
            {
                item.Destroy();
            }
            icons.Clear();
            base.Destroy();
        }
    }
}
