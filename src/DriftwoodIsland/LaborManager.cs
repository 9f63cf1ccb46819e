/*
 * Keeps track of labor locations: it checks whether a person may be assigned, pays out production
 * while work runs, carries assignments over on upgrades, and settles offline production.
 * TriggerOfflineProduction is a coroutine that waits for game data and calls Load to restore the
 * tracked start time into a LaborGain. It then waits for the game to be loaded and idle, and sums
 * the resource output of occupied labors over the gain window into one balance per resource. The
 * result is stored in tracking.Production. If the window is long it is shown in a dialog;
 * otherwise OnComplete collects it through GainOfflineProduction and then calls Save. Save and
 * Load share the tracking record and the gain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data = DriftwoodIsland.Data;
using Logic = DriftwoodIsland.Logic;
using DriftwoodIsland.Logic;
using UnityEngine;
using System.Collections;

namespace DriftwoodIsland
{
    public class LaborManager : LocationManager<Data.Labor>
    {
        /// <summary>
        /// Assigned in Awake, so the most recently awakened manager is the one reached through it.
        /// </summary>
        public static LaborManager Instance;
        /// <summary>
        /// The current offline gain window; it stays null until Load runs, and Load replaces it
        /// only once it is collected.
        /// </summary>
        private LaborGain gain;
        /// <summary>
        /// Persisted tracking record; Load reads it from world data only when nothing is held in
        /// memory yet.
        /// </summary>
        private Data.LaborTracking tracking;
        /// <summary>
        /// Time of the latest Tick; Save uses it as the next start once the gain has been
        /// collected.
        /// </summary>
        private DateTime lastLaborTick;
        /// <summary>
        /// 600 seconds, so offline windows longer than ten minutes get the dialog.
        /// </summary>
        public const double SHOW_DIALOG_SECONDS_LIMIT = 600d;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        /// <summary>
        /// Does nothing until Load has created a gain.
        /// </summary>
        public void Tick()
        {
            if (gain == null)
                return;

            lastLaborTick = Data.Hourglass.ProjectedNow;
        }

        /// <summary>
        /// While a gain is still uncollected, its start is kept so that window survives a save;
        /// otherwise saving starts from the last tick. The same tracking instance is returned each
        /// time.
        /// </summary>
        public Data.LaborTracking Save()
        {
            if (tracking == null)
                tracking = new Data.LaborTracking();

            if (gain != null && !gain.IsCollected)
                tracking.Start = gain.Start;
            else
                tracking.Start = lastLaborTick;

            return tracking;
        }

        /// <summary>
        /// Calling Load again while a gain is still uncollected keeps that gain. A tracking record
        /// created fresh here starts now, which gives an empty window.
        /// </summary>
        public void Load()
        {
            if (tracking == null && Data.Collection.World != null)
                tracking = Data.Collection.World.LaborTracking;

            if (tracking == null)
            {
                tracking = new Data.LaborTracking();
                tracking.Start = Data.Hourglass.ProjectedNow;
            }

            lastLaborTick = tracking.Start;

            if (gain == null || gain.IsCollected)
            {
                gain = new LaborGain();
                gain.Start = tracking.Start;
            }
        }

        private bool WaitForGameAvailable()
        {
            return Game.IsReady && Data.Collection.IsGameDataLoaded;
        }

        private bool WaitForServerTime()
        {
            return Game.IsReady && !Game.IsSaving && Game.IsLoaded && Data.Hourglass.IsChecked;
        }

        public IEnumerator TriggerOfflineProduction()
        {
            // Load reads Data.Collection.World, so the game data must be loaded first.
            yield return new WaitUntil(WaitForGameAvailable);

            Load();

            yield return new WaitUntil(WaitForServerTime);

            // On the first pass the window ends now, and any production still stored in tracking
            // is paid out before the new balances are computed.
            if (!gain.HasDuration)
            {
                // calculate first time gain
                gain.End = Data.Hourglass.ProjectedNow;
                GainOfflineProduction();
            }
            
            // reset start to fix production for 2+ cycle
            tracking.Start = Data.Hourglass.ProjectedNow;

            // A window of zero or less has nothing to pay, so it is marked collected and both the
            // dialog and OnComplete are skipped.
            if (gain.Duration <= TimeSpan.Zero)
            {
                tracking.Production = null;
                gain.IsCollected = true;

                yield break;
            }

            // check if production is not already prepared
            if (!gain.HasProduction)
            {
                // only collect active locations in labor
                var buildings = Data.Collection.GetGroup<Data.Labor>("labor", true).FindAll(x => x != null && x.HasProduction() && x.IsOccupied());

                // aggregate production balance by resource
                var balances = new Dictionary<Data.Resource, Data.ItemModifier>();
                foreach (Data.Labor building in buildings)
                {
                    // skip buildings without a produced item
                    if (building.ItemModifier == null || building.ItemModifier.Item == null)
                        continue;

                    // check only resources
                    var resource = building.ItemModifier.Item as Data.Resource;
                    if (resource == null)
                        continue;

                    // Balances merge by resource. For example, two occupied buildings producing 3
                    // and 5 of one resource give a single modifier with Current 8.
                    if (!balances.TryGetValue(resource, out Data.ItemModifier itemModifier))
                    {
                        itemModifier = new Data.ItemModifier
                        {
                            Item = resource
                        };

                        balances.Add(resource, itemModifier);
                    }

                    // Each building's output is measured over the same gain.Start to gain.End
                    // window.
                    itemModifier.Current += building.Production(gain.Start, gain.End).Current;
                }

                gain.Production = balances;
                // Clears any stale stored production so that only the freshly computed balances
                // are paid out.
                tracking.Production = null;
            }

            // check again if production exists and remained same
            if (gain.HasProduction)
            {
                // Converts the per-resource balances into the list that GainOfflineProduction
                // later pays out.
                tracking.Production = gain.CalculateGains();
            }
            else
            {
                tracking.Production = null;
            }

            // show popup only if total gain exceeds ten minutes
            // show popup only if exists any production
            if (gain.Duration > TimeSpan.FromSeconds(SHOW_DIALOG_SECONDS_LIMIT) && gain.HasProduction && !gain.IsCollected)
            {
                Logic.Work.InitLabor();

                // The view calls OnAd with the ad result and OnComplete when it closes.
                LaborTrackerView.instance.Show(gain, OnAd, OnComplete);
            }
            // collect automatically in all other cases
            else if (!gain.IsCollected)
            {
                OnComplete();
            }


            yield return null;
        }

        /// <summary>
        /// Records whether the ad succeeded and recomputes the stored gains with that boost flag
        /// before they are paid out.
        /// </summary>
        private void OnAd(bool success)
        {
            if (gain == null)
                return;

            if (gain != null)
                gain.IsBoosted = success;

            if (tracking != null && gain != null)
                tracking.Production = gain.CalculateGains();
        }

        /// <summary>
        /// Pays out, marks the gain collected and clears its balances. Save runs after that, so
        /// tracking.Start becomes the last tick instead of the old gain start.
        /// </summary>
        private void OnComplete()
        {
            // already collected
            if (gain == null || gain.IsCollected)
            {
                if (tracking != null)
                    tracking.Production = null;

                return;
            }

            GainOfflineProduction();

            // collect and prepare another

            if (gain != null)
            {
                // reset after close to enable another gain in current session
                gain.IsCollected = true;
                gain.Production = null;
            }

            // save collection
            Save();
            Logic.Work.ResetAllTimers(true);
        }

        /// <summary>
        /// Each balance is added through Change as a Gain. The list is then cleared so the same
        /// production cannot be paid twice.
        /// </summary>
        public void GainOfflineProduction()
        {
            if (tracking == null)
                return;

            if (tracking.Production == null)
                return;

            foreach (Data.ItemModifier balance in tracking.Production)
                balance.Item.Change(balance.Add(), Logic.ResourceChangeType.Gain, "offline labor production", "offline production");

            // mark as collected
            tracking.Production = null;
        }

        /// <summary>
        /// Registers the person on the location and then redraws the labor view.
        /// </summary>
        public override void Assign(Data.Labor location, Data.Person person)
        {
            Logic.Work.Add(location, person);
            Game.LaborView.Refresh();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure; each failure bounces the dragged
        /// handle back, and most also show a message bubble.
        /// </summary>
        public override bool CanAssign(Data.Labor location, Data.Person person)
        {
            if (!base.CanAssign(location, person))
                return false;

            if (!Game.Instance.TutorialCanDeploy(location, person))
            {
                Game.LaborView.HandleView.BounceBack();
                return false;
            }

            // This person may only go to that one location; the rejection bounces the forage
            // view's handle.
            if (location.Id != "forage_adams_medicine" && person.Id == "person_weak_adam")
            {
                Game.ForageView.HandleView.BounceBack();
                Game.BubbleView.AddBubble(Localization.Get(722), Game.PeopleView.CurrentView.transform);
                return false;
            }

            // The checks below read the view's selected model, not the location parameter.
            Data.Labor model = Game.LaborView.CurrentModel;

            // only the person with proper robot kind is available
            // check that the person can be deployed to the labor
            if (!person.CanLabor(location))
            {
                // Bird can tend only Pond
                if (person is Data.Bird && model.Type != Data.LaborType.Pond)
                {
                    Game.BubbleView.AddBubble(Localization.Get(575), Game.PeopleView.CurrentView.transform);
                }
                // Bird cannot tend Pond
                else if (!(person is Data.Bird) && model.Type == Data.LaborType.Pond)
                {
                    Game.BubbleView.AddBubble(Localization.Get(576), Game.PeopleView.CurrentView.transform);
                }

                // Other CanLabor failures bounce back without a bubble.
                Game.LaborView.HandleView.BounceBack();
                return false;
            }

            // all building cost is permanent
            if (!model.IsPayed() && !model.CanPay())
            {
                Game.LaborView.HandleView.BounceBack();
                Game.BubbleView.AddBubble(Localization.Get(323), Game.PeopleView.CurrentView.transform);
                return false;
            }

            // only limited labors have limit that if exceeded, rejects adding of person
            if (model.Assignment != null && model.Assignment.People != null && model.Limit <= model.Assignment.People.Count && !model.Unlimited)
            {
                Game.LaborView.HandleView.BounceBack();
                Game.BubbleView.AddBubble(Localization.Get(327), Game.PeopleView.CurrentView.transform);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Adds the output for the assignment's start-to-end span to the produced item. It unlocks
        /// the item once it holds an amount and refreshes its resource display before the base work
        /// runs.
        /// </summary>
        protected override void DuringWork(Data.Labor location, List<Data.Person> people)
        {
            if (!location.HasProduction())
                return;

            var assignment = location.Assignment;

            if (assignment == null)
                return;

            // Production is computed only for this assignment's own span.
            Data.ItemModifier itemModifier = location.Production(assignment.Start, assignment.End);
            location.ItemModifier.Item.Change(itemModifier.Add(), Logic.ResourceChangeType.Gain, null, null);

            // unlock the production and get ItemModifier
            if (location.ItemModifier.Item.IsLocked() && !location.ItemModifier.Item.Amount.IsEmpty())
                location.ItemModifier.Item.Unlock();

            Game.ResourcesView.Refresh(location.ItemModifier.Item as Data.Resource);

            base.DuringWork(location, people);
        }

        /// <summary>
        /// The people are copied to a list before removal because removing them changes the
        /// assignment they came from. They are then re-added in the same order to the unlocked
        /// target, which inherits the creation time.
        /// </summary>
        public void Upgrade(Data.Labor fromLabor, Data.Labor toLabor, bool showAnimations = true)
        {
            List<Data.Person> people = null;

            // preserve assignment
            if (fromLabor.Assignment != null && fromLabor.Assignment.People != null)
                people = fromLabor.Assignment.People.ToList();

            // remove assignment from prev labor
            if (people != null)
                for (int i = 0; i < people.Count; i++)
                    Logic.Work.Remove(fromLabor, people[i]);

            // remove labor
            Logic.Work.RemovePermanent(fromLabor);

            // lock prev upgrade succeeded
            fromLabor.Lock();

            // unlock new labor
            toLabor.Unlock();

            // copy previous start datetime
            toLabor.CreationTime = fromLabor.CreationTime;

            // activate new upgrade
            Logic.Work.AddPermanent(toLabor);

            // reassign as from labor
            if (people != null)
                for (int i = 0; i < people.Count; i++)
                    Logic.Work.Add(toLabor, people[i]);

            // reload
            Game.LaborView.Refresh();

            // if compared with currently selected
            if (Game.LaborView.CurrentModel == fromLabor)
            {
                // Moves the selection to the new labor so the view does not stay on the locked old
                // one.
                Game.LaborView.Select(toLabor);
                Game.LaborView.Focus(Game.LaborView.CurrentView);
            }
        }
    }
}
