/*
 * Shows localized text on the attached TextMeshProUGUI for a serialized id, optionally placed into
 * a format string. It refreshes on Start and on enable. While enabled it listens to
 * Localization.OnUpdate, so a language change rewrites the text, and disabling removes that
 * listener.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class Localize : UIBehaviour
{
    [SerializeField]
    int translationId;
    [SerializeField]
    bool useFormat = false;
    [SerializeField]
    string format;

    protected override void Start()
    {
        base.Start();
       
        UpdateTexts();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Localization.OnUpdate.AddListener(UpdateTexts);

        UpdateTexts();
    }

    protected override void OnDisable()
    {
        Localization.OnUpdate.RemoveListener(UpdateTexts);
    }

    /// <summary>
    /// Ids of zero or below leave the text unchanged. With useFormat, the translation fills {0} in
    /// format: format "Close: {0}" and translation "X" give "Close: X".
    /// </summary>
    private void UpdateTexts()
    {
        if (translationId > 0)
        {
            string translation = Localization.Get(translationId);
            GetComponent<TextMeshProUGUI>().text = useFormat ? string.Format(format, translation) : translation;
        }
    }
}
