/*
 * Shows a value pack with one character, a hat and a tool. UpdateContent lazily spawns a
 * CharacterView from the "views" pool into the character container and points it and the skill
 * list at the pack's person. It then fills the hat and tool labels from their forage entries. Any
 * missing part is only logged, and its labels keep their previous text. OnDestroy despawns the
 * view, and StartBuyAnimation passes the container to the unlock animation before hiding it.
 */
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValuePackThreeContent : ValuePackContent<ValuePackThreeData>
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
    //Hat
    [Header("Hat")]
    [SerializeField]
    private TextMeshProUGUI hatNameText;

    [SerializeField]
    private TextMeshProUGUI hatDescriptionText;

    //*****************************
    //Tool
    [Header("Tool")]
    [SerializeField]
    private TextMeshProUGUI toolNameText;

    [SerializeField]
    private TextMeshProUGUI toolDescriptionText;

    public override void UpdateContent(ValuePackData data)
    {
        base.UpdateContent(data);
        
        // A null person leaves any earlier view and labels untouched.
        if (_data.person != null)
        {
            if (characterView == null)
            {
                // Requires the "views" pool to exist when the first person arrives.
                characterView = PoolManager.Pools["views"].Spawn(OBJECT_NAME, characterContainer.transform).GetComponent<CharacterView>();
                characterView.Init();
            }
            characterView.Person = _data.person;
            skillListView.Person = _data.person;

            characterView.transform.localScale = Vector3.one;
            float scale = 2.0f;
            // The container is doubled in x and y while the view itself is reset to unit scale.
            characterContainer.localScale = new Vector2(scale, scale);

            // A title "A" and description "B", for example, render as "A" over a smaller colored
            // "B".
            personName.text = string.Format("{0}\n<size=10><color=#7C1B34FF>{1}</color></size>", _data.person.DescriptionInfo.Title, _data.person.DescriptionInfo.Description);
        }
        else
        {
            Debug.Log("Person is null");
        }

        if (_data.hatForage != null)
        {
            // Title and description both go through DisplayUtil.ReplaceWithIcons before display.
            hatNameText.text = DisplayUtil.ReplaceWithIcons(_data.hatForage.ItemAmount.Item.DescriptionInfo.Title);
            hatDescriptionText.text = DisplayUtil.ReplaceWithIcons(_data.hatForage.ItemAmount.Item.DescriptionInfo.Description);
        }
        else
        {
            Debug.Log("Hat is null");
        }

        if (_data.toolForage != null)
        {
            toolNameText.text = DisplayUtil.ReplaceWithIcons(_data.toolForage.ItemAmount.Item.DescriptionInfo.Title);
            toolDescriptionText.text = DisplayUtil.ReplaceWithIcons(_data.toolForage.ItemAmount.Item.DescriptionInfo.Description);
        }
        else
        {
            Debug.Log("Tool is null");
        }
    }

    public override void OnDestroy()
    {
        if (PoolManager.Pools != null && PoolManager.Pools.ContainsKey("views") && characterView != null)
        {
            PoolManager.Pools["views"].Despawn(characterView.transform);
            characterView.Clear();
            // Clearing the reference lets a later update spawn a new view.
            characterView = null;
        }

        base.OnDestroy();
    }

    public override void StartBuyAnimation(DriftwoodIsland.Data.Person person)
    {
        if (person != null)
        {
            DriftwoodIsland.Game.DialogNewCharacterUnlocked.Animate(person, characterContainer);
            // The container is hidden after the call, so the animation receives it while it is
            // still active.
            characterContainer.gameObject.SetActive(false);
        }
    }
}
