/*
 * Tracks one labor period's start and end times and the resources it produces, then turns that
 * production into a list of gains. Setting Production drops entries whose amount is about zero and
 * caches how many remain for HasProduction. CalculateGains copies each entry, applies the boost
 * when IsBoosted is set, keeps amounts of at least one and sorts them into a fixed resource order.
 */
namespace DriftwoodIsland
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DriftwoodIsland.Data;
    using UnityEngine;

    public class LaborGain
    {
        // Boost Rate
        public const float BOOST = 0.5f;

        private bool isBoosted;
        private Dictionary<Resource, ItemModifier> production;
        /// <summary>
        /// Set only by the Production setter, so it matches the filtered dictionary.
        /// </summary>
        private int count;

        // Labor time tracking
        private DateTime start, end;

        public bool hasStart;
        public bool hasEnd;

        public LaborGain()
        {
        }

        /// <summary>
        /// Unset times stay at the default DateTime, so check HasDuration before relying on this.
        /// </summary>
        public TimeSpan Duration => this.end - this.start;

        public DateTime Start
        {
            get => this.start;
            set
            {
                this.start = value;
                this.hasStart = true;
            }
        }

        public DateTime End
        {
            get => this.end;
            set
            {
                this.end = value;
                this.hasEnd = true;
            }
        }

        public bool IsCollected
        {
            get;
            set;
        }

        public bool HasDuration => this.hasStart && this.hasEnd;

        // Labor production
        public Dictionary<Resource, ItemModifier> Production
        {
            set
            {
                this.production = value;
                if (this.production == null || this.production.Count == 0)
                {
                    // Null or empty input becomes an empty dictionary, so CalculateGains iterates
                    // nothing rather than failing.
                    this.production = new Dictionary<Resource, ItemModifier>();
                    this.count = 0;
                    return;
                }

                // Keys are copied first because removing from a dictionary while enumerating its
                // own key collection would throw.
                var keys = production.Keys.ToList();
                for (int i = keys.Count - 1; i >= 0; i--)
                {
                    var key = keys[i];
                    ItemModifier item = null;
                    if (this.production.TryGetValue(key, out item))
                    {
                        if (Mathf.Approximately(item.Current, 0.0f))
                        {
                            this.production.Remove(key);
                        }
                    }
                }

                this.count = this.production.Count;
            }
        }

        public bool HasProduction => this.count > 0;

        public bool IsBoosted
        {
            get => this.isBoosted;
            set { this.isBoosted = value; }
        }

        public List<ItemModifier> CalculateGains()
        {
            List<ItemModifier> gains = new List<ItemModifier>();

            if (this.production == null)
            {
                return gains;
            }

            // Any exception below is swallowed, and the gains gathered so far are returned,
            // unsorted if sorting was not reached.
            try
            {
                foreach (var pair in this.production)
                {
                    // A fresh modifier is built so boosting never alters the stored production
                    // amounts.
                    ItemModifier itemModifier = new ItemModifier();
                    itemModifier.Item = pair.Value.Item;
                    itemModifier.Current = pair.Value.Current;
                    if (isBoosted)
                    {
                        // For example, 0.8 becomes 0.8 × 1.5 = 1.2, which then passes the
                        // at-least-one check.
                        itemModifier.Current *= 1 + BOOST;
                    }

                    if (itemModifier.Current >= 1.0f)
                    {
                        gains.Add(itemModifier);
                    }
                }

                List<string> order = new List<string>
                {
                    "resource_food",
                    "resource_wood",
                    "resource_stone",
                    "resource_rope",
                    "resource_metal",
                    "resource_coal",
                    "resource_gem"
                };
                // An Id missing from the order list gets index -1 and sorts first; OrderBy is
                // stable, so ties keep dictionary order.
                gains = gains.OrderBy(x => order.IndexOf(x.Item.Id)).ToList();
            }
            catch { }

            return gains;
        }
    }
}
