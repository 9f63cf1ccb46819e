/*
 * Fills a value-pack offer panel with a featured character and two items. After the base update,
 * UpdateContent shows the person in a CharacterView taken once from the views pool and reused. It
 * fills the tool two texts from the weapon and the tool one texts from the mech, passing each
 * through ReplaceWithIcons. A missing person or item only logs a message and leaves the texts it
 * would have set unchanged. OnDestroy returns the view to the pool, and StartBuyAnimation hands
 * the character container to the unlock dialog.
 */
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;

public class ValuePackFiveContent : ValuePackContent<ValuePackFiveData>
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

    [Header("Tool One")]
    [SerializeField]
    private TextMeshProUGUI toolOneNameText;
    [SerializeField]
    private TextMeshProUGUI toolOneDescriptionText;

    [Header("Tool Two")]
    [SerializeField]
    private TextMeshProUGUI toolTwoNameText;
    [SerializeField]
    private TextMeshProUGUI toolTwoDescriptionText;

    /// <summary>
    /// Null until the first update with a person, and null again after OnDestroy.
    /// </summary>
    private DriftwoodIsland.CharacterView characterView;

    public override void UpdateContent(ValuePackData data)
    {
        // Runs first because the lines below read _data.
        base.UpdateContent(data);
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
        else
        {
            Debug.Log("Person is null");
        }

        if (_data.weapon != null)
        {
            // The weapon's texts come from its ItemAmount's item and fill the tool two fields.
            toolTwoNameText.text = DisplayUtil.ReplaceWithIcons(_data.weapon.ItemAmount.Item.DescriptionInfo.Title);
            toolTwoDescriptionText.text = DisplayUtil.ReplaceWithIcons(_data.weapon.ItemAmount.Item.DescriptionInfo.Description);
        }
        else
        {
            Debug.Log("Hat is null");
        }

        if (_data.mech != null)
        {
            // The mech's DescriptionInfo is read directly and fills the tool one fields.
            toolOneNameText.text = DisplayUtil.ReplaceWithIcons(_data.mech.DescriptionInfo.Title);
            toolOneDescriptionText.text = DisplayUtil.ReplaceWithIcons(_data.mech.DescriptionInfo.Description);
        }
        else
        {
            Debug.Log("Tool is null");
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
