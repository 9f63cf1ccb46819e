/*
 * Keeps the shared GameData.Assignments list and the links between assignments, locations and
 * people in step. Production assignments run a timed job at a location and are removed when done;
 * labour assignments complete and restart on every tick. Tick is the driver: it ticks the labor
 * manager, then walks the list backwards so entries removed mid-pass don't shift unvisited ones.
 * Add and Remove update both sides of each link (location.Assignment, person.Assignment,
 * assignment.People, TimeStamps) and raise the static events. The helpers derive each person's
 * work window from a recorded start plus a configured maximum duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    using static DriftwoodIsland.Data.Collection;
    public static class Work
    {
        //=========================================================================== EVENTS SETUP ===============================================================//
        public static WorkEvent<Assignment> OnAssignmentComplete = new WorkEvent<Assignment>();
        public static WorkEvent<Assignment> OnAssignmentAdd = new WorkEvent<Assignment>();
        public static WorkEvent<Assignment> OnAssignmentRemove = new WorkEvent<Assignment>();

        /// <summary>
        /// People events always carry a list: single additions or removals wrap the one person in a
        /// new list, while whole-assignment removals pass a copy of the former members.
        /// </summary>
        public static WorkEvent<List<Person>> OnPeopleRemove = new WorkEvent<List<Person>>();
        public static WorkEvent<List<Person>> OnPeopleAdd = new WorkEvent<List<Person>>();

        //=========================================================================== INITIALISATION SETUP ==============================================//
        public static void InitLabor()
        {
            // Collapses every labour assignment's window to a single instant, the current
            // projected time; production assignments keep their stored times.
            if (GameData.Assignments == null || GameData.Assignments.Count == 0) { return; }

            for (int i = GameData.Assignments.Count - 1; i >= 0; --i)
            {
                Assignment assignment = GameData.Assignments[i];
                if (assignment.Type == AssignmentType.LABOUR)
                {
                    assignment.Start = Hourglass.ProjectedNow;
                    assignment.End = Hourglass.ProjectedNow;
                }
            }
        }

        //=========================================================================== TICK SETUP ==========================================================//
        public static void Tick()
        {
            // The labor manager is ticked before the guard, so it runs even when there are no
            // assignments.
            LaborManager.Instance.Tick();

            if (GameData.Assignments == null || GameData.Assignments.Count == 0) { return; }

            // Backwards because ticking can remove the current entry (End or Cancel on a
            // production assignment calls Remove); with three entries, removing index 2 while at i
            // = 2 leaves indices 0 and 1 where the loop expects them.
            for (int i = GameData.Assignments.Count - 1; i >= 0; --i)
            {
                Assignment assignment = GameData.Assignments[i];
                TickAssignment(assignment);
            }
        }

        private static void TickAssignment(Assignment assignment)
        {
            // An assignment whose location is locked is cancelled: production assignments are
            // removed, labour ones restart through Begin.
            if (assignment != null && assignment.Location != null && assignment.Location.IsLocked())
            {
                if (assignment.Location.IsLocked() || assignment.Location.IsBlacklisted())
                {
                    Cancel(assignment);
                    return;
                }
            }

            switch (assignment.Type)
            {
                case AssignmentType.PRODUCTION:
                    switch (assignment.State)
                    {
                        case AssignmentState.NEUTRAL:
                            break;
                        case AssignmentState.READY:
                            break;
                        case AssignmentState.WORK:

                            // Progress is read and written back onto the assignment; once it
                            // reaches 1 the job ends, which raises OnAssignmentComplete and
                            // removes the assignment, so the return skips any further work on it.
                            double progress = BaseExtension.Progress(assignment);
                            BaseExtension.Progress(assignment, progress);
                            if (progress >= 1d)
                            {
                                End(assignment);
                                return;
                            }
                            break;
                    }
                    break;
                case AssignmentType.LABOUR:

                    // A labour assignment's End is pinned to now on every tick, and the assignment
                    // completes and restarts each tick via End and Begin.
                    assignment.End = Hourglass.ProjectedNow;

                    if (assignment.Location is Labor labor &&
                        labor.Type == LaborType.LABOR && assignment.People?.Count > 0)
                    {
                        // People whose work window has lapsed are removed and re-added, which
                        // records a fresh TimeStamps entry at now. Re-adding appends them at the
                        // end of People, a slot the backward loop has already passed, so each
                        // person is visited once. Add also sets the assignment's State to READY.
                        for (int i = assignment.People.Count - 1; i >= 0; --i)
                        {
                            Person person = assignment.People[i];
                            if (!IsProducing(person, Hourglass.ProjectedNow))
                            {
                                Remove(assignment.Location, person);
                                Add(assignment.Location, person);
                            }
                        }
                    }

                    End(assignment);
                    break;
            }
        }

        //=========================================================================== GLOBAL HANDLING SETUP ================================================//

        public static Assignment Find(Assignment assignment)
        {
            // Compares by reference, so the result is either the same instance, proving it is in
            // the global list, or null; Verify relies on this membership test.
            for (int i = 0; i < GameData.Assignments.Count; ++i)
            {
                if (GameData.Assignments[i] == assignment)
                {
                    return GameData.Assignments[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first assignment of any type whose Location is this location, or null.
        /// </summary>
        public static Assignment Find(Location location)
        {
            for (int i = 0; i < GameData.Assignments.Count; ++i)
            {
                if (GameData.Assignments[i].Location == location)
                {
                    return GameData.Assignments[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first assignment whose People list contains the person, scanning assignments
        /// in list order.
        /// </summary>
        public static Assignment Find(Person person)
        {
            for (int i = 0; i < GameData.Assignments.Count; ++i)
            {
                for (int j = 0; j < GameData.Assignments[i].People.Count; ++j)
                {
                    if (GameData.Assignments[i].People[j] == person)
                    {
                        return GameData.Assignments[i];
                    }
                }
            }
            return null;
        }

        private static void Begin(Assignment assignment)
        {
            switch (assignment.Type)
            {
                case AssignmentType.PRODUCTION:

                    // A production job starts only from READY, so Send on a NEUTRAL or already
                    // WORK assignment changes nothing.
                    if (assignment.State != AssignmentState.READY)
                    {
                        return;
                    }
                    assignment.Start = Hourglass.ProjectedNow;

                    TimeSpan duration;

                    // A forage location that has consumables gets a zero duration, so End equals
                    // Start; otherwise the location supplies the duration.
                    if (assignment.Location is Forage forage && forage.HasConsumables())
                    {
                        duration = TimeSpan.Zero;
                    }
                    else
                    {
                        duration = assignment.Location.Duration();
                    }

                    assignment.End = assignment.Start.Add(duration);
                    // Progress restarts at 0 and State moves to WORK, which is the only state in
                    // which TickAssignment advances and ends a production job.
                    assignment.Progress = 0;
                    assignment.State = AssignmentState.WORK;
                    break;
                // For labour, beginning only moves Start to now; State and People are untouched.
                case AssignmentType.LABOUR:
                    assignment.Start = Hourglass.ProjectedNow;
                    break;
            }
        }

        private static void End(Assignment assignment)
        {
            if (assignment == null)
            {
                return;
            }

            switch (assignment.Type)
            {
                // Completion is announced before removal, so handlers still see the assignment
                // linked to its location and people.
                case AssignmentType.PRODUCTION:
                    OnAssignmentComplete.Invoke(assignment);
                    Remove(assignment);
                    break;
                case AssignmentType.LABOUR:
                    OnAssignmentComplete.Invoke(assignment);
                    Begin(assignment);
                    break;
            }
        }

        public static void AddPermanent(Location location)
        {
            // Creates a labour assignment only when the location has no assignment of any type;
            // otherwise nothing changes and no event fires.
            Assignment existing = Find(location);

            if (existing == null)
            {
                existing = new Assignment();
                existing.Type = AssignmentType.LABOUR;
                GameData.Assignments.Add(existing);
                // A new permanent assignment starts NEUTRAL with an empty People list and is
                // already in the global list when OnAssignmentAdd fires.
                existing.State = AssignmentState.NEUTRAL;

                location.Assignment = existing;
                existing.Location = location;
                existing.Start = Hourglass.ProjectedNow;
                existing.People = new List<Person>();

                OnAssignmentAdd.Invoke(existing);
            }
        }

        public static void RemovePermanent(Location location)
        {
            Assignment existing = Find(location);

            if (existing != null)
            {
                if (existing.People != null && existing.People.Count > 0)
                {
                    // The members are copied before People is cleared, so OnPeopleRemove receives
                    // the former members rather than an empty list.
                    List<Person> oldPeople = existing.People.ToList();
                    foreach (Person person in oldPeople)
                    {
                        person.FromLocation = location;
                        person.Assignment = null;
                    }
                    existing.People.Clear();
                    existing.TimeStamps?.Clear();
                    OnPeopleRemove.Invoke(oldPeople);
                }
                // Both sides of the location link are cleared before the assignment leaves the
                // global list.
                existing.Location = null;
                location.Assignment = null;
                GameData.Assignments.Remove(existing);
                OnAssignmentRemove.Invoke(existing);
            }
        }

        public static void ResetAllTimers(bool force = true)
        {
            // With force true (the default here) every person on a labour assignment is restarted;
            // iterating backwards keeps indices valid for the same reason as in Tick.
            for (int i = GameData.Assignments.Count - 1; i >= 0; --i)
            {
                Assignment assignment = GameData.Assignments[i];
                ResetTimer(assignment, force);
            }
        }
        private static void ResetTimer(Assignment assignment, bool force = false)
        {
            // Only Labor locations of type LABOR with at least one person are reset; with force
            // false, only people outside their work window get a fresh start time.
            if (assignment.Location is Labor labor &&
                        labor.Type == LaborType.LABOR && assignment.People?.Count > 0)
            {
                for (int i = assignment.People.Count - 1; i >= 0; --i)
                {
                    Person person = assignment.People[i];
                    if (!IsProducing(person, Hourglass.ProjectedNow) || force)
                    {
                        Remove(assignment.Location, person);
                        Add(assignment.Location, person);
                    }
                }
            }
        }

        public static void Add(Assignment assignment, bool forceWorking = false)
        {
            // The Contains check keeps the list free of duplicates; forceWorking and
            // OnAssignmentAdd apply only on first insertion.
            if (!GameData.Assignments.Contains(assignment))
            {
                GameData.Assignments.Add(assignment);

                if (forceWorking)
                {
                    assignment.State = AssignmentState.WORK;
                }
                OnAssignmentAdd.Invoke(assignment);
            }
        }

        public static void Add(Location location, Person person)
        {
            Assignment assignment = Find(location);
            // With no assignment at the location a production assignment is created in READY; it
            // joins the global list only at the Add(assignment) call below.
            if (assignment == null)
            {
                assignment = new Assignment();
                assignment.Type = AssignmentType.PRODUCTION;
                assignment.State = AssignmentState.READY;

                location.Assignment = assignment;

                assignment.Location = location;
                assignment.People = null;
            }

            // State becomes READY even for an existing assignment, so a production job already in
            // WORK drops back to READY until it is sent again.
            assignment.State = AssignmentState.READY;

            person.Assignment = assignment;
            person.ToLocation = assignment.Location;

            if (assignment.People == null)
            {
                assignment.People = new List<Person>();
            }
            // A timestamp is recorded only when the person first joins, so adding an existing
            // member again keeps the original work start.
            if (!assignment.People.Contains(person))
            {
                assignment.People.Add(person);

                if (assignment.TimeStamps == null)
                {
                    assignment.TimeStamps = new Dictionary<Person, DateTime>();
                }
                if (!assignment.TimeStamps.ContainsKey(person))
                {
                    assignment.TimeStamps.Add(person, Hourglass.ProjectedNow);
                }
            }

            // The location is paid at most while IsPayed reports false, so repeated additions
            // don't pay again.
            if (!location.IsPayed())
            {
                location.Pay();
            }

            Add(assignment);
            // OnPeopleAdd fires even when the person was already a member.
            OnPeopleAdd.Invoke(new List<Person>() { person });
        }

        public static void Remove(Location location, Person person)
        {
            // A null location means dropping the person's whole assignment, which unlinks every
            // member, not just this person.
            if (location == null)
            {
                Remove(person.Assignment);
                return;
            }

            Assignment assignment = Find(location);
            if (assignment == null) { return; }

            if (assignment != null && assignment.People != null)
            {
                if (assignment.People.Contains(person))
                {
                    if (assignment.TimeStamps != null)
                    {
                        assignment.TimeStamps.Remove(person);
                    }
                    assignment.People.Remove(person);
                }
            }

            if (person != null)
            {
                // FromLocation records where the person left from before the assignment link is
                // cleared.
                person.FromLocation = assignment.Location;
                person.Assignment = null;
            }

            if (assignment.People != null)
            {
                // An emptied assignment falls to NEUTRAL but stays in the global list; only
                // Remove(assignment) takes it out.
                if (assignment.People.Count == 0)
                {
                    assignment.State = AssignmentState.NEUTRAL;
                }
            }

            OnPeopleRemove.Invoke(new List<Person>() { person });
        }

        public static void Remove(Assignment assignment)
        {
            if (assignment == null) { return; }

            // The location link is cleared first; the loop below still reads assignment.Location
            // to set each person's FromLocation.
            if (assignment.Location != null)
            {
                assignment.Location.Assignment = null;
            }


            if (assignment.People != null)
            {
                for (int i = 0; i < assignment.People.Count; ++i)
                {
                    assignment.People[i].FromLocation = assignment.Location;
                    assignment.People[i].Assignment = null;
                    if (assignment.TimeStamps != null) { assignment.TimeStamps.Remove(assignment.People[i]); }
                }
                // Copied before clearing so OnPeopleRemove receives the people who were removed.
                List<Person> oldPeople = assignment.People.ToList();
                assignment.People.Clear();
                OnPeopleRemove.Invoke(oldPeople);
            }

            assignment.State = AssignmentState.NEUTRAL;
            // The list removal and OnAssignmentRemove happen only if the assignment is present, so
            // a second call raises no further removal event.
            if (GameData.Assignments.Contains(assignment))
            {
                GameData.Assignments.Remove(assignment);
                OnAssignmentRemove.Invoke(assignment);
            }
        }

        public static void SendAll()
        {
            // Send only begins production assignments and never removes entries, so a forward loop
            // is enough here.
            for (int i = 0; i < GameData.Assignments.Count; ++i)
            {
                Send(GameData.Assignments[i]);
            }
        }

        public static void Send(Assignment assignment)
        {
            if (assignment.Type == AssignmentType.PRODUCTION)
            {
                Begin(assignment);
            }
        }

        public static void Send(Location location)
        {
            Assignment assignment = Find(location);

            if (assignment != null)
            {
                Send(assignment);
            }
        }

        public static void Rush(Location location)
        {
            Assignment assignment = Find(location);
            if (assignment != null)
            {
                // The rush rule depends on the cookbook override only when the cookbook version
                // has a non-empty tag and an override exists; otherwise the job is rushed fully.
                if (!string.IsNullOrEmpty(GameData.CookBookVersion.Tag) && CookBook.VersionOverride != null)
                {
                    switch (CookBook.VersionOverride.RushType)
                    {
                        case RushType.VANILA:
                            Rush(assignment);
                            break;
                        case RushType.ORIGINAL:
                            Rush(assignment);
                            break;
                        case RushType.RELOADED:
                            // Under RELOADED a job whose remaining countdown fits within
                            // RUSH_RANGE_1 seconds finishes outright; a longer one has half its
                            // remaining progress filled instead.
                            if (assignment.Countdown().TotalSeconds <= GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_1))
                            {
                                Rush(assignment);
                            }
                            else
                            {
                                HalfMissing(assignment);
                            }
                            break;
                    }
                }
                else
                {
                    Rush(assignment);
                }
            }
        }

        public static void HalfMissing(Assignment assignment)
        {
            // Fills half the remaining progress: 0.4 becomes 0.5 + 0.2 = 0.7, cutting the
            // remainder from 0.6 to 0.3, and 0 becomes 0.5.
            double halfMissing = 0.5 + 0.5 * BaseExtension.Progress(assignment);
            BaseExtension.Progress(assignment, halfMissing);
        }

        public static void Rush(Assignment assignment)
        {
            // Setting progress to 1 lets the next tick end a production job that is in WORK.
            BaseExtension.Progress(assignment, 1d);
        }


        public static void Cancel(Location location)
        {
            Assignment assignment = Find(location);

            if (assignment != null)
            {
                Cancel(assignment);
            }
        }

        public static void Cancel(Assignment assignment)
        {
            if (assignment == null) { return; }

            switch (assignment.Type)
            {
                // Cancelling removes a production job with all its people, but only restarts a
                // labour job by resetting its Start.
                case AssignmentType.PRODUCTION:
                    Remove(assignment);
                    break;
                case AssignmentType.LABOUR:
                    Begin(assignment);
                    break;
            }
        }

        //========================================================================================= INSPECTION =============================================//

        public static bool Verify(Person person)
        {
            // A person is valid only when not locked, busy, on an assignment that itself verifies,
            // and listed in that assignment's People.
            return !person.IsLocked() && person.IsBusy() && Verify(person.Assignment) && person.Assignment.People != null && person.Assignment.People.Contains(person);
        }

        public static bool Verify(Location location)
        {
            return location.Assignment != null && Verify(location.Assignment);
        }

        public static bool Verify(Assignment assignment)
        {
            // Find turns the argument into null when it isn't in the global list, so stray
            // assignments fail.
            assignment = Find(assignment);
            if (assignment == null) { return false; }

            if (assignment.Location == null) { return false; }
            if (assignment.Location.Assignment == null) { return false; }
            // The location must point back at this exact assignment instance.
            if (assignment.Location.Assignment != assignment) { return false; }

            // A production assignment needs at least one person, each pointing back to it; a
            // labour assignment with no people still passes.
            if (assignment.Type == AssignmentType.PRODUCTION && (assignment.People == null || assignment.People.Count == 0))
            {
                return false;
            }

            if (assignment.Type == AssignmentType.PRODUCTION && assignment.People.Count > 0)
            {
                foreach (Person person in assignment.People)
                {
                    if (person.Assignment == null) { return false; }
                    if (person.Assignment != assignment) { return false; }
                }
            }

            return true;
        }

        public static void Inspect(Person person, Assignment assignment)
        {
        }

        public static void Inspect(Location location, Assignment assignment)
        {
        }

        public static void Inspect(Assignment assignment)
        {
            Inspect(assignment.Location, assignment);

            if (assignment.People != null)
            {
                foreach (Person person in assignment.People)
                {
                    Inspect(person, assignment);
                }
            }
        }

        //========================================================================================= HELPERS ======================================================//
        public static DateTime WorkStart(this Person person)
        {
            // Takes the person as an extension receiver; anyone not busy gets the current
            // projected time as their start.
            DateTime workStart = Hourglass.ProjectedNow;

            if (!person.IsBusy())
            {
                return Hourglass.ProjectedNow;
            }

            // Reading the start also writes: a missing dictionary is created and a missing entry
            // is recorded as now, so the first query fixes the start time.
            if (person.Assignment.TimeStamps == null)
            {
                person.Assignment.TimeStamps = new Dictionary<Person, DateTime>();
            }

            if (!person.Assignment.TimeStamps.TryGetValue(person, out workStart))
            {
                workStart = Hourglass.ProjectedNow;
                person.Assignment.TimeStamps.Add(person, workStart);
            }

            return workStart;
        }

        public static DateTime WorkEnd(this Person person)
        {
            DateTime workStart = WorkStart(person);
            // The end is the start plus LABOR_MAX_DURATION seconds; a start of 10:00 with a
            // setting of 3600 gives 11:00.
            TimeSpan workMaxTime = TimeSpan.FromSeconds(GlobalSettings.GetValue(GlobalSettings.Category.LABOR_MAX_DURATION));

            DateTime workEnd = workStart + workMaxTime;

            return workEnd;
        }

        public static bool IsProducing(Person person, DateTime time)
        {
            if (!person.IsBusy())
            {
                return false;
            }

            DateTime workStart = WorkStart(person);
            DateTime workEnd = WorkEnd(person);

            // The window is half-open, so at exactly workEnd the person is no longer producing and
            // the tick restarts them.
            return workStart <= time && time < workEnd;
        }

        public static TimeSpan TimeLeft(Person person)
        {
            if (!person.IsBusy()) { return TimeSpan.Zero; }

            DateTime workStart = WorkStart(person);
            TimeSpan worked = Hourglass.ProjectedNow - workStart;
            TimeSpan workMaxTime = TimeSpan.FromSeconds(GlobalSettings.GetValue(GlobalSettings.Category.LABOR_MAX_DURATION));

            // Remaining time is clamped at zero: with a 3600-second maximum and 4000 seconds
            // worked, the result is zero rather than negative.
            TimeSpan remaining = workMaxTime - worked;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }

        public static TimeSpan TimeWorked(Person person, DateTime start, DateTime end)
        {
            // The busy check is skipped here; for a person who isn't busy the window becomes now
            // through now plus the maximum.
            DateTime workStart = WorkStart(person);
            DateTime workEnd = WorkEnd(person);

            // Returns the overlap of the query range with the work window: a window of 10:00 to
            // 11:00 queried for 10:30 to 12:00 yields 30 minutes, and ranges that don't overlap
            // yield zero.
            if (start < workEnd && end > workStart)
            {
                DateTime actualStart = workStart < start ? start : workStart;
                DateTime actualEnd = workEnd > end ? end : workEnd;
                return actualEnd - actualStart;
            }
            return TimeSpan.Zero;
        }
    }
}
