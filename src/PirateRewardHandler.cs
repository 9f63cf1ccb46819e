/*
 * Turns pirate-visit rewards into stories and game effects. GenerateReward draws a weighted item
 * from one tier of SmallRewards and fills in its Id. CreateRewardStory writes that item into a
 * story template and adds the story to a location. When that story ends, OnRewardChoice rebuilds
 * the item from the story's meta and GainReward applies it. The latest PirateState arrives through
 * the state-change listener and is kept in _state, which flag handling and generation read, so a
 * state must have arrived before they run.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;

using Random = UnityEngine.Random;
using DriftwoodIsland.Logic;

public class PirateRewardHandler
{
    const string REWARD_DEFAULT_TEMPLATE = "template_pirate_reward";
    const string REWARD_FLAG_TEMPLATE = "template_pirate_flag_reward";

    /// <summary>
    /// Key tying the two halves together: CreateRewardStory writes it as the meta node's key
    /// attribute, and OnRewardChoice reads the reward back with GetMeta under it.
    /// </summary>
    const string REWARD_META = "pirateReward";

    /// <summary>
    /// Null until the first state change or Load call; GainReward's Flag case, GenerateFlag and
    /// GenerateReward all dereference it.
    /// </summary>
    private PirateState _state;

    /// <summary>
    /// Paired with rewardParts by index: part j is offered while build j is not full, so
    /// rewardParts must be at least as long as rewardBuildings.
    /// </summary>
    public List<string> rewardBuildings = new List<string>();
    public List<string> rewardParts = new List<string>();

    public PirateRewardHandler()
    {
        StoryManager.onChoice.AddListener(OnRewardChoice);
        PirateManager.onStateChange.AddListener(OnPirateState);
    }

    public void Load(PirateState state)
    {
        _state = state;
    }

    public void OnPirateState(PirateState state)
    {
        Load(state);
    }

    private void OnRewardChoice(StoryChoice choice)
    {
        // Only choices that end a story carry a reward, and content must be a dictionary holding a
        // meta entry; any miss returns without effect.
        if (!choice.HasFlag(ChoiceType.End)) { return; }
        if (choice.content == null) { return; }
        var dict = choice.content as Dictionary<string, object>;
        if (dict == null) { return; }
        object meta;
        if (!dict.TryGetValue("meta", out meta)) { return; }
        var reward = choice.GetMeta(REWARD_META);
        if (reward == null) { return; }
        var rewardDict = reward as Dictionary<string, object>;
        if (rewardDict == null) { return; }

        StoryRewardItem rewardItem;
        rewardItem = new StoryRewardItem();
        // Every key is optional; a missing one leaves the struct default (Chance and Amount 0, Id
        // null). Values arrive as strings, so malformed numbers or type names make the Parse calls
        // throw.
        if (rewardDict.TryGetValue("type", out meta))
        {
            // Case-insensitive, so it accepts the Type.ToString() text written by
            // CreateRewardStory.
            rewardItem.Type = (StoryRewardType)Enum.Parse(typeof(StoryRewardType), meta as string, true);
        }
        if (rewardDict.TryGetValue("chance", out meta))
        {
            rewardItem.Chance = int.Parse(meta as string);
        }
        if (rewardDict.TryGetValue("amount", out meta))
        {
            rewardItem.Amount = int.Parse(meta as string);
        }
        if (rewardDict.TryGetValue("id", out meta))
        {
            rewardItem.Id = meta as string;
        }

        GainReward(rewardItem);
    }


    /// <summary>
    /// Resource, Essence and Gem look up a Resource by Id, and Part looks up a Part; each adds
    /// Amount through an ItemModifier tagged as a pirate reward. Pearl and Potion ignore Id, Flag
    /// raises that flag's saved count, and other types do nothing.
    /// </summary>
    public void GainReward(StoryRewardItem rewardItem)
    {
        ItemModifier amountMod = null;
        Item item = null;

        switch (rewardItem.Type)
        {
            case StoryRewardType.Resource:
                amountMod = new ItemModifier();
                item = Collection.GetObject<Resource>(rewardItem.Id);
                amountMod.Item = item;
                amountMod.Current = rewardItem.Amount;

                amountMod.Item.Change(amountMod.Add(), ResourceChangeType.Gain, "Pirate", "Pirate Reward");
                break;
            case StoryRewardType.Essence:
                item = Collection.GetObject<Resource>(rewardItem.Id);
                amountMod = new ItemModifier();
                amountMod.Item = item;
                amountMod.Current = rewardItem.Amount;

                amountMod.Item.Change(amountMod.Add(), ResourceChangeType.Gain, "Pirate", "Pirate Reward");
                break;
            case StoryRewardType.Gem:
                item = Collection.GetObject<Resource>(rewardItem.Id);
                amountMod = new ItemModifier();
                amountMod.Item = item;
                amountMod.Current = rewardItem.Amount;

                amountMod.Item.Change(amountMod.Add(), ResourceChangeType.Gain, "Pirate", "Pirate Reward");
                break;
            case StoryRewardType.Part:
                item = Collection.GetObject<Part>(rewardItem.Id);
                amountMod = new ItemModifier();
                amountMod.Item = item;
                amountMod.Current = rewardItem.Amount;
                amountMod.Item.Change(amountMod.Add(), ResourceChangeType.Gain, "Pirate", "Pirate Reward");
                break;
            case StoryRewardType.Pearl:
                BuffHelper.GeneratePearls(rewardItem.Amount);
                break;
            case StoryRewardType.Potion:
                BuffHelper.GeneratePotions(rewardItem.Amount);
                break;
            case StoryRewardType.Flag:
                var id = rewardItem.Id;
                var index = _state.Settings.Rewards.Flags.IndexOf(id);
                // The id's position in the settings list is its index into the saved counts, e.g.
                // "flag03_r" raises flags[2]; an id not in the list gives -1 and the indexer
                // throws.
                _state.Data.flags[index] += 1;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Picks the flag or default template and stamps the reward into its meta node so
    /// OnRewardChoice can rebuild it. It then fills the description and icon and adds the story to
    /// location and the global collection. Nothing happens if the template recipe is missing.
    /// </summary>
    public void CreateRewardStory(StoryRewardItem rewardItem, Location location, List<Person> people = null)
    {
        Recipe recipe = null;

        if (rewardItem.Type == StoryRewardType.Flag) {
            Collection.CookBook.Recipes.TryGetValue(REWARD_FLAG_TEMPLATE, out recipe);
        } else {
            Collection.CookBook.Recipes.TryGetValue(REWARD_DEFAULT_TEMPLATE, out recipe);
        }
        if (recipe == null) { return; }

        XmlDocument document = Collection.Factory.CreateXmlDocument(recipe.Content);

        // The template needs a meta node; each attribute added below becomes one key of the
        // dictionary read back by OnRewardChoice.
        XmlNode metaNode = document.SelectSingleNode("//meta");

        XmlAttribute typeAttr = document.CreateAttribute("type");
        typeAttr.Value = rewardItem.Type.ToString();
        metaNode.Attributes.Append(typeAttr);

        XmlAttribute chanceAttr = document.CreateAttribute("chance");
        chanceAttr.Value = rewardItem.Chance.ToString();
        metaNode.Attributes.Append(chanceAttr);

        XmlAttribute amountAttr = document.CreateAttribute("amount");
        amountAttr.Value = rewardItem.Amount.ToString();
        metaNode.Attributes.Append(amountAttr);

        XmlAttribute idAttr = document.CreateAttribute("id");
        // Id must be set before this call; a null Id throws here.
        idAttr.Value = rewardItem.Id.ToString();
        metaNode.Attributes.Append(idAttr);

        XmlAttribute keyAttr = document.CreateAttribute("key");
        keyAttr.Value = REWARD_META;
        metaNode.Attributes.Append(keyAttr);


        int outId = 0;
        string tmplText = null;
        string outputText = null;


        XmlNode descriptionNode = document.SelectSingleNode("//textBlock/description");
        // An i18n attribute holds a numeric localization id whose text becomes the format string,
        // after which the attributes are removed; otherwise the node's own text is the format
        // string.
        if (descriptionNode != null && descriptionNode.Attributes["i18n"] != null)
        {
            int.TryParse(descriptionNode.Attributes["i18n"].Value, out outId);
            outputText = Localization.Get(outId);
            descriptionNode.Attributes.RemoveAll();
        }
        else
        {
            outputText = descriptionNode.InnerText;
        }

        string amtStr = string.Empty;
        string title = string.Empty;

        Item itemData = null;

        // amtStr replaces {0} in the description and tmplText names the icon. Most types read
        // "{amount}x {title}"; Flag always shows a count of 1 with a fixed icon id, and the
        // default branch uses another DisplayUtil overload without the "x".
        switch (rewardItem.Type)
        {
            case StoryRewardType.Pearl:
                title = Localization.Get(676);
                amtStr = string.Format("{0}x {1}", DisplayUtil.ToString(rewardItem.Amount, 0, true), title);
                tmplText = rewardItem.Id;
                break;
            case StoryRewardType.Potion:
                title = Localization.Get(154);
                amtStr = string.Format("{0}x {1}", DisplayUtil.ToString(rewardItem.Amount, 0, true), title);
                tmplText = rewardItem.Id;
                break;
            case StoryRewardType.Part:
                itemData = Collection.GetObject<Item>(rewardItem.Id);
                title = itemData.DescriptionInfo.TitleId != 0 ? Localization.Get(itemData.DescriptionInfo.TitleId) : itemData.DescriptionInfo.Title;
                amtStr = string.Format("{0}x {1}", DisplayUtil.ToString(rewardItem.Amount, 0, true), title);
                tmplText = rewardItem.Id;
                break;
            case StoryRewardType.Flag:
                title = Localization.Get(4026);
                amtStr = string.Format("{0}x {1}", 1, title);
                tmplText = "collect_flagque";
                break;
            default:
                itemData = Collection.GetObject<Item>(rewardItem.Id);
                title = itemData.DescriptionInfo.TitleId != 0 ? Localization.Get(itemData.DescriptionInfo.TitleId) : itemData.DescriptionInfo.Title;
                amtStr = string.Format("{0} {1}", DisplayUtil.ToString(rewardItem.Amount, 0, true, false, true), title);
                tmplText = rewardItem.Id;
                break;
        }

        descriptionNode.InnerText = string.Format(outputText, amtStr);


        XmlNode imageNode = document.SelectSingleNode("//textBlock/image");
        // Only an existing id attribute is replaced, with the sprite name of the icon chosen
        // above.
        if (imageNode.Attributes["id"] != null)
        {
            imageNode.Attributes["id"].Value = Collection.GetIcon(tmplText, Collection.IconType.Id).name;
        }

        // A new recipe carries the edited XML to the factory, so the cached template's content is
        // left as it was for the next reward.
        var r = new Recipe();
        r.Id = recipe.Id;
        r.Group = recipe.Group;
        r.Content = Collection.Factory.CreateXmlString(document);
        var newRecipe = Collection.Factory.Create(r);

        var story = newRecipe as Story;
        if (story == null) { return; }

        story.Generated = "PirateReward";
        story.Location = location;
        story.Progress = 3f;
        story.People = people;
        story.Id = string.Format("story_{0}", Guid.NewGuid().ToString());

        story.IgnoreInterupt = true;

        location.AddStory(story);
        Collection.AddStory(story.Id, story);
    }

    public void CreateRewardStory(int rewardIndex, Location location, List<Person> people = null)
    {
        var s = GenerateReward(rewardIndex);
        CreateRewardStory(s, location, people);
    }

    /// <summary>
    /// Picks a flag uniformly at random whether or not it is owned, unlike GenerateReward, which
    /// prefers flags with a zero count.
    /// </summary>
    public StoryRewardItem GenerateFlag()
    {
        var genReward = new StoryRewardItem { Type = StoryRewardType.Flag, Chance = 1, Amount = 1 };

        var flagCount = _state.Data.flags.Count;
        var rnd = Random.Range(0, flagCount);
        var id = _state.Settings.Rewards.Flags[rnd];

        genReward.Id = id;

        return genReward;
    }

    /// <summary>
    /// Copies the tier's list so removals leave the settings as they are. It then drops entries
    /// that can't apply now, makes a weighted draw, and resolves the winner's Id and, for Resource,
    /// its Amount. The winner is a struct copy, so editing it doesn't touch the settings.
    /// </summary>
    private StoryRewardItem GenerateReward(int rewardIndex)
    {
        List<StoryRewardItem> items = null;
        items = new List<StoryRewardItem>(_state.Settings.Rewards.SmallRewards[rewardIndex].Rewards);

        // Walks backwards so RemoveAt doesn't shift entries still to be visited.
        for (int i = items.Count - 1; i >= 0; i--)
        {
            StoryRewardItem item = items[i];
            switch (item.Type)
            {
                case StoryRewardType.Essence:
                    if (!Collection.World.UseEssence) { items.RemoveAt(i); }
                    break;
                case StoryRewardType.Part:
                    // Part entries go once every reward building is full; with no reward buildings
                    // allFull stays true, so parts are dropped as well.
                    bool allFull = true;
                    for (int j = 0; j < rewardBuildings.Count; j++)
                    {
                        Build build = Collection.GetObject<Build>(rewardBuildings[j]);
                        allFull &= build.Amount.IsFull();
                    }
                    if (allFull) { items.RemoveAt(i); }
                    break;
                case StoryRewardType.Flag:
                    bool allCollected = true;

                    // Reads the manager's current state rather than _state. Flag entries go once
                    // every count is above zero; with no data or a null flags list the entry
                    // stays, since continue just moves to the next entry.
                    PirateState p_state = PirateManager.GetState();
                    if (p_state.Data != null)
                    {
                        if (p_state.Data.flags == null) { continue; }
                        p_state.Data.flags.ForEach(flag =>
                        {
                            allCollected &= flag > 0;
                        });

                        if (allCollected) { items.RemoveAt(i); }
                    }
                    break;
                default:
                    break;
            }
        }

        // Weighted draw: each entry spans Chance/totalChances of the range 0..1 in list order.
        // Example: weights 10, 15 and 4 give a total of 29 and bands 0-0.345, 0.345-0.862 and
        // 0.862-1, so r = 0.5 picks the second; a value on a boundary goes to the earlier entry.
        int totalChances = 0;
        items.ForEach(item =>
        {
            totalChances += item.Chance;
        });
        float p = 0f;
        var c = 0f;
        var r = Random.value;
        // Returned when no band matches, as with an empty filtered list; it then becomes a
        // Resource draw at 10 percent of a random resource's maximum.
        var ritem = new StoryRewardItem { Type = StoryRewardType.Resource, Chance = 100, Amount = 10 };
        foreach (StoryRewardItem x in items)
        {
            p = c;
            c = p + (float)x.Chance / (float)totalChances;
            if (p <= r && r <= c)
            {
                ritem = x;
                break;
            }
        }

        switch (ritem.Type)
        {
            case StoryRewardType.Resource:
                Resource res = BuffHelper.GetRandomResource();
                ritem.Id = res.Id;
                // Amount is read as a percentage of the resource's maximum, scaled by its shop
                // weight: Max 200, Amount 20 and weight 1.5 give 200*20/100*1.5 = 60, truncated to
                // int.
                ritem.Amount = (int)((res.Amount.Max * ritem.Amount) / 100f * ShopManager.instance.GetResourceWeight(res));

                break;
            case StoryRewardType.Essence:
                ritem.Id = "resource_essence";
                break;
            case StoryRewardType.Gem:
                ritem.Id = "resource_gem";
                break;
            case StoryRewardType.Part:
                // Offers only parts whose paired build is not full. If none qualify,
                // Random.Range(0, 0) returns 0 and idPart[0] throws, so the catch picks from all
                // parts instead.
                try
                {
                    List<string> idPart = new List<string>();
                    for (int j = 0; j < rewardBuildings.Count; j++)
                    {
                        Build build = Collection.GetObject<Build>(rewardBuildings[j]);
                        if (!build.Amount.IsFull())
                        {
                            idPart.Add(rewardParts[j]);
                        }
                    }
                    ritem.Id = idPart[Random.Range(0, idPart.Count)];
                }
                catch
                {
                    ritem.Id = rewardParts[Random.Range(0, rewardParts.Count)];
                }
                break;
            case StoryRewardType.Pearl:
                ritem.Id = "consumables_buffbeadorange";
                break;
            case StoryRewardType.Potion:
                ritem.Id = "consumables_potion_red";
                break;
            case StoryRewardType.Flag:
                // Prefers a flag with a zero count; when every flag is owned, the first flag in
                // the settings list is used.
                List<int> flagsFalse = new List<int>();
                for (int k = 0; k < _state.Data.flags.Count; k++)
                {
                    if (_state.Data.flags[k] == 0)
                    {
                        flagsFalse.Add(k);
                    }
                }
                int rndFlag = Random.Range(0, flagsFalse.Count);
                if (flagsFalse.Count > 0)
                {
                    rndFlag = flagsFalse[rndFlag];
                }
                else
                {
                    rndFlag = 0;
                }

                string id = _state.Settings.Rewards.Flags[rndFlag];
                ritem.Id = id;
                break;
        }

        return ritem;
    }
}
