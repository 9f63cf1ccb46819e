/*
 * Records change transitions per Person for later display, and swaps one Person for another in
 * place. Transitions pile up in a dictionary keyed by Person until GetChangeTransitions reads
 * them, and can remove them. Upgrade unlocks the new person and hands over its assignment, mech
 * crew slots and equipment. It then locks the old person.
 */
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A Singleton manager that keeps track of person change for each mission, for visuals. Add changes for char type after they're shown, to be used next mission.
/// </summary>
public class PersonManager : MonoBehaviour
{
    public const string ADAM = "person_adam";
    public const string WEAK_ADAM = "person_weak_adam";
    public static PersonManager Instance;
    /// <summary>
    /// A person's list is created on its first add; the capacity of 5 is only a starting size, not
    /// a limit.
    /// </summary>
    Dictionary<Person, List<ChangeTransition>> personChangeTransitions = new Dictionary<Person, List<ChangeTransition>>();

    public void AddPersonChangeTransition(Person p,Change before, Change after, ChangeTransitionType changeTransitionType)
    {
        if (!personChangeTransitions.ContainsKey(p))         {
            personChangeTransitions.Add(p,new List<ChangeTransition>(5));
        }

        personChangeTransitions[p].Add(new ChangeTransition() { from = before, to = after, type = changeTransitionType });
    }

    /// <summary>
    /// remove changeTransitions of that type for the contained person after using it once. 
    /// </summary>
    public List<ChangeTransition> GetChangeTransitions(Person p,bool remove)
    {
        if (personChangeTransitions.ContainsKey(p))
        {
            // The stored list itself is returned, so later adds still show in it when remove is
            // false; remove drops the person's whole list, whatever the types.
            var res = personChangeTransitions[p];
            if (remove)
            {
                personChangeTransitions.Remove(p);

            }

            return res; }

        // An unknown person gets a fresh empty list that is never stored, so adding to it records
        // nothing.
        return new List<ChangeTransition>();
    }



    private void Awake()    
    {
        // Each Awake overwrites Instance, so the last instance to wake is the one used.
        Instance = this;
    }

    /// <summary>
    /// upgrade serializeable people data structure.
    /// </summary>
    public void Upgrade(Person fromPerson, Person toPerson)
    {
        toPerson.Unlock();

        // Only a busy person has an assignment to hand over; the people list and both
        // back-references change together before the labor view redraws.
        if (fromPerson.IsBusy())
        {
            var assignment = fromPerson.Assignment;
            assignment.People.Remove(fromPerson);
            assignment.People.Add(toPerson);

            fromPerson.Assignment = null;
            toPerson.Assignment = assignment;

            LaborView.Refresh();
        }

        //look through the mechs for anyone who has a reference to this fromPerson. 
        var mechs = Collection.GetGroup<Mech>("person", true).ToList();

        foreach (var mech in mechs)        {
            if (mech.Crew == null)            {
                continue;
            }
            
            // Crew is copied because it changes inside the loop; the break stops at the first
            // match, so each mech swaps one entry and recalculates once.
            var crew = mech.Crew.ToList();

            foreach (var m in crew)
            {
                if (m == fromPerson)
                {
                    
                    mech.Crew.Remove(fromPerson);
                    mech.Crew.Add(toPerson);
                    mech.Calculate();

                    break;  
                }
            }

        }
        

        var hat = fromPerson.Equipment.Hat;
        var tool = fromPerson.Equipment.Tool;

        if (hat != null)
        {
            // A typed null local picks the Hat overload of Equip; the removed hat moves on only if
            // the new person can take a hat, and hat equipping then closes.
            Hat none = null;
            var unequipped = fromPerson.Equip(none);

            if (unequipped != null && toPerson.Equipment.CanEquipHat)
            {
                toPerson.Equip(unequipped);
                toPerson.Equipment.CanEquipHat = false;
            }
        }

        if (tool != null)
        {
            // The tool follows the same pattern, but CanEquipTool is left unchanged afterwards.
            Tool none = null;
            var unequipped = fromPerson.Equip(none);

            if (unequipped != null && toPerson.Equipment.CanEquipTool)
            {
                toPerson.Equip(unequipped);
            }
        }

        // The old person is locked only after all its references have moved to the new one.
        fromPerson.Lock();
    }
}
