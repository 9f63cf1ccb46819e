/*
 * Shows a value pack with gem and potion counts plus one character. The first update with a person
 * spawns a CharacterView from the "views" pool under the character container and initializes it.
 * Later updates only swap the person. OnDestroy sends the view back to the pool, and
 * StartBuyAnimation animates the container before hiding it.
 */
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValuePackSaraContent : ValuePackContent<ValuePackSaraData>
{
    //*****************************
    //Character
    private const string OBJECT_NAME = "CharacterView";

    [Header("Character")]
    [SerializeField]
    private TextMeshProUGUI personName;

    [SerializeField]
    private RectTransform characterContainer;

    [SerializeField]
    private RectTransform sizeReference;

    [SerializeField]
    private DriftwoodIsland.SkillListView skillListView;

    /// <summary>
    /// Holds the pooled view between updates so that repeated updates reuse one instance.
    /// </summary>
    private CharacterView characterView = null;

    //*****************************
    //Gems
    [Header("Gems")]
    [SerializeField]
    private TextMeshProUGUI gemsAmountText;

    [Header("Potion")]
    [SerializeField]
    private TextMeshProUGUI potionAmountText;

    [SerializeField]
    private TextMeshProUGUI potionEnergyText;

    public override void UpdateContent(ValuePackData data)
    {
        base.UpdateContent(data);

        gemsAmountText.text = _data.getGemsAmount.ToString();
        potionAmountText.text = _data.getPotionAmount.ToString();
        // With a potion value of 10, the text reads "+10", with the energy sprite on the next
        // line.
        potionEnergyText.text = string.Format("+{0}\n<i><b><sprite name=icons_energy_sys></b></i>", _data.getPotionValue);

        if (_data.person != null)
        {
            if (characterView == null)
            {
                characterView = PoolManager.Pools["views"].Spawn(OBJECT_NAME, characterContainer.transform).GetComponent<CharacterView>();
                characterView.Init();
            }
            characterView.Person = _data.person;
            skillListView.Person = _data.person;

            characterView.transform.localScale = Vector3.one;
            float scale = 2.0f;
            // The character view stays at unit scale while its container is scaled to 2 in x and
            // y.
            characterContainer.localScale = new Vector2(scale, scale);

            personName.text = string.Format("{0}\n<size=10><color=#7C1B34FF>{1}</color></size>", _data.person.DescriptionInfo.Title, _data.person.DescriptionInfo.Description);
        }
    }

    public override void OnDestroy()
    {
        if (PoolManager.Pools != null && PoolManager.Pools.ContainsKey("views") && characterView != null)
        {
            PoolManager.Pools["views"].Despawn(characterView.transform);
            characterView.Clear();
            // Nulling the field lets a later update spawn a fresh view rather than reuse a
            // despawned one.
            characterView = null;
        }

        base.OnDestroy();
    }

    public override void StartBuyAnimation(DriftwoodIsland.Data.Person person)
    {
        // A null person leaves the container visible and plays nothing.
        if (person != null)
        {
            DriftwoodIsland.Game.DialogNewCharacterUnlocked.Animate(person, characterContainer);
            characterContainer.gameObject.SetActive(false);
        }
    }
}
