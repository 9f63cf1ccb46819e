/*
 * Sets up a two-stage fight challenge at one location, with a pet fight first and then a pirate
 * fight. Create(tier, ids) picks the enemies, and TriggerStory turns the next fight not yet won
 * into a story: it fills a recipe template's XML with rolled power, toughness and win chance.
 * OnStoryChoice, subscribed in the constructor, records wins from end choices of stories at the
 * origin location and reports the result through onComplete. Load and Save swap the FightPartData
 * that holds the tier, ids and win flags, and GrindBranch is a plain tree node holding an XML
 * node.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class FightChallenge
{
	ChallengeType challengeType=ChallengeType.FIGHT;
	public PirateEvent onComplete = new PirateEvent();

	public List<string> pirateList;
	public List<string> petsList;
	
	public float hZero = 100f;
	public float hSFactor = 1.5f;
	public float hSteep= 40f;
	public float hRoll= 2f;
	
	public float fZero = 15f;
	public float fSFactor = 0.01f;
	public float fSteep= 9f;
	public float fRoll = 0.9f;
	
	public List<float> chanceBorders = new List<float>{0f, 3f, 7f, 10f, 27f, 44f, 70f, 80f, 90f};
	const float DEFAULT_CHANCE = 50f;
	const float MIN_CHANCE = 10f;
	const float MAX_CHANCE = 90f;

	public List<float> tierCoef = new List<float> { 1f, 1.5f, 2f };

	Location origin;

	FightPartData _data;

	const string PET_TEMPLATE = "template_fight_pet";
	const string PIRATE_TEMPLATE = "template_fight_pirate";
	const string FIGHT_PART_META = "fightPartEnd";

	public FightChallenge(Location origin)
	{
		this.origin = origin;
		_data = new FightPartData();
		StoryManager.onChoice.AddListener(OnStoryChoice);
	}

	private int CalculateLevelFromVanilla(int tier)
	{
		// Total fight skill is the per-person average times the vanilla head count.
		float vSkillFight = Collection.PeopleHelper.SkillAvgCurrent(SkillType.FIGHT) * Collection.PeopleHelper.VanillaPeopleCount();// skill average is per person
		if (vSkillFight < 200f){
			return 1;
		}
		// For example, a total of 1000 gives round(0.04 * 1000) = 40, which is then clamped to
		// 1–200.
		int level = Mathf.RoundToInt(0.04f * vSkillFight);
		level = Mathf.Clamp(level, 1, 200);

		return level;
	}

	private EnemySettings Create(int tier)
	{
		var level = CalculateLevelFromVanilla(tier);
		// The two rolls feed three stats. Fight skill uses the lower roll, energy uses the gap
		// between the rolls, and chance uses 100 minus the higher roll. For example, rolls of 30
		// and 70 give bigRoll 30, delta 40 and powerRoll 30.
		float chanceRoll = Random.Range(0f, 100f);
		float toughnessRoll = Random.Range(0f, 100f);
		float powerRoll = 100 - Mathf.Max(chanceRoll, toughnessRoll);
		float bigRoll = Mathf.Min(chanceRoll, toughnessRoll);
		float delta = Mathf.Max(chanceRoll, toughnessRoll) - Mathf.Min(chanceRoll, toughnessRoll);
		return new EnemySettings()
		{
			EnergyCurrent = CalculateEnergy(tier,level, delta),
			EnergyMax = CalculateEnergy(tier,level, delta),
			FightSkillCurrent = CalculateFightSkill(tier, level,bigRoll),
			FightSkillMax = CalculateFightSkill(tier, level,bigRoll),
			Chance = CalculateChance(powerRoll),
			Tier = tier,
			Level = level
		};
	}

	private float CalculateEnergy(int tier,int level, float roll)
	{
		// tier must be 1–3 because it indexes tierCoef. For example, level 10, tier 1 and roll 40
		// give 100 + 10 * 1 * 1.5 * (40 + 2 * 40) = 1900.
		return Mathf.Round(hZero + level * tierCoef[tier-1] * hSFactor * (hSteep + roll * hRoll));
	}

	private float CalculateFightSkill(int tier, int level ,float roll)
	{
		// For example, level 10, tier 1 and roll 30 give 15 + 10 * 0.01 * (9 + 27) = 18.6, which
		// rounds to 19.
		return Mathf.Round(fZero + level * tierCoef[tier-1] * fSFactor * (fSteep + roll * fRoll));
	}

	private float CalculateChance(float chanceRoll)
	{
		// The roll is placed in the bracket [borders[i], borders[i+1]), and the result
		// interpolates 10 * (i + 1 + fraction). For example, 30 falls in [27, 44) at i = 4 and
		// gives round(10 * (5 + 3/17)) = 52. Any roll not caught by a bracket reaches the last
		// index and returns 90, and an empty list returns 50.
		for (int i = 0; i < chanceBorders.Count; i++)
		{
			if (i < chanceBorders.Count - 1)
			{
				if (chanceRoll >= chanceBorders[i] && chanceRoll < chanceBorders[i + 1])
				{
					return Mathf.Round(MIN_CHANCE * (i + 1 + (chanceRoll - chanceBorders[i]) / (chanceBorders[i + 1] - chanceBorders[i])));
				}
			}
			else
			{
				return MAX_CHANCE;
			}
		}

		return DEFAULT_CHANCE;
	}

	private Story CreateStory(string template, int tier, string enemyId, Location location, List<Person> people = null)
	{
		var setting = Create(tier);
		Person enemy = Collection.GetObject<Person>(enemyId);
		Recipe recipe;
		string id = string.Format(template);
		Collection.CookBook.Recipes.TryGetValue(id, out recipe);
		XmlDocument xmlDocument = Collection.Factory.CreateXmlDocument(recipe.Content);
		// A description with an i18n attribute takes its localized text from the parsed key, and
		// its attributes are stripped. Otherwise the existing text is kept. In both cases {name}
		// becomes the enemy's title.
		XmlNodeList descriptionNodes = xmlDocument.SelectNodes("//description");
		foreach (XmlNode item in descriptionNodes)
		{
			string value;
			if (item != null && item.Attributes["i18n"] != null)
			{
				int.TryParse(item.Attributes["i18n"].Value, out var key);
				value = Localization.Get(key);
				item.Attributes.RemoveAll();
			}
			else
			{
				value = item.InnerText;
			}

			item.InnerText = value.Replace("{name}", enemy.DescriptionInfo.Title);
		}

		XmlNodeList imageNodes = xmlDocument.SelectNodes("//image");
		foreach (XmlNode item2 in imageNodes)
		{
			if (item2.Attributes["id"] != null)
			{
				item2.Attributes["id"].Value = enemyId;
			}
		}
		// The rolled stats are written into the enemy node, with chance stored as a fraction, so
		// 52 becomes 0.52.
		XmlNode fight = xmlDocument.SelectSingleNode("//fight/enemy");
		fight.SelectSingleNode("./@id").Value = enemyId;
		fight.SelectSingleNode("./power/@max").Value = setting.FightSkillMax + "";
		fight.SelectSingleNode("./power/@current").Value = setting.FightSkillCurrent + "";
		fight.SelectSingleNode("./toughness/@max").Value = setting.EnergyMax + "";
		fight.SelectSingleNode("./toughness/@current").Value = setting.EnergyCurrent + "";
		fight.SelectSingleNode("./settings/@roll").Value = (setting.Chance / 100) + "";

		// The meta key fightPartEnd is what OnStoryChoice looks for to recognise the end of a
		// fight.
		XmlNode meta = xmlDocument.SelectSingleNode("//meta");

		XmlAttribute metaKeyAttribute = xmlDocument.CreateAttribute("key");
		metaKeyAttribute.Value = FIGHT_PART_META;
		meta.Attributes.Append(metaKeyAttribute);

		XmlAttribute metaIdAttribute = xmlDocument.CreateAttribute("id");
		metaIdAttribute.Value = template;
		meta.Attributes.Append(metaIdAttribute);

		// A fresh recipe with the same group is built from the edited XML. If the factory returns
		// null, the story is neither set up nor added to the location.
		Recipe _recipe = new Recipe()
		{
			Group = recipe.Group,
			Content = Collection.Factory.CreateXmlString(xmlDocument)
		};
		Base @base = Collection.Factory.Create(_recipe);
		if (@base == null)
		{
			return null;
		}
		Story story = @base as Story;
		story.Generated = "Hunt";
		story.Location = location;
		story.Progress = 0.5f;
		story.People = people;
		// The story's id is the template name, and TriggerStory, OnStoryChoice and Destroy all
		// find the fight stories by that id.
		story.Id = template;
		location.AddStory(story);
		return story;
	}

	public void Load(FightPartData data)
	{
		_data = data;
	}

	public FightPartData Save()
	{
		return _data;
	}

	/// <summary>
	/// Picks one random pirate and one random pet for the tier and replaces the current data
	/// through Load.
	/// </summary>
	public void Create(int tier,List<string> pirateIds,List<string> petIds)
	{
		FightPartData data = new FightPartData();
		data.tier = tier;

		int pirateIndex = Random.Range(0, pirateIds.Count);
		int petIndex = Random.Range(0, petIds.Count);

		data.pirateId = pirateIds[pirateIndex];
		data.petId = petIds[petIndex];

		Load(data);
	}


	/// <summary>
	/// Choices that are not end choices, or whose origin story lies at another location, are
	/// ignored. An end choice whose content lacks a meta entry reports failure. When the meta entry
	/// is present, the fightPartEnd meta marks the matching win, and onComplete gets true only once
	/// both the pet and the pirate are beaten.
	/// </summary>
	void OnStoryChoice(StoryChoice choice)
	{
		if (!choice.HasFlag(ChoiceType.End))
			return;
		object _origin;
		Story story = null;
		var content = choice.content as Dictionary<string, object>;
		if (content != null)
		{
			if (content.TryGetValue("origin", out _origin))
			{
				story = _origin as Story;
			}
		}
		if (story == null)
			return;
		if (origin == null || origin != story.Location)
			return;

		if (content != null && content.ContainsKey("meta"))
		{
			object _part = choice.GetMeta(FIGHT_PART_META);
			if (_part != null)
			{
				switch(story.Id)
				{
					case PET_TEMPLATE:
						_data.petWin = true;
						break;
					case PIRATE_TEMPLATE:
						_data.pirateWin = true;
						break;
				}
				bool moveOn = _data.petWin && _data.pirateWin;

				if (moveOn)
				{
					AnalyticsManager.SendEvent("story_end", new Dictionary<string, object>
					{
						// 08052022 Battle numbered from 0 to 2 so the story Id needs +1
						{ "story_id", $"pirate_fighting_challenge_{_data.tier+1}" },
						{ "choice_count",-1 },
						{ "time", -1 },
					});
				}
				onComplete.Invoke(challengeType, moveOn);
			}
		} else {
			onComplete.Invoke(challengeType, false);
		}
		
	}

	public void TriggerStory(Location location, List<Person> people)
	{
		// If a fight story is already present at the location, nothing new is created, so at most
		// one fight runs there at a time.
		if (location.Stories != null && location.Stories.Count > 0)
		{
			List<Story> stories = location.Stories.ToList();
			foreach (Story item in stories)
			{
				if (item.Id == PET_TEMPLATE)
				{
					return;
				}

				if (item.Id == PIRATE_TEMPLATE)
				{
					return;
				}
			}
		}

		Story story;

		// The pet fight comes before the pirate fight, and nothing is created once both are won.
		// The stored tier is 0-based, so tier + 1 matches tierCoef[tier-1].
		if (!_data.petWin)
		{
			// 08052022 Battle numbered from 0 to 2 so the story Id needs +1
			story = CreateStory(PET_TEMPLATE, _data.tier+1, _data.petId, location, people);
			Collection.AddStory(story.Id, story);
		}
		else if (!_data.pirateWin)
		{
			// 08052022 Battle numbered from 0 to 2 so the story Id needs +1
			story = CreateStory(PIRATE_TEMPLATE, _data.tier+1, _data.pirateId, location, people);
			Collection.AddStory(story.Id, story);
		}
	}

	/// <summary>
	/// Both fight stories are removed from the collection, from the origin location and from the
	/// story manager.
	/// </summary>
	public void Destroy()
	{
		Collection.RemoveStory(PIRATE_TEMPLATE);
		origin.RemoveStory(PIRATE_TEMPLATE);
		StoryManager.DestroyStory(PIRATE_TEMPLATE);

		Collection.RemoveStory(PET_TEMPLATE);
		origin.RemoveStory(PET_TEMPLATE);
		StoryManager.DestroyStory(PET_TEMPLATE);
	}
}

public class GrindBranch
{
	public GrindBranch parent;
	public List<GrindBranch> children;
	public int depth,index;
	public bool isVisited,isCorrect;
	public XmlNode node;
	public string  name;
}
