/*
 * Sells a daily pack whose contents are generated from a seed and stored as JSON under
 * "currentDailyPack". Setting Data opens a one-day window and calls GenerateWithSeed. That method
 * loads the stored pack, decides whether to keep it, restart at tier 0 or move up a tier, and then
 * rolls the tier (in random mode), a bonus item type and two resources with a System.Random seeded
 * from the seed and tier. It splits the tier's gem budget among those parts and saves. Sku picks
 * the store product for the tier, and OnPurchase grants the stored contents. IsBought reports true
 * only after tier 2 is bought.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

[Serializable]
public class ValuePackDailyData : ValuePackData
{
    /// <summary>
    /// The gem budget for tiers 0, 1 and 2; the resources, the bonus item and the leftover gems are
    /// all carved out of it.
    /// </summary>
    const int GEM_VALUE_1 = 80;
    const int GEM_VALUE_2 = 240;
    const int GEM_VALUE_3 = 500;
    /// <summary>
    /// The gem price of one heal potion or one pearl when the bonus count is worked out.
    /// </summary>
    const int POTION_VALUE = 100;
    const int PEARL_VALUE = 100;
    /// <summary>
    /// Set by GenerateWithSeed from the tier.
    /// </summary>
    int selectedGemValue;
    /// <summary>
    /// The current pack; LoadCurrent replaces it, and SaveCurrent writes it.
    /// </summary>
    DailyPackData _currentPackData = new DailyPackData();
    DailyRewardData _data;

    /// <summary>
    /// When true, one tier is drawn at random per day; when false, the tiers are offered in order,
    /// 0 to 2.
    /// </summary>
    [Tooltip("If enabled it will generate 1 new pack each day. If disabled it will generate all packs in sequence each day.")]
    [SerializeField]
    private bool _random = false;

    public bool IsEndless { get { return _random; } }

    public override string BundleTitle
    {
        get
        {

            return Localization.Get(737);
        }
    }

    /// <summary>
    /// Maps tier 0, 1 or 2 to small, medium or big, with small for any other value, and appends
    /// ".discount" while discounted: tier 1 discounted gives storeSKU + ".medium.discount".
    /// </summary>
    public override string Sku
    {
        get
        {
            string sufix = "small";

            switch (_currentPackData.packType)
            {
                case 0:
                    sufix = "small";
                    break;
                case 1:
                    sufix = "medium";
                    break;
                case 2:
                    sufix = "big";
                    break;
                default:
                    sufix = "small";
                    break;
            }

            string result = string.Format("{0}.{1}", this.storeSKU, sufix);

            return this.settings.isDiscounted ? string.Format("{0}.discount", result) : result;
        }
    }

    /// <summary>
    /// All six products, listed so that every tier and discount variant can be queried whatever the
    /// current tier.
    /// </summary>
    public override List<string> SkuList
    {
        get
        {
            return new List<string>()
            {
                string.Format("{0}.{1}", this.storeSKU, "small"),
                string.Format("{0}.{1}.discount", this.storeSKU, "small"),
                string.Format("{0}.{1}", this.storeSKU, "medium"),
                string.Format("{0}.{1}.discount", this.storeSKU, "medium"),
                string.Format("{0}.{1}", this.storeSKU, "big"),
                string.Format("{0}.{1}.discount", this.storeSKU, "big"),
            };
        }
    }

    public DailyRewardData Data
    {
        get
        {

            return this._data;
        }
        // A null value only clears the field. Otherwise the window starts at the floored Unix
        // start time, ends one day later, is written to settings, and the pack is regenerated from
        // the data's timestamp.
        set
        {
            this._data = value;
            if (this._data == null)
            {
                return;
            }
            this.settings.start = Hourglass.ConvertFromUnixTimestamp(Math.Floor(this._data.start));
            this.settings.end = this.settings.start.AddDays(1d);
            this.settings.WriteSettings();

            GenerateWithSeed(this._data.timestamp);
        }
    }

    private DailyPackData LoadCurrent()
    {
        // Starts from a default pack, so a missing stored string yields tier 0 with empty
        // contents.
        _currentPackData = new DailyPackData();
        string result;
        if (DriftwoodIsland.Data.Collection.TryGetString("currentDailyPack", out result))
        {
            _currentPackData = JsonUtility.FromJson<DailyPackData>(result);
        }

        return _currentPackData;
    }

    private void SaveCurrent(DailyPackData data)
    {
        // Stored under the same key that LoadCurrent reads.
        string output = JsonUtility.ToJson(data);
        if (output != null)
        {
            DriftwoodIsland.Data.Collection.TrySetString("currentDailyPack", output);
        }
    }

    public override void OnPurchase()
    {
        base.OnPurchase();
        // The text is split on a comma: part 0 opens the toast and part 1 joins the last resource,
        // so the text needs at least one comma.
        string LocalizationText = string.Empty;
        if (Localization.currentCode == "zh")
        {
            LocalizationText = "你,和";
        }
        else
        {
            LocalizationText = Localization.Get(743);
        }
        string[] splits = LocalizationText.Split(',');
        string additionalMessage = splits[0] + " ";

        // Type 1 grants pearls and type 2 grants heal potions, each only when the amount is at
        // least 1; the toast gains the amount and the name.
        if (_currentPackData.itemType > 0)
        {
            switch (_currentPackData.itemType)
            {
                case 1:
                    if (_currentPackData.itemAmount >= 1)
                    {
                        BuffHelper.GeneratePearls(_currentPackData.itemAmount);
                        additionalMessage += _currentPackData.itemAmount.ToString() + " " + Localization.Get(745);
                    }
                    break;
                case 2:
                    if (_currentPackData.itemAmount >= 1)
                    {
                        BuffHelper.GenerateHeal(_currentPackData.itemAmount);
                        additionalMessage += _currentPackData.itemAmount.ToString() + " " + Localization.Get(744);
                    }
                    break;
            }
        }

        // The gems and then both resources are granted through ItemModifier.Add as Buy changes
        // tagged "OfferView" and "DailyPack".
        ItemModifier itemModifierOne = new ItemModifier()
        {
            Item = Collection.GetObject<Resource>("resource_gem"),
            Current = _currentPackData.gemAmount
        };

        itemModifierOne.Item.Change(itemModifierOne.Add(), ResourceChangeType.Buy, "OfferView", "DailyPack");

        ItemModifier itemModifierTwo = new ItemModifier()
        {
            Item = Collection.GetObject<Resource>(_currentPackData.resourceOneId),
            Current = _currentPackData.resourceOneAmount
        };

        itemModifierTwo.Item.Change(itemModifierTwo.Add(), ResourceChangeType.Buy, "OfferView", "DailyPack");

        ItemModifier itemModifierThree = new ItemModifier()
        {
            Item = Collection.GetObject<Resource>(_currentPackData.resourceTwoId),
            Current = _currentPackData.resourceTwoAmount
        };

        itemModifierThree.Item.Change(itemModifierThree.Add(), ResourceChangeType.Buy, "OfferView", "DailyPack");

        Game.ForageView.Refresh();
        Game.ResourcesView.Refresh();

        // The flags are set before Save so that the purchase is stored.
        this.settings.isBought = true;
        this.settings.isDiscounted = false;
        this.Save();

        // The separator is ", " for "en" and a full-width comma for any other language.
        string finalMessage = Localization.currentCode == "en" ? ", " : "，";

        // With no bonus item nothing precedes the gems, so a space is used instead of the
        // separator.
        if (_currentPackData.itemType == 0)
        {
            additionalMessage += string.Format(" +{0}<sprite name={1}>", DisplayUtil.Format(itemModifierOne.Current, 2), itemModifierOne.Item.IconInfo.IconId);
        }
        else
        {
            additionalMessage += string.Format(finalMessage + "+{0}<sprite name={1}>", DisplayUtil.Format(itemModifierOne.Current, 2), itemModifierOne.Item.IconInfo.IconId);
        }

        additionalMessage += string.Format(finalMessage + "+{0}<sprite name={1}>", DisplayUtil.Format(itemModifierTwo.Current, 2), itemModifierTwo.Item.IconInfo.IconId);
        additionalMessage += string.Format(" {0} +{1}<sprite name={2}>", splits[1], DisplayUtil.Format(itemModifierThree.Current, 2), itemModifierThree.Item.IconInfo.IconId);

        ToastView.AddToastMessage(additionalMessage, 2.5f);

        AudioController.Play("reward_collect");
    }

    public void GenerateWithSeed(int seed)
    {
        // Reloads the stored pack so the seed and tier checks below compare against what was
        // saved.
        LoadCurrent();
        int packType = 0;

        // In sequential mode the same seed with tier 2 bought changes nothing, and a new positive
        // seed restarts at tier 0. Otherwise a bought lower tier moves up one: stored seed 500,
        // tier 0 bought, called with 500 gives tier 1.
        if (!this._random)
        {
            packType = this._currentPackData.packType;
            if (seed > 0 && this._currentPackData.seed == seed && this.IsBought)
            {
                return;
            }
            else if (seed > 0 && this._currentPackData.seed != seed)
            {
                packType = 0;
                this._currentPackData.packType = packType;
                this.settings.isBought = false;
            }
            else if (settings.isBought && this._currentPackData.packType < 2)
            {
                packType = packType + 1;
                this._currentPackData.packType = packType;
                this.settings.isBought = false;

            }

        }
        else
        {
            // In random mode the same positive seed keeps the pack, and a new one clears the
            // bought flag before rerolling.
            if (seed > 0 && this._currentPackData.seed == seed)
            {
                return;
            }
            else if (seed > 0 && this._currentPackData.seed != seed)
            {
                this.settings.isBought = false;
            }

        }
        // Every regenerated pack is offered as discounted, so Sku returns the ".discount" product.
        this.settings.isDiscounted = true;
        this.settings.WriteSettings();


        _currentPackData.seed = seed;
        // Mixing in the tier makes each tier reproducible but distinct, so seed 500 at tier 1
        // seeds Random(1500); in random mode this uses the stored tier, before it is rolled.
        System.Random rnd = new System.Random(_currentPackData.seed + 1000 * _currentPackData.packType);

        if (this._random)
        {
            packType = rnd.Next(0, 3);
        }

        _currentPackData.packType = packType;
        UnityEngine.Debug.LogFormat("pack type: {0}", _currentPackData.packType);

        switch (_currentPackData.packType)
        {
            case 0:
                selectedGemValue = GEM_VALUE_1;
                break;
            case 1:
                selectedGemValue = GEM_VALUE_2;
                break;
            case 2:
                selectedGemValue = GEM_VALUE_3;
                break;
            default:
                selectedGemValue = GEM_VALUE_1;
                break;
        }

        // Next(1, 3) yields 1 or 2. The world flags below then force 1 or 2, or 0 when neither
        // pearls nor heal are in use.
        _currentPackData.itemType = rnd.Next(1, 3);

        if (Collection.World.UsePearls && Collection.World.UseHeal)
        {
            //do nothing
        }
        else if (Collection.World.UsePearls)
        {
            _currentPackData.itemType = 1;
        }
        else if (Collection.World.UseHeal)
        {
            _currentPackData.itemType = 2;
        }
        else
        {
            _currentPackData.itemType = 0;
        }

        List<string> resourceRndList = new List<string>()
                {
                    "resource_food",
                    "resource_wood",
                    "resource_rope",
                    "resource_stone",
                    "resource_metal",
                    "resource_coal",

                };


        // Keeps resources found in Collection that are unlocked; food and wood stay even when
        // locked, which keeps at least two candidates if both exist.
        resourceRndList = resourceRndList.FindAll(
            delegate (string x)
            {
                Resource res = Collection.GetObject<Resource>(x);
                return res != null && (!res.IsLocked() || res.Id == "resource_food" || res.Id == "resource_wood");
            }
            );

        int rndVal = 0;
        // The first pick is removed before the second draw, so the two resources always differ.
        rndVal = rnd.Next(0, resourceRndList.Count);
        _currentPackData.resourceOneId = resourceRndList[rndVal];
        resourceRndList.RemoveAt(rndVal);
        rndVal = rnd.Next(0, resourceRndList.Count);
        _currentPackData.resourceTwoId = resourceRndList[rndVal];
        resourceRndList.Clear();

        ItemModifier itemModifierOne = new ItemModifier()
        {
            Item = Collection.GetObject<Resource>(_currentPackData.resourceOneId),
            Current = 0
        };

        ItemModifier itemModifierTwo = new ItemModifier()
        {
            Item = Collection.GetObject<Resource>(_currentPackData.resourceTwoId),
            Current = 0
        };


        int leftAmount = selectedGemValue;

        // Each amount is the gem cost of half the resource's maximum, as a positive whole number.
        int amountOne = Mathf.FloorToInt(Mathf.Abs(ShopManager.instance.CalculateCost(itemModifierOne.Item.Amount.Max / 2, itemModifierOne.Item as Resource).Current));
        int amountTwo = Mathf.FloorToInt(Mathf.Abs(ShopManager.instance.CalculateCost(itemModifierTwo.Item.Amount.Max / 2, itemModifierTwo.Item as Resource).Current));
        // If paying both costs still leaves more than half the budget, the costs are used as they
        // are; otherwise half the budget is split in proportion. For budget 80 with costs 30 and
        // 20, 30 is not above 40, so 40 gems remain and the costs become 24 and 16.
        if (leftAmount - amountOne - amountTwo > selectedGemValue * 0.5f)
        {
            //leave some gems
            leftAmount -= amountOne + amountTwo;
        }
        else
        {
            int ratio = selectedGemValue * 50 / 100;
            leftAmount -= ratio;
            int amountOne2 = (amountOne * ratio) / (amountOne + amountTwo);
            int amountTwo2 = (amountTwo * ratio) / (amountOne + amountTwo);
            amountOne = amountOne2;
            amountTwo = amountTwo2;

        }

        //now calculate potion, each potion costs 100 gems
        if (_currentPackData.itemType > 0)
        {
            // A quarter of the budget buys whole items at 100 gems each: tier 0 gives 20, which
            // buys 0; tier 2 gives 125, which buys 1 pearl and deducts 100 gems.
            int potionCost = selectedGemValue * 25 / 100;
            int potionCount = 0;
            if (_currentPackData.itemType == 1)
            {
                potionCount = potionCost / PEARL_VALUE;
                potionCost = potionCount * PEARL_VALUE;
                _currentPackData.itemAmount = potionCount;
                if (_currentPackData.itemAmount < 1)
                {
                    _currentPackData.itemAmount = 0;
                }
                else
                {
                    leftAmount -= potionCost;
                }
            }
            else if (_currentPackData.itemType == 2)
            {
                potionCount = potionCost / POTION_VALUE;
                potionCost = potionCount * POTION_VALUE;
                if (_currentPackData.itemAmount < 1)
                {
                    _currentPackData.itemAmount = 0;
                }
                else
                {
                    leftAmount -= potionCost;
                }
            }
        }

        // Turns the gem values back into resource quantities; whatever is left of the budget
        // becomes the gem reward.
        itemModifierOne = ShopManager.instance.CalculateGain(amountOne, itemModifierOne.Item as Resource);
        itemModifierTwo = ShopManager.instance.CalculateGain(amountTwo, itemModifierTwo.Item as Resource);

        _currentPackData.gemAmount = leftAmount;
        _currentPackData.resourceOneAmount = (int)itemModifierOne.Current;
        _currentPackData.resourceTwoAmount = (int)itemModifierTwo.Current;

        // Persists the pack, then asks the game to auto-save.
        SaveCurrent(_currentPackData);

        Game.Instance.ScheduleAutoSave();
    }

    void CheckAmount(int amount = 100, string resId = "resource_food")
    {
        Resource res = Collection.GetObject<Resource>(resId);
        int calcAmount = amount;
        //determine the amount by which the resource will actually increase
        ItemModifier itemModifierOne = ShopManager.instance.CalculateGain(amount, res);
        int gainAmount = (int)Mathf.Abs(itemModifierOne.Current);
        //determine the gem value of the resource change
        ItemModifier itemModifierTwo = ShopManager.instance.CalculateCost((float)gainAmount, res);
        int newAmount = (int)Mathf.Abs(itemModifierTwo.Current);

    }

    /// <summary>
    /// Lists both resources, then the bonus only when its type and amount are above 0, then the
    /// gems; a new list is built on each get.
    /// </summary>
    public override List<PackItemData> PackItems
    {
        get
        {
            List<PackItemData> resultList = new List<PackItemData>();

            Resource resOne = Collection.GetObject<Resource>(this._currentPackData.resourceOneId);
            resultList.Add(new PackItemData()
            {
                title = Localization.Get(resOne.DescriptionInfo.TitleId),
                description = DisplayUtil.Format(this._currentPackData.resourceOneAmount, 2),
                iconId = GetIcon(resOne.Id)
            });
            Resource resTwo = Collection.GetObject<Resource>(this._currentPackData.resourceTwoId);
            resultList.Add(new PackItemData()
            {
                title = Localization.Get(resTwo.DescriptionInfo.TitleId),
                description = DisplayUtil.Format(this._currentPackData.resourceTwoAmount, 2),
                iconId = GetIcon(resTwo.Id)
            });

            if (_currentPackData.itemType > 0 && this._currentPackData.itemAmount > 0)
            {
                if (_currentPackData.itemType == 1)
                {
                    resultList.Add(new PackItemData()
                    {
                        title = Localization.Get(676),
                        description = this._currentPackData.itemAmount < 1 ? null : this._currentPackData.itemAmount.ToString(),
                        iconId = "consumables_buffbeadyellow"
                    });
                }
                else if (_currentPackData.itemType == 2)
                {
                    resultList.Add(new PackItemData()
                    {
                        title = Localization.Get(154),
                        description = this._currentPackData.itemAmount < 1 ? null : this._currentPackData.itemAmount.ToString(),
                        iconId = "consumables_potion_red"
                    });
                }
            }

            Resource gems = Collection.GetObject<Resource>("resource_gem");
            resultList.Add(new PackItemData()
            {
                title = Localization.Get(gems.DescriptionInfo.TitleId),
                description = DisplayUtil.Format(this._currentPackData.gemAmount, 2),
                iconId = GetIcon(gems.Id)
            });

            return resultList;
        }
    }

    /// <summary>
    /// Maps a resource id to its store icon name, or null for any other id.
    /// </summary>
    private string GetIcon(string resourceId)
    {
        switch (resourceId)
        {
            case "resource_food":
                return "store_food";
            case "resource_wood":
                return "store_wood";
            case "resource_stone":
                return "store_stone";
            case "resource_rope":
                return "store_rope";
            case "resource_metal":
                return "store_metal";
            case "resource_coal":
                return "store_coal";
            case "resource_gem":
                return "gems_box";
            default:
                return null;
        }
    }


    /// <summary>
    /// In sequential mode this keeps the offer open until the big tier is bought, because lower
    /// tiers never count as bought.
    /// </summary>
    public override bool IsBought
    {
        get
        {
            return base.IsBought && this._currentPackData.packType >= 2;
        }
    }
}
