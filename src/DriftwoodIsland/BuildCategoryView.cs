/*
 * Ties a build category's content panel to its tab's toggle. While the view is enabled, each
 * toggle change shows or hides both the tab graphics and the content. Count passes straight
 * through to the tab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DriftwoodIsland
{  
    public class BuildCategoryView : BasicView
    {
        public ScrollRect scrollRect;
        [SerializeField]
        protected RectTransform content;
        public RectTransform Content { get { return content; } }
        [SerializeField]
        protected BuildTabView tab;
        public BuildTabView Tab { get { return tab; } }

        public int Count { get { return tab.Count; } set {tab.Count = value; } }

        protected override void OnEnable()
        {
            // Listening only while enabled stops re-enabling from stacking duplicate listeners.
            tab.Toggle.onValueChanged.AddListener(OnToggle);
        }

        protected override void OnDisable()
        {
            tab.Toggle.onValueChanged.RemoveListener(OnToggle);
        }

        public void OnToggle(bool isOn)
        {
            if(isOn){
                tab.Show();
                AudioController.Play("button_click");
                
                content.gameObject.SetActive(true);
            }

            else{
                // Deselecting a category also clears the shared build view's tags, before the tab
                // and content are hidden.
                Game.BuildView.ClearTags();

                tab.Hide();
                content.gameObject.SetActive(false);
            }
            
        }

        /// <summary>
        /// Adds nothing beyond the base refresh.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
        }
    }
}
