/*
 * One pooled button in the language list: Init binds it to its view, a language code and a
 * localized label, and a click plays a sound and passes the code to the view.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class LanguageItem : UIBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;

    private LanguageView view;
    private string code;

    public void Init(LanguageView VIEW, string LANGUAGE_CODE, int LOCALIZATION_ID)
    {
        view = VIEW;
        code = LANGUAGE_CODE;

        text.text = Localization.Get(LOCALIZATION_ID);
    }

    public void OnClick()
    {
        AudioController.Play("button_click");
        view.SetLanguage(code);
    }

    /// <summary>
    /// Drops the references before LanguageView returns the item to the pool.
    /// </summary>
    public void Destroy()
    {
        view = null;
        code = null;
    }
}
