/*
 * One shop tab page whose visibility follows its tab's toggle. It starts hidden, and each time the
 * toggle turns on or off, the tab and the page are shown or hidden together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
    public class ShopCategoryView : BasicView
    {
        [SerializeField] protected RectTransform content;
        [SerializeField] protected BasicTabView tab;

        #region Properties

        public RectTransform Content { get { return content; } }
        public BasicTabView Tab { get { return tab; } }

        #endregion

        #region Unity

        protected override void Awake()
        {
            // Stays hidden until its tab toggle turns on.
            gameObject.SetActive( false );

            // A page without a tab never subscribes, so only outside code can show it.
            if ( tab )
                tab.Toggle.onValueChanged.AddListener( OnToggle );
        }

        #endregion

        public void OnToggle( bool isOn )
        {
            if ( isOn )
            {
                tab.Show();
                gameObject.SetActive( true );
            }
            else
            {
                tab.Hide();
                gameObject.SetActive( false );
            }
        }
    }
}
