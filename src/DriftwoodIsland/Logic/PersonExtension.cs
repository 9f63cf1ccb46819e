/*
 * Extension methods holding game rules over the data types. PersonExtension finds skills and
 * applies or reverts skill and energy modifiers, with skill changes also sending a stat_change
 * analytics event. It swaps equipment by removing the old item's modifiers before adding the new
 * one's, and answers checks such as busy, dead or assignable. A Mech's skills are rebuilt by
 * Calculate from its crew and item list, which Enter and EquipItem call after changing either.
 * SlotExtension links bindable objects to camp and map slots kept in Collection.CookBook, and
 * WantExtension reports when a limited want amount has run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Logic
{
    public static class PersonExtension
    {
        /// <summary>
        /// Returns the first skill of the given type, or null when the person, the skill list or a
        /// match is missing; callers below treat null as lacking the skill.
        /// </summary>
        public static Skill FindSkill(this Person person, SkillType skillType)
        {
            Skill skill = null;

            if (person == null)
                return skill;

            if (person != null && person.Skills == null)
                return skill;

            for(int i= 0; i< person.Skills.Count; i++)
            {
                if (person.Skills[i].Type == skillType)
                {
                    skill = person.Skills[i];
                    break;
                }
            }

            return skill;
        }

        /// <summary>
        /// The casts give each call a static SkillModifier or EnergyModifier type, so it binds to
        /// those overloads instead of back to this one. Any other modifier kind yields an empty
        /// Change.
        /// </summary>
        public static Change Add(this Person person, Modifier modifier)
        {
            if (modifier is SkillModifier)
            {
                return person.Add(modifier as SkillModifier);
            }
            else if(modifier is EnergyModifier)
            {
                return person.Add(modifier as EnergyModifier);
            }    
            return new Change();
        }
        /// <summary>
        /// A skill with Max 0 counts as absent: nothing changes and no event is sent. The event
        /// reports rounded gain and total; current 2.4 rising to 5.6 reports change 3 and total 6.
        /// </summary>
        public static Change Add (this Person person, SkillModifier skillModifier)
        {
            Skill skill = FindSkill(person, skillModifier.Type);
            if (skill == null || skill.Max == 0)
                return new Change();

            float initCurrent = skill.Current;
            Change change = skill.Change(skillModifier.Add());

            AnalyticsManager.SendEvent
            (
                "stat_change",
                new Dictionary<string, object>
                {
                    { "survivor_id",      person.Id },
                    { "skill_id",         skillModifier.Type },
                    { "change",           Mathf.RoundToInt(change.current - initCurrent) },
                    { "total",            Mathf.RoundToInt(change.current) },
                    { "source_id",        "NA" },
                }
            );

            return change;
        }
        /// <summary>
        /// Keeps the fill ratio when max moves: at 5 of 10 (ratio 0.5), a modifier lifting max to
        /// 20 sets RawCurrent to 20 × 0.5 = 10. Max is floored at 10 first. If the earlier max or
        /// current was 0, the ratio is 0 and a max change leaves current at 0.
        /// </summary>
        public static Change Add(this Person person, EnergyModifier energyModifier, bool showEffect = false)
        {
            Change previousEnergy = person.Energy.ToParticle();
            float previousProgress = previousEnergy.max > 0 && previousEnergy.current > 0 
                ? previousEnergy.current / previousEnergy.max
                : 0;

            Change change = person.Energy.Change(energyModifier.Add());

            Change currentEnergy = person.Energy.ToParticle();
            if(showEffect)
            {
                // The transition is queued only when showEffect is set and current energy rose.
                if (currentEnergy.current > previousEnergy.current)
                    PersonManager.Instance.AddPersonChangeTransition(person, previousEnergy, person.Energy.ToParticle(), ChangeTransitionType.Energy);
            }

            person.Energy.Max = Mathf.Max(10f, person.Energy.Max);

            // currentEnergy was read before the floor of 10, so this compares the max the modifier
            // produced against the earlier one.
            if (!Mathf.Approximately(currentEnergy.max - previousEnergy.max, 0f))
                person.Energy.RawCurrent = person.Energy.Max * previousProgress;

            return change;
        }
        /// <summary>
        /// Mirrors the skill Add with skillModifier.Remove(), sending the same stat_change event.
        /// </summary>
        public static Change Remove(this Person person, SkillModifier skillModifier)
        {
            Skill skill = FindSkill(person, skillModifier.Type);
            if (skill == null || skill.Max == 0)
                return new Change();

            float initCurrent = skill.Current;
            Change change = skill.Change(skillModifier.Remove());

            AnalyticsManager.SendEvent
            (
                "stat_change",
                new Dictionary<string, object>
                {
                    { "survivor_id",      person.Id },
                    { "skill_id",         skillModifier.Type },
                    { "change",           Mathf.RoundToInt(change.current - initCurrent) },
                    { "total",            Mathf.RoundToInt(change.current) },
                    { "source_id",        "NA" },
                }
            );

            return change;
        }
        /// <summary>
        /// Unlike the energy Add, there is no ratio rescale, no floor on max and no effect.
        /// </summary>
        public static Change Remove(this Person person, EnergyModifier energyModifier)
        {
            return person.Energy.Change(energyModifier.Remove());
        }
        #region Equipment
        /// <summary>
        /// Returns the previously equipped tool so the caller can keep it; null means refused, a
        /// Mech, or nothing equipped before. A null tool unequips without checking CanEquipTool.
        /// </summary>
        public static Tool Equip(this Person person, Tool tool)
        {
            if (tool != null && person.Equipment.CanEquipTool == false)
                return null;

            Mech mech = person as Mech;
            // A Mech appends the item to its list and recalculates instead of using one slot, so
            // no previous tool is returned.
            if (mech != null)
            {
                mech.EquipItem(tool);
                return null;
            }

            // Old modifiers go before the new ones are added, so a skill never keeps both bonuses.
            Tool _tool = person.Equipment.Tool;
            if (_tool != null)
            {
                for (int i = 0; i < _tool.SkillModifiers.Count; i++)
                {
                    person.Remove(_tool.SkillModifiers[i]);
                }
            }

            person.Equipment.Tool = tool;
            if (person.Equipment.Tool != null)
            {
                for (int i = 0; i < person.Equipment.Tool.SkillModifiers.Count; i++)
                {
                    person.Add(person.Equipment.Tool.SkillModifiers[i]);
                }
            }
            return _tool;
        }
        /// <summary>
        /// Same swap as the tool Equip; a null hat unequips without checking CanEquipHat.
        /// </summary>
        public static Hat Equip(this Person person, Hat hat)
        {
            if (hat != null && person.Equipment.CanEquipHat == false)
                return null;

            Mech mech = person as Mech;
            if (mech != null)
            {
                mech.EquipItem(hat);
                return null;
            }

            Hat _hat = person.Equipment.Hat;
            if (_hat != null)
            {
                for (int i = 0; i < _hat.SkillModifiers.Count; i++)
                {
                    person.Remove(_hat.SkillModifiers[i]);
                }
            }

            person.Equipment.Hat = hat;

            if (person.Equipment.Hat != null)
            {
                for (int i = 0; i < person.Equipment.Hat.SkillModifiers.Count; i++)
                {
                    person.Add(person.Equipment.Hat.SkillModifiers[i]);
                }
            }
            // Cleared after each non-Mech swap, so a further non-null hat is refused until
            // something sets it again.
            person.Equipment.CanEquipHat = false;
            return _hat;
        }
        #endregion
        public static bool IsBusy(this Person person)
        {
            return person.Assignment != null;
        }
        public static bool IsHealing(this Person person)
        {
            return person.IsBusy() 
                && person.Assignment.Location is Rehab;
        }
        /// <summary>
        /// An empty limited charge counts as death; unlimited or missing charges never do.
        /// </summary>
        public static bool IsDead(this Person person)
        {
            if (person.Energy.IsEmpty())
                return true;

            if (person.HasCharges()
                && person.Charge.IsEmpty())
                return true;

            return false;
        }
        public static bool IsAssignable(this Person person)
        {
            if (person.IsBusy())
                return false;

            if (person.IsDead())
                return false;

            return true;
        }
        public static bool IsAvailable(this Person person)
        {
            return person.IsLocked() == false;
        }
        /// <summary>
        /// Starts at 0, so a null person, no skills, or only negative maxima give 0.
        /// </summary>
        public static float MaxSkill(this Person person)
        {
            float max = 0;

            if (person == null)
                return max;

            if (person.Skills == null || person.Skills.Count == 0)
                return max;

            foreach (Skill skill in person.Skills)
            {
                max = Mathf.Max(skill.Max, max);
            }
            return max;
        }
        /// <summary>
        /// Max of the skill of that type, or 0 when the person lacks it.
        /// </summary>
        public static float MaxSkill(this Person person, SkillType type)
        {
            Skill skill = person.FindSkill(type);
            return skill != null ? person.FindSkill(type).Max : 0;
        }
        public static bool IsVanilla(this Person person)
        {
            return person.Vanilla;
        }

        /// <summary>
        /// Locking comes first, then the person is taken off their assigned location, so a locked
        /// person keeps no assignment.
        /// </summary>
        public static void Lock(this Person person)
        {
            LockExtension.Lock(person);
                       
            if (person.IsBusy())
                Work.Remove(person.Assignment.Location, person);
        }

        /// <summary>
        /// True only for a non-null, limited charge, which is also the only kind UseCharge spends.
        /// </summary>
        public static bool HasCharges(this Person person)
        {
            if (person == null)
                return false;
            if (person.Charge == null)
                return false;

            return person.Charge.Unlimited == false;
        }
        public static void UseCharge(this Person person)
        {
            if (person.HasCharges())
            {
                person.Charge.RawCurrent--;
            }
        }
        /// <summary>
        /// A skill counts only if present with a Max not approximately 0.
        /// </summary>
        public static bool CanExplore(this Person person)
        {
            Skill skill = person.FindSkill(SkillType.EXPLORE);
            bool empty = skill == null
                || Mathf.Approximately(skill.Max, 0f);

            return empty == false;
        }
        public static bool CanForage(this Person person)
        {
            Skill skill = person.FindSkill(SkillType.FORAGE);
            bool empty = skill == null 
                || Mathf.Approximately(skill.Max, 0f);
            
            return empty == false;
        }
        /// <summary>
        /// The gate is the FORAGE skill; then Mech labor takes anyone but mechs and birds, Bird
        /// labor only birds, Normal labor anyone but birds, and other types are refused.
        /// </summary>
        public static bool CanLabor(this Person person, Labor labor)
        {
            Skill skill = person.FindSkill(SkillType.FORAGE);
            bool empty = skill == null
                || Mathf.Approximately(skill.Max, 0f);

            if (empty)
                return false;

            switch (labor.Type)
            {
                case LaborType.Mech:
                    return (person is Mech) == false && (person is Bird) == false;
                case LaborType.Bird:
                    return person is Bird;
                case LaborType.Normal:
                    return (person is Bird) == false;
            }
            return false;
        }
        public static bool CanBuild(this Person person)
        {
            Skill skill = person.FindSkill(SkillType.BUILD);
            bool empty = skill == null
                || Mathf.Approximately(skill.Max, 0f);

            return empty == false;
        }

        /// <summary>
        /// Created on demand; duplicates are allowed here and dropped by Calculate.
        /// </summary>
        public static void Add(this Mech mech, Person person)
        {
            if(mech.Crew == null)
            {
                mech.Crew = new List<Person>();
            }

            mech.Crew.Add(person);
        }
        /// <summary>
        /// An emptied crew becomes null again, so readers of Crew must expect null as well as an
        /// empty list.
        /// </summary>
        public static void Remove(this Mech mech, Person person)
        {
            if(mech.Crew != null)
            {
                mech.Crew.Remove(person);
                if(mech.Crew.Count == 0)
                {
                    mech.Crew = null;
                }
            }
        }
        /// <summary>
        /// Only mechs have derived stats; other people are left unchanged.
        /// </summary>
        public static void Calculate(this Person person)
        {
            Mech mech = person as Mech;
            if(mech != null)
            {
                mech.Calculate();
            }
        }
        /// <summary>
        /// All skills are zeroed, then each crew member's matching Max and Current are summed: crew
        /// explore 3/2 and 4/4 give the mech max 7, current 6. Item modifiers then add to current
        /// only. With no crew, skills stay 0 and equipment is untouched.
        /// </summary>
        public static void Calculate(this Mech mech)
        {
            foreach(Skill skill in mech.Skills)
            {
                skill.RawCurrent = 0;
                skill.Max = 0;
            }

            if (mech.Crew == null)
                return;

            // Drops crew entries added twice so no one is counted twice; the deduplicated list is
            // stored back.
            mech.Crew = mech.Crew.Distinct().ToList();
            foreach (Person person in mech.Crew)
            {
                foreach(Skill skill in mech.Skills)
                {
                    Skill s = person.FindSkill(skill.Type);
                    if(s != null)
                    {
                        skill.Max += s.Max;
                        skill.RawCurrent += s.Current;
                    }
                }
            }

            // Holders are created when missing and their modifier lists emptied, so repeated calls
            // do not pile up entries.
            if (mech.Equipment.Tool == null)
                mech.Equipment.Tool = new Tool();
                
            if (mech.Equipment.Tool.SkillModifiers == null)
                mech.Equipment.Tool.SkillModifiers = new List<SkillModifier>();
            else
                mech.Equipment.Tool.SkillModifiers.Clear();

            if (mech.Equipment.Hat == null)
                mech.Equipment.Hat = new Hat();

            if (mech.Equipment.Hat.SkillModifiers == null)
                mech.Equipment.Hat.SkillModifiers = new List<SkillModifier>();
            else
                mech.Equipment.Hat.SkillModifiers.Clear();

            if (mech.Items == null)
                mech.Items = new List<Item>();

            // A modifier whose skill type the mech lacks is skipped.
            foreach (Item item in mech.Items)
            {
                Tool tool = item as Tool;
                if(tool != null)
                {
                    foreach (SkillModifier modifier in tool.SkillModifiers)
                    {
                        mech.Equipment.Tool.SkillModifiers.Add(modifier);
                        Skill skill = mech.FindSkill(modifier.Type);
                        if (skill != null)
                        {
                            skill.RawCurrent += modifier.Current;
                        }
                    }
                }

                Hat hat = item as Hat;
                if (hat != null)
                {
                    foreach (SkillModifier modifier in hat.SkillModifiers)
                    {
                        Skill skill = mech.FindSkill(modifier.Type);
                        if (skill != null)
                        {
                            skill.RawCurrent += modifier.Current;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// IsLocked is read before Unlock, so a locked mech whose energy progress is 0 is refilled
        /// to max when crew enters.
        /// </summary>
        public static void Enter(this Mech mech, List<Person> list)
        {
            foreach (Person person in list)
            {
                mech.Add(person);
            }

            mech.Calculate();

            if (mech.IsLocked()
                && Mathf.Approximately(mech.Energy.Progress(), 0f ))
                mech.Energy.RawCurrent = mech.Energy.Max;

            mech.Unlock();
            Game.PeopleView.Refresh();
        }
        /// <summary>
        /// Clears the crew without recalculating, so skills keep their last values until the next
        /// Calculate.
        /// </summary>
        public static void Exit(this Mech mech)
        {
            if (mech.Crew != null)
                mech.Crew.Clear();

            mech.Lock();
            Game.PeopleView.Refresh();
        }
        /// <summary>
        /// Items are only appended, so adding the same item twice counts its modifiers twice.
        /// </summary>
        public static Item EquipItem(this Mech mech, Item item)
        {
            if (mech.Items == null)
            {
                mech.Items = new List<Item>();
            }
            mech.Items.Add(item);

            mech.Calculate();
            return item;
        }
    }

}

public static class SlotExtension
{
    /// <summary>
    /// Keeps unowned dynamic slots strictly closer than maxDistance: with the target at (0,0), a
    /// free slot at (60,80) is exactly 100 away and excluded at the default. The target itself
    /// counts when it is a free dynamic slot.
    /// </summary>
    public static List<Slot> GetFreeSlotsAroundTarget(this Map map,DriftwoodIsland.Data.Slot target, float maxDistance = 100)
    {
        
        Vector2 targetVector2 = new Vector2(target.PosX,target.PosY);

        List<Slot> slots = new List<Slot>();

        foreach (KeyValuePair<int, Slot> item in map.DynamicSlots)
        {

            if (item.Value.Owner != null)
                continue;

            float distance = Vector2.Distance(new Vector2(item.Value.PosX, item.Value.PosY), targetVector2);
            if (distance < maxDistance && item.Value.Owner == null)
                slots.Add(item.Value);
        }

        return slots;

    }
    /// <summary>
    /// A missing slot reaches IsOwner as null and gives false.
    /// </summary>
    public static bool HasSlot (this IBindable bindable)
    {
        Slot slot = bindable.GetSlotBySlotId();
        return slot.IsOwner(bindable);
    }
    /// <summary>
    /// True exactly when the slot exists and has no owner.
    /// </summary>
    public static bool CanOwn(this Slot slot, IBindable bindable)
    {
        if (slot == null)
            return false;

        if (slot.Owner == null)
            return true;

        return false;
    }
    /// <summary>
    /// Reference comparison; a null bindable is never an owner.
    /// </summary>
    private static bool IsOwner(this Slot slot, IBindable bindable)
    {
        if (slot == null)
            return false;

        return bindable != null && slot.Owner == bindable;
    }
    /// <summary>
    /// Sets the link both ways so HasSlot and GetSlotBySlotId find the slot again; a null slot
    /// changes nothing.
    /// </summary>
    public static void SetOwner(this Slot slot, IBindable bindable)
    {
        if (slot == null)
            return;

        slot.Owner = bindable;
        bindable.SlotId = slot.SlotId;
    }
    /// <summary>
    /// Scans for a slot whose Id equals the bindable's Id, so the bindable must be a Base; only
    /// Camp and Explore are searched, others give null.
    /// </summary>
    public static DriftwoodIsland.Data.Slot GetSlotByOwnerId(this IBindable bindable)
    {
        SlotType type = bindable.GetSlotType();

        DriftwoodIsland.Data.Slot result = null;
        switch (type)
        {
            case SlotType.Camp:
                foreach (KeyValuePair<int, DriftwoodIsland.Data.Slot> item in DriftwoodIsland.Data.Collection.CookBook.Camp.Slots)
                {
                    if (item.Value.Id == (bindable as Base).Id)
                    {
                        result = item.Value;
                        break;
                    }
                }
                break;
            case SlotType.Explore:
                foreach (KeyValuePair<int, DriftwoodIsland.Data.Slot> item in DriftwoodIsland.Data.Collection.CookBook.Map.FixedSlots)
                {
                    if (item.Value.Id == (bindable as Base).Id)
                    {
                        result = item.Value;
                        break;
                    }
                }
                break;
            case SlotType.FriendExplore:
                break;
            case SlotType.HuntExplore:
                break;
            default:
                break;
        }

        return result;
    }
    /// <summary>
    /// Both explore variants share DynamicSlots; an unknown key or SlotType.None gives null.
    /// </summary>
    public static DriftwoodIsland.Data.Slot GetSlotBySlotId(this IBindable bindable)
    {
        SlotType type = bindable.GetSlotType();

        DriftwoodIsland.Data.Slot result = null;
        switch (type)
        {
            case SlotType.Camp:
                DriftwoodIsland.Data.Collection.CookBook.Camp.Slots.TryGetValue(bindable.SlotId, out result);
                break;
            case SlotType.Explore:
                DriftwoodIsland.Data.Collection.CookBook.Map.FixedSlots.TryGetValue(bindable.SlotId, out result);
                break;
            case SlotType.FriendExplore:
                DriftwoodIsland.Data.Collection.CookBook.Map.DynamicSlots.TryGetValue(bindable.SlotId, out result);
                break;
            case SlotType.HuntExplore:
                DriftwoodIsland.Data.Collection.CookBook.Map.DynamicSlots.TryGetValue(bindable.SlotId, out result);
                break;
            default:
                break;
        }

        return result;
    }
    /// <summary>
    /// The first matching test wins, so reordering these tests can change the type reported for an
    /// object matching several.
    /// </summary>
    public static SlotType GetSlotType(this IBindable bindable)
    {
        if (bindable is HuntExplore)
            return SlotType.HuntExplore;

        if (bindable is DriftwoodIsland.Data.FriendExplore)
            return SlotType.FriendExplore;

        if (bindable is DriftwoodIsland.Data.Explore)
            return SlotType.Explore;

        if (bindable is DriftwoodIsland.Data.Build)
            return SlotType.Camp;

        return SlotType.None;
    }
}


namespace DriftwoodIsland.Logic
{
    /// <summary>
    /// Logic for DriftwoodIsland.Data.Want
    /// </summary>
    public static class WantExtension
    {
        /// <summary>
        /// A limited, empty amount counts as removed; an unlimited amount never does.
        /// </summary>
        public static bool IsRemoved(this Want want)
        {
            if (want.Amount.Unlimited)
                return false;

            if (want.Amount.IsEmpty())
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns the same value as IsRemoved for every want.
        /// </summary>
        public static bool CanRemove(this Want want)
        {
            if (want.Amount.Unlimited)
                return false;

            if (!want.Amount.IsEmpty())
                return false;

            return true;
        }
    }
}
