/*
 * Fills a value-pack offer panel with gem and potion amounts and a featured character. After the
 * base update, UpdateContent writes the amounts and, when the pack has a person, shows that person
 * in a CharacterView taken once from the views pool and reused. OnDestroy returns that view to the
 * pool, and StartBuyAnimation hands the character container to the unlock dialog.
 */
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;

public class ValuePackEightContent : ValuePackContent<ValuePackEightData>
{
    [Header("Character")]
    [SerializeField]
    private TextMeshProUGUI personName;
    [SerializeField]
    private RectTransform characterContainer;
    [SerializeField]
    private RectTransform sizeReference;
    [SerializeField]
    private DriftwoodIsland.SkillListView skillListView;

    [Header("Gems")]
    [SerializeField]
    private TextMeshProUGUI gemsAmountText;

    [Header("Potion")]
    [SerializeField]
    private TextMeshProUGUI potionAmountText;
    [SerializeField]
    private TextMeshProUGUI potionEnergyText;

    /// <summary>
    /// Null until the first update with a person, and null again after OnDestroy.
    /// </summary>
    private DriftwoodIsland.CharacterView characterView;

    public override void UpdateContent(ValuePackData data)
    {
        // Runs first because the lines below read _data.
        base.UpdateContent(data);
        gemsAmountText.text = _data.getGemsAmount.ToString();

        potionAmountText.text = _data.getPotionAmount.ToString();
        // The value is followed by an energy sprite on the next line, for example +50 above the
        // icon.
        potionEnergyText.text = string.Format("+{0}\n<i><b><sprite name=icons_energy_sys></b></i>", _data.getPotionValue);


        if (_data.person != null)
        {
            // Spawned only once; later updates only swap the Person.
            if (characterView == null)
            {
                characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer.transform).GetComponent<DriftwoodIsland.CharacterView>();
                characterView.Init();
            }
            characterView.Person = _data.person;
            skillListView.Person = _data.person;
            // The view is kept at scale 1 while its container is scaled to 2, so the character is
            // drawn at double size.
            characterView.transform.localScale = Vector3.one;

            var scale = 2f;
            var size = new Vector2(scale, scale);
            characterContainer.localScale = size;

            // Title, then the description on a second line in size 10 and a fixed colour using TMP
            // rich text.
            personName.text = string.Format("{0}\n<size=10><color=#7C1B34FF>{1}</color></size>", _data.person.DescriptionInfo.Title, _data.person.DescriptionInfo.Description);
        }
    }

    public override void OnDestroy()
    {
        var pool = PoolManager.Pools;
        // Despawns only when the pool registry exists, has a views pool and a view was spawned;
        // the view is cleared after it is despawned.
        if (pool != null && pool.ContainsKey("views") && characterView != null)
        {
            PoolManager.Pools["views"].Despawn(characterView.transform);
            characterView.Clear();
            characterView = null;
        }

        base.OnDestroy();
    }

    public override void StartBuyAnimation(DriftwoodIsland.Data.Person person)
    {
        // A null person does nothing; otherwise the container is hidden, and nothing here shows it
        // again.
        if (person != null)
        {
            DriftwoodIsland.Game.DialogNewCharacterUnlocked.Animate(person, characterContainer);
            characterContainer.gameObject.SetActive(false);
        }
    }
}
