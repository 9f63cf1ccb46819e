/*
 * Styles a confirm button as a stat view: it stores the text and a flag for which font replacement
 * to use, and each Refresh draws the background sprite and text colour from whether the button is
 * interactable. SetText and the Interactable setter both call Refresh, so callers never refresh by
 * hand after using them.
 */
using UnityEngine;
using UnityEngine.UI;
 
namespace DriftwoodIsland 
{
    public class ConfirmStatView : StatView
    {
        [SerializeField]
        private Sprite FullBackground;

        [SerializeField]
        private Sprite DisabledBackground;

        [SerializeField]
        private ComplexFontColor fullColor;

        [SerializeField]
        private ComplexFontColor disabledColor;
        public Button button;

        public bool Interactable
        {
            get => button.interactable;
            set
            {
                // The flag must be written before Refresh runs, because Refresh reads
                // button.interactable to choose the sprite and the colour.
                button.interactable = value;
                Refresh();
            }
        }

        private bool m_useNumbers = false;

        private string m_text = string.Empty;

        public void SetText(string text, bool useNumbers = false)
        {
            m_useNumbers = useNumbers;
            m_text = text;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            if(fontReplace != null)
            {
                if( m_useNumbers == true)
                {
                    fontReplace.Replace("en");
                }   
                else
                {
                    fontReplace.Replace();
                }
            }
            button.image.overrideSprite = button.interactable ? FullBackground : DisabledBackground;
            statText.color =  FontManager.Data.GetShaderColor(button.interactable ? fullColor : disabledColor);
            statText.text = m_text;

        }

        public override void Clear()
        {
            base.Clear();
            // Clear resets the stored state without redrawing, so the old text stays on screen
            // until the next Refresh.
            m_useNumbers = false;
            m_text = string.Empty;
        }
    }
}
