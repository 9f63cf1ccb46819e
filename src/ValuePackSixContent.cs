/*
 * Shows a value pack holding a character plus two items, a wig and a weapon. The character comes
 * not from a person field but from the pack's labor entry, whose id is mapped to a Person through
 * Collection. A pooled CharacterView from "views" then shows that person. Each missing part is
 * only logged, leaving its labels as they were. OnDestroy returns the view to the pool.
 */
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValuePackSixContent : ValuePackContent<ValuePackSixData>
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

    private CharacterView characterView = null;

    //*****************************
    //Wig
    [Header("Wig")]
    [SerializeField]
    private TextMeshProUGUI toolOneNameText;

    [SerializeField]
    private TextMeshProUGUI toolOneDescriptionText;

    //*****************************
    //Weapon
    [Header("Weapon")]
    [SerializeField]
    private TextMeshProUGUI toolTwoNameText;

    [SerializeField]
    private TextMeshProUGUI toolTwoDescriptionText;

    public override void UpdateContent(ValuePackData data)
    {
        base.UpdateContent(data);

        if (_data.labor != null)
        {
            if (characterView == null)
            {
                characterView = PoolManager.Pools["views"].Spawn(OBJECT_NAME, characterContainer.transform).GetComponent<CharacterView>();
                characterView.Init();
            }

            // Every "labor_" substring is removed, so an id "labor_x" becomes "x".
            string tempId = _data.labor.Id.Replace("labor_", string.Empty);
            // The result is used without a null check, so the stripped id must name a Person in
            // the collection.
            Person person = Collection.GetObject<Person>(tempId);

            characterView.Person = person;
            skillListView.Person = person;

            characterView.transform.localScale = Vector3.one;
            float scale = 1.0f;
            // Unlike the other character packs, the container stays at unit scale here.
            characterContainer.localScale = new Vector2(scale, scale);

            personName.text = string.Format("{0}\n<size=10><color=#7C1B34FF>{1}</color></size>", person.DescriptionInfo.Title, person.DescriptionInfo.Description);
        }
        else
        {
            Debug.Log("Person is null");
        }

        if (_data.weapon != null)
        {
            // The weapon fills the second tool's labels; both texts go through
            // DisplayUtil.ReplaceWithIcons before display.
            toolTwoNameText.text = DisplayUtil.ReplaceWithIcons(_data.weapon.ItemAmount.Item.DescriptionInfo.Title);
            toolTwoDescriptionText.text = DisplayUtil.ReplaceWithIcons(_data.weapon.ItemAmount.Item.DescriptionInfo.Description);
        }
        else
        {
            Debug.Log("Hat is null");
        }

        if (_data.wig != null)
        {
            // The wig fills the first tool's labels.
            toolOneNameText.text = DisplayUtil.ReplaceWithIcons(_data.wig.ItemAmount.Item.DescriptionInfo.Title);
            toolOneDescriptionText.text = DisplayUtil.ReplaceWithIcons(_data.wig.ItemAmount.Item.DescriptionInfo.Description);
        }
        else
        {
            Debug.Log("Tool is null");
        }
    }

    public override void OnDestroy()
    {
        // Skips despawning when pools are missing or no character view was spawned.
        if (PoolManager.Pools != null && PoolManager.Pools.ContainsKey("views") && characterView != null)
        {
            PoolManager.Pools["views"].Despawn(characterView.transform);
            characterView.Clear();
            characterView = null;
        }

        base.OnDestroy();
    }

    public override void StartBuyAnimation(DriftwoodIsland.Data.Person person)
    {
        if (person != null)
        {
            // Animates with the person passed in, not the one looked up from the labor id.
            DriftwoodIsland.Game.DialogNewCharacterUnlocked.Animate(person, characterContainer);
            characterContainer.gameObject.SetActive(false);
        }
    }
}
