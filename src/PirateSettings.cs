/*
 * Default settings for pirate visits: visit timing in Visit and the reward tables read by the
 * reward handler. Flags holds the collectable flag ids. The part of each id after the underscore
 * picks the red or black frame in the slot view, and its position indexes the saved flag counts.
 * SmallRewards holds weighted tiers chosen by index in GenerateReward, where Chance is a weight
 * relative to the other entries of the same tier.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland;

[System.Serializable]
public class PirateSettings
{
    public PirateVisitSettings Visit = new PirateVisitSettings();
    public PirateRewards Rewards = new PirateRewards();

    public int NumOfTries = 10;

    /// <summary>
    /// Describes the visit settings only.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[PirateSettings] - {0}", Visit);
    }
}

[System.Serializable]
public class PirateRewards
{
    /// <summary>
    /// Order matters: GainReward and the collection view map each id to its position here, so
    /// reordering or inserting changes which saved count belongs to which flag.
    /// </summary>
    public List<string> Flags = new List<string> {
        "flag01_r","flag02_r","flag03_r","flag04_b","flag05_b",
        "flag06_b","flag07_b","flag08_b","flag09_b","flag10_b",
        "flag11_b","flag12_b","flag13_b","flag14_b","flag15_b",
        "flag16_b","flag17_b","flag18_b","flag19_b","flag20_b",
        "flag21_b","flag22_b","flag23_b","flag24_b","flag25_b",
        "flag26_b","flag27_b","flag28_b",
    };

    /// <summary>
    /// The first and second tiers each sum to 100, so their weights read as percentages before
    /// filtering; Gem with Amount 6 in tier one has chance 1/100. The third sums to 110, so its
    /// Part entry with weight 23 gets 23/110, about 21 percent. Removing Essence or Part entries at
    /// draw time raises the share of the rest. Resource Amount is a percentage of a resource's
    /// maximum; other amounts pass through unchanged. The last tier's single Part entry is dropped
    /// when every reward building is full, leaving the fallback Resource draw.
    /// </summary>
    public List<StoryReward> SmallRewards = new List<StoryReward>
    {
        new StoryReward { Rewards = new List<StoryRewardItem>
            {
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 10, Amount = 10 },
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 15, Amount = 20 },
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 4, Amount = 40 },

                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 10, Amount = 10 },
                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 5, Amount = 40 },
                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 5, Amount = 200 },

                new StoryRewardItem{ Type = StoryRewardType.Potion, Chance = 20, Amount = 5 },
                new StoryRewardItem{ Type = StoryRewardType.Potion, Chance = 8, Amount = 10 },

                new StoryRewardItem{ Type = StoryRewardType.Pearl, Chance = 6, Amount = 1 },
                new StoryRewardItem{ Type = StoryRewardType.Pearl, Chance = 3, Amount = 3 },

                new StoryRewardItem{ Type = StoryRewardType.Part, Chance = 8, Amount = 1 },
                new StoryRewardItem{ Type = StoryRewardType.Part, Chance = 3, Amount = 2 },

                new StoryRewardItem{ Type = StoryRewardType.Gem, Chance = 2, Amount = 4 },
                new StoryRewardItem{ Type = StoryRewardType.Gem, Chance = 1, Amount = 6 },
            }
        },
        new StoryReward { Rewards = new List<StoryRewardItem>
            {
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 6, Amount = 10 },
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 8, Amount = 25 },
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 5, Amount = 50 },

                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 8, Amount = 15 },
                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 4, Amount = 50 },
                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 3, Amount = 250 },

                new StoryRewardItem{ Type = StoryRewardType.Potion, Chance = 21, Amount = 5 },
                new StoryRewardItem{ Type = StoryRewardType.Potion, Chance = 10, Amount = 10 },

                new StoryRewardItem{ Type = StoryRewardType.Pearl, Chance = 10, Amount = 1 },
                new StoryRewardItem{ Type = StoryRewardType.Pearl, Chance = 4, Amount = 3 },

                new StoryRewardItem{ Type = StoryRewardType.Part, Chance = 14, Amount = 2 },
                new StoryRewardItem{ Type = StoryRewardType.Part, Chance = 3, Amount = 3 },

                new StoryRewardItem{ Type = StoryRewardType.Gem, Chance = 3, Amount = 6 },
                new StoryRewardItem{ Type = StoryRewardType.Gem, Chance = 1, Amount = 10 },
            }
        },
        new StoryReward { Rewards = new List<StoryRewardItem>
            {
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 6, Amount = 15 },
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 7, Amount = 35 },
                new StoryRewardItem{ Type = StoryRewardType.Resource, Chance = 6, Amount = 60 },

                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 5, Amount = 20 },
                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 5, Amount = 50 },
                new StoryRewardItem{ Type = StoryRewardType.Essence, Chance = 4, Amount = 250 },

                new StoryRewardItem{ Type = StoryRewardType.Potion, Chance = 13, Amount = 5 },
                new StoryRewardItem{ Type = StoryRewardType.Potion, Chance = 8, Amount = 10 },

                new StoryRewardItem{ Type = StoryRewardType.Pearl, Chance = 19, Amount = 1 },
                new StoryRewardItem{ Type = StoryRewardType.Pearl, Chance = 4, Amount = 3 },

                new StoryRewardItem{ Type = StoryRewardType.Part, Chance = 23, Amount = 3 },
                new StoryRewardItem{ Type = StoryRewardType.Part, Chance = 5, Amount = 6 },

                new StoryRewardItem{ Type = StoryRewardType.Gem, Chance = 4, Amount = 7 },
                new StoryRewardItem{ Type = StoryRewardType.Gem, Chance = 1, Amount = 25 },
            }
        },
        new StoryReward { Rewards = new List<StoryRewardItem>
            {
                new StoryRewardItem{ Type = StoryRewardType.Part, Chance = 10, Amount = 1 },
            }
        },
    };

    /// <summary>
    /// A single Flag entry with weight 10 and amount 1; Id is not serialized and stays unset, so a
    /// flag id must be assigned before the item reaches GainReward or CreateRewardStory.
    /// </summary>
    public List<StoryRewardItem> FlagRewards = new List<StoryRewardItem>
    {
        new StoryRewardItem{ Type = StoryRewardType.Flag, Chance = 10, Amount = 1 },
    };
}
