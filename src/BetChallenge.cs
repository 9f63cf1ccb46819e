/*
 * Runs a three-round pirate betting mini-game tied to one location. Create or Load supplies the
 * BetPartData round state. TriggerStory then spawns the next generated story from XML templates,
 * and OnChoice reacts to the player's picks in those stories. A "choice" meta records the chosen
 * contestant and spawns an outcome story that rolls win or lose, and a "result" meta advances the
 * round or clears the pick. Each generated story is registered under a fixed id both on a location
 * and in Collection, and Destroy removes those ids. _data must be set through Create or Load
 * before a story is triggered or a bet choice arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using UnityEngine;
using UnityEngine.Events;

using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

/// <summary>
/// Serializable round state. challenger holds the contestant id picked in the current round and is
/// null between rounds. count is the number of rounds won so far, tier indexes tierMultiplier, and
/// templates holds the template ids drawn for the run.
/// </summary>
[Serializable]
public class BetPartData  {
    public string challenger;
    public int tier;
    public int count;
    public List<string> templates = new List<string>();
}

public class BetChallenge {
    const string BET_META = "pirateBet";
    /// <summary>
    /// Number of rounds per run: Create draws this many templates, and a win that brings count to
    /// this value builds the ending story.
    /// </summary>
    const int MAX_BETS = 3;

    ChallengeType challengeType = ChallengeType.BET;
    public PirateEvent onComplete = new PirateEvent();

    private Location origin;

    private BetPartData _data;
    /// <summary>
    /// Cost scale per tier, indexed by _data.tier, so tier must be 0, 1 or 2.
    /// </summary>
    private List<double> tierMultiplier = new List<double> { 1f, 1.25f, 1.5f };
    /// <summary>
    /// Negative percentages that become bet costs; within one contestant each resource is used at
    /// most once.
    /// </summary>
    private Dictionary<string, double> betResourceCosts = new Dictionary<string, double>{
        {"resource_food", -0.3},
        {"resource_rope", -0.27},
        {"resource_wood", -0.24},
        {"resource_metal", -0.09},
        {"resource_coal", -0.06},
        {"resource_stone", -0.15}
    };

    /// <summary>
    /// Listens to every story choice; OnChoice ignores those not coming from a story located at
    /// origin.
    /// </summary>
    public BetChallenge(Location origin) {
        this.origin = origin;
        StoryManager.onChoice.AddListener(OnChoice);
    }

    void OnChoice(StoryChoice choice) {
        object o;
        Story story = null;
        Dictionary<string, object> choiceContent = choice.content as Dictionary<string, object>;
        if(choiceContent != null && choiceContent.TryGetValue("origin",out o)) {
            story = o as Story;
        }

        if(story == null) {
            return;
        }

        // Only stories whose Location is this challenge's origin are handled, which generated
        // stories satisfy because they are stamped with origin.
        if (origin == null || origin != story.Location) {
            return;
        }

        if(choiceContent != null && choiceContent.ContainsKey("meta")) {
            // Any exception raised while reading the meta or building stories is caught and
            // discarded.
            try {
                // The bet meta is a dictionary whose "type" selects the branch and whose "id"
                // carries either a contestant id or a result keyword.
                object meta = choice.GetMeta(BET_META);
                if(meta != null) {
                    Dictionary<string, object> betMeta = meta as Dictionary<string, object>;
                    object val;
                    if(betMeta.TryGetValue("type", out val)) {
                        switch (val as string) {
                            case "choice": {
                                if(betMeta.TryGetValue("id", out val)) {
                                    string id = val as string;
                                    // The picked contestant is stored so TriggerStory can rebuild
                                    // this outcome story if it is triggered again before a result
                                    // arrives.
                                    _data.challenger = id;
                                    onComplete.Invoke(challengeType, false);
                                    CreateOutcomeStory(story.Location, story.People, _data.challenger);
                                }
                                return;
                            }
                            case "result": {
                                if(betMeta.TryGetValue("id", out val)) {
                                    switch (val as string) {
                                        case "win": {
                                                // The template is read before count is incremented,
                                                // so the ending uses the template of the round just
                                                // won. Example: the third win reads templates[2],
                                                // count becomes 3 and the ending is built.
                                                string temp = _data.templates[_data.count];
                                                _data.count++;
                                                _data.challenger = null;
                                                onComplete.Invoke(challengeType, false);
                                            if (_data.count >= MAX_BETS) {
                                                    CreateEndingStory(temp, story.Location, story.People);
                                                AnalyticsManager.SendEvent("story_end", new Dictionary<string, object> {
                                                    { "story_id", String.Format("pirate_betting_challenge_{0}",_data.tier+1)},
                                                    { "choice_count", -1},
                                                    { "time", -1},
                                                });
                                            }
                                            break;
                                        }
                                        case "lose": {
                                            // A loss clears the pick without advancing count, so
                                            // the next start story uses the same template index
                                            // again.
                                            _data.challenger = null;
                                                onComplete.Invoke(challengeType, false);
                                            break;
                                        }
                                        case "complete": {
                                            // "complete" reports completion with true and leaves
                                            // the round state untouched.
                                            onComplete.Invoke(challengeType, true);
                                            break;
                                        }
                                    }
                                }
                                return;
                            }
                        }
                        onComplete.Invoke(challengeType, false);
                    }
                    onComplete.Invoke(challengeType, false);
                }
            } catch (Exception ) {
            }

        }
    }

    /// <summary>
    /// Draws MAX_BETS template ids with a shuffle bag: ids are taken at random without repeats, and
    /// the bag refills from templateIds once it is empty. Example: with two ids both are used once,
    /// and the third draw repeats one of them. templateIds must not be empty. Count starts at zero
    /// and no challenger is set.
    /// </summary>
    public BetPartData Create(int tier, List<string> templateIds) {
        _data = new BetPartData();

        List<string> shuffleTemplate = new List<string>();
        _data.templates = new List<string>();
        _data.count = 0;
        while (_data.templates.Count < MAX_BETS) {
            if (shuffleTemplate.Count == 0) {
                shuffleTemplate = new List<string>(templateIds);
            }

            int v = UnityEngine.Random.Range(0, shuffleTemplate.Count);

            string temp = shuffleTemplate[v];

            shuffleTemplate.RemoveAt(v);
            _data.templates.Add(temp);
        }

        _data.tier = tier;
        return _data;
    }

    /// <summary>
    /// Returns the live object rather than a copy, so later rounds keep changing what the caller
    /// holds.
    /// </summary>
    public BetPartData Save() {
        return _data;
    }

    public void Load(BetPartData data) {
        _data = data;
    }

    /// <summary>
    /// Parses the template recipe's content as XML; an unknown id throws.
    /// </summary>
    XmlDocument LoadTemplate(string templateId) {
        XmlDocument doc = new XmlDocument();
        Recipe recipe;
        if (!Collection.CookBook.Recipes.TryGetValue(templateId, out recipe)) {
            throw new System.Exception("The bet template does not exist");
        }
        doc.LoadXml(recipe.Content);
        return doc;
    }

    void CreateStartStory(Location location, List<Person> people) {
        // count can equal the template count after the last win, so the index is clamped to the
        // final template.
        XmlDocument doc = LoadTemplate(_data.templates[Mathf.Min(_data.count, _data.templates.Count - 1)]);

        XmlNode intro = doc.SelectSingleNode("//intro/story");

        XmlNodeList contestants = doc.SelectNodes("//contestants/contestant");

        //fill in info story
        XmlNode infostory = doc.SelectSingleNode("//story[@id=\"info\"]");
        // Each description in the info story is filled from its i18n localization id when present,
        // and the attribute is then removed; an unparsable id reads as 0. Any "{tokens}"
        // placeholder is replaced by the rounds won so far.
        XmlNodeList descriptions = infostory.SelectNodes(".//description");

        foreach(XmlNode d in descriptions) {
            string text;
            if(d != null && d.Attributes["i18n"] != null) {
                int val;
                int.TryParse(d.Attributes["i18n"].Value, out val);

                text = Localization.Get(val);
                d.Attributes.RemoveAll();
            } else {
                text = d.InnerText;
            }

            d.InnerText = text.Replace("{tokens}", _data.count.ToString());
        }

        // Each contestant's info description and bet choice are moved into the info story: all
        // descriptions first, then all choices, each placed ahead of the story's existing choice.
        XmlNode tokenChoice = infostory.SelectSingleNode("./choice");
        foreach (XmlNode c in contestants) {
            XmlNode description = c.SelectSingleNode("./info/description");
            infostory.InsertBefore(description, tokenChoice);
        }

        foreach (XmlNode c in contestants) {
            XmlNode choice = c.SelectSingleNode("./choice");
            XmlNodeList cost = choice.SelectNodes("./cost/itemModifier");
            // A fresh copy per contestant lets different contestants reuse resources, while one
            // contestant never gets the same resource twice.
            var tempBetResources = new Dictionary<string, double>(betResourceCosts);
            foreach (XmlNode item in cost) {
                //randomly get one item from remaining item
                int v = UnityEngine.Random.Range(0, tempBetResources.Count);
                // percentMax becomes the drawn base cost times the tier multiplier; for example,
                // food at tier 1 gives -0.3 × 1.25 = -0.375.
                var itemCost = tempBetResources.ElementAt(v);
                tempBetResources.Remove(itemCost.Key);

                ((XmlNode)item.Attributes["percentMax"]).Value = (itemCost.Value * tierMultiplier[_data.tier] ).ToString();
                ((XmlNode)item.Attributes["id"]).Value = itemCost.Key;
            }
            infostory.InsertBefore(choice, tokenChoice);
        }



        // The intro subtree is wrapped in a generated story recipe under a fixed id that Destroy
        // later removes.
        Recipe r = new Recipe();
        r.Group = "story";
        r.Content = Collection.Factory.CreateXmlString(intro);
        r.Id = "story_pirate_bet_start";

        Base b = Collection.Factory.Create(r);
        if (b != null) {
            var product = b as Story;
            product.Generated = "Bet";
            // Location is set to origin even when the story is added to another location, because
            // OnChoice matches on origin.
            product.Location = origin;
            product.Progress = 0.5f;
            product.People = people;
            product.Id = r.Id;

            location.AddStory(product);
            Collection.AddStory(product.Id, product);
        }
    }

    void CreateOutcomeStory(Location location, List<Person> people, string challangerId) {
        XmlDocument doc = LoadTemplate(_data.templates[Mathf.Min(_data.count, _data.templates.Count - 1)]);
        XmlNode outcome = null;

        // Looks up the chosen contestant by id in the current round's template.
        XmlNode contestant = doc.SelectSingleNode(String.Format("//contestants/contestant[@id=\"{0}\"]",challangerId));

        // Holds the win chance in percent: Random.Range(0, 100) yields 0 to 99, and values below
        // it pick the win story. Example: winChance 30 wins on 0 to 29, a 30% chance. Without the
        // attribute the value stays 100 and always wins, and an unparsable value becomes 0 and
        // always loses.
        int chanceLose = 100;
        if (contestant != null && contestant.Attributes != null) {
            XmlNode chance = contestant.Attributes.GetNamedItem("winChance");
            if (chance != null) {
                int.TryParse(chance.Value, out chanceLose);                
            }
        }


        //determine the chance of whether outcome is successful or not
        int max = UnityEngine.Random.Range(0, 100);
        if (max < chanceLose) {
            outcome = contestant.SelectSingleNode(String.Format("./win/story", challangerId));
        } else {
            outcome = contestant.SelectSingleNode(String.Format("./lose/story", challangerId));
        }

        Recipe r = new Recipe();
        r.Group = "story";
        r.Content = Collection.Factory.CreateXmlString(outcome);
        r.Id = "story_pirate_bet_outcome";

        Base b = Collection.Factory.Create(r);
        if (b != null) {
            var product = b as Story;
            product.Generated = "Bet";
            product.Location = origin;
            product.Progress = 1f;
            product.People = people;
            product.Id = r.Id;

            location.AddStory(product);
            Collection.AddStory(product.Id,product);
        } 
    }

    /// <summary>
    /// Builds the closing story from the given template's ending node under a fixed id.
    /// </summary>
    void CreateEndingStory(string template, Location location, List<Person> people) {
        XmlDocument doc = LoadTemplate(template);
        XmlNode outcome = null;

        outcome = doc.SelectSingleNode("//ending/story");
        
        Recipe r = new Recipe();
        r.Group = "story";
        r.Content = Collection.Factory.CreateXmlString(outcome);
        r.Id = "story_pirate_bet_ending";

        Base b = Collection.Factory.Create(r);
        if (b != null) {
            var product = b as Story;
            product.Generated = "Bet";
            product.Location = origin;
            product.Progress = 2f;
            product.People = people;
            product.Id = r.Id;

            location.AddStory(product);
            Collection.AddStory(product.Id, product);
        }
    }

    /// <summary>
    /// Rebuilds the story for the current round. It shows the ending when count exceeds the
    /// template count and the start story when no contestant is picked. Otherwise it shows the
    /// outcome story for the picked contestant, which rolls the win chance again.
    /// </summary>
    public void TriggerStory(Location location, List<Person> people) {
        if (_data.count > _data.templates.Count) {
            CreateEndingStory(_data.templates[_data.templates.Count - 1], location, people);
            return;
        }

        if (string.IsNullOrEmpty(_data.challenger)) {
            CreateStartStory(location, people);
        }else {
            CreateOutcomeStory(location, people, _data.challenger);            
        }
    }

    /// <summary>
    /// Removes each of the three fixed story ids from Collection, origin and StoryManager; does
    /// nothing while no round state is set.
    /// </summary>
    public void Destroy() {
        if (_data == null) { return; }

        Collection.RemoveStory("story_pirate_bet_outcome");
        origin.RemoveStory("story_pirate_bet_outcome");
        StoryManager.DestroyStory("story_pirate_bet_outcome");

        Collection.RemoveStory("story_pirate_bet_start");
        origin.RemoveStory("story_pirate_bet_start");
        StoryManager.DestroyStory("story_pirate_bet_start");

        Collection.RemoveStory("story_pirate_bet_ending");
        origin.RemoveStory("story_pirate_bet_ending");
        StoryManager.DestroyStory("story_pirate_bet_ending");
    }
}
