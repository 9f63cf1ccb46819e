/*
 * Fills a value pack view with gem and potion counts and, when the pack has a person, that
 * person's skills and a two-line name label. Unlike the pooled-character variants, it spawns no
 * character view. The buy animation runs on the character container itself, which is then hidden.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValuePackNineContent : ValuePackContent<ValuePackNineData>
{
    //*****************************
    //Character
    [Header("Character")]
    [SerializeField]
    private TextMeshProUGUI personName;

    [SerializeField]
    private DriftwoodIsland.SkillListView skillListView;

    [SerializeField]
    private RectTransform characterContainer;

    //*****************************
    //Gems
    [Header("Gems")]
    [SerializeField]
    private TextMeshProUGUI gemsAmountText;

    [Header("Potion")]
    [SerializeField]
    private TextMeshProUGUI potionAmountText;

    [Header("Sparkles")]
    [SerializeField]
    private float delayMin;

    [SerializeField]
    private float delayMax;

    [SerializeField]
    private System.Collections.Generic.List<ImageAnimation> sparkles;

    public override void UpdateContent(ValuePackData data)
    {
        base.UpdateContent(data);

        // The typed _data is read only after the base update has run, and both counts are shown as
        // plain numbers.
        gemsAmountText.text = _data.getGemsAmount.ToString();
        potionAmountText.text = _data.getPotionAmount.ToString();

        if (_data.person != null)
        {
            skillListView.Person = _data.person;

            // Rich text puts the title on the first line and the description below it at size 10
            // in a fixed color.
            personName.text = string.Format("{0}\n<size=10><color=#7C1B34FF>{1}</color></size>", _data.person.DescriptionInfo.Title, _data.person.DescriptionInfo.Description);
        }
    }

    public override void OnDestroy()
    {
        if (PoolManager.Pools != null && PoolManager.Pools.ContainsKey("views"))
        {
        }

        base.OnDestroy();
    }

    public override void StartBuyAnimation(DriftwoodIsland.Data.Person person)
    {
        if (person != null)
        {
            // A null person skips the animation and leaves the container visible.
            DriftwoodIsland.Game.DialogNewCharacterUnlocked.Animate(person, characterContainer);
            characterContainer.gameObject.SetActive(false);
        }
    }
}
