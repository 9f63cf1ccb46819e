/*
 * Builds resources, people and a build site by hand and checks the game's rules on them directly:
 * paying through ShopManager.instance, the static Hourglass clock, and whether a location manager
 * accepts a person. Hourglass keeps its offset and server-time state between calls, so the clock
 * test saves that state and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The rules the jobs rest on: paying, the clock and its time skip, and who may be sent to work.
    /// </summary>
    public class LogicRulesTests
    {
        /// <summary>
        /// Builds a resource holding current units out of a max of 1000, set through RawCurrent,
        /// and unlocks it before returning it.
        /// </summary>
        private static Resource NewResource(string id, float current)
        {
            var resource = new Resource
            {
                Id = id,
                Group = "resource",
                Lock = new Lock(),
                Amount = new ItemAmount { Max = 1000f, RawCurrent = current }
            };
            resource.Unlock();
            return resource;
        }

        [Fact]
        public void PayingWithTooFewResourcesFailsAndTakesNothing()
        {
            Resource wood = NewResource("resource_wood", 5f);
            // A cost is a negative change, so -10 against the 5 held can't be paid, and the failed
            // attempt must leave the 5 untouched.
            var cost = new ItemModifier { Item = wood, Current = -10f };

            Assert.False(ShopManager.instance.CanPay(cost));
            Assert.False(ShopManager.instance.TryToPay(cost));
            Assert.Equal(5f, wood.Amount.Current);

            // The same cost at -3 fits, leaving 5 - 3 = 2.
            cost.Current = -3f;
            Assert.True(ShopManager.instance.TryToPay(cost));
            Assert.Equal(2f, wood.Amount.Current);
        }

        [Fact]
        public void ACostGainIsPaidWholeOrNotAtAll()
        {
            Resource wood = NewResource("resource_wood", 50f);
            Resource stone = NewResource("resource_stone", 1f);

            var document = new XmlDocument();
            var costGain = new CostGain();
            // Each modifier is keyed by its own XML element. Wood at -20 of 50 fits, but stone at
            // -2 of 1 does not, so the whole cost fails and neither resource changes.
            costGain.modifierDictionary.Add(document.CreateElement("a"), new ItemModifier { Item = wood, Current = -20f });
            costGain.modifierDictionary.Add(document.CreateElement("b"), new ItemModifier { Item = stone, Current = -2f });

            Assert.False(ShopManager.instance.CanPay(costGain));
            Assert.False(ShopManager.instance.TryToPay(costGain));
            Assert.Equal(50f, wood.Amount.Current);
            Assert.Equal(1f, stone.Amount.Current);

            // With stone raised to 2, both parts fit: wood becomes 50 - 20 = 30 and stone becomes
            // 2 - 2 = 0.
            stone.Amount.RawCurrent = 2f;
            Assert.True(ShopManager.instance.TryToPay(costGain));
            Assert.Equal(30f, wood.Amount.Current);
            Assert.Equal(0f, stone.Amount.Current);
        }

        [Fact]
        public void TheClockAndATimeSkipMoveADurationsEnd()
        {
            // Saved so the finally block can put the shared clock back for later tests.
            TimeSpan offset = Hourglass.Offset;
            try
            {
                var serverTime = new DateTime(2020, 1, 1, 12, 0, 0, DateTimeKind.Utc);
                Hourglass.Offset = TimeSpan.Zero;
                // Enforcing a server time marks the clock as checked and enforced, and
                // ProjectedNow then follows that time. The 5-second margins absorb the time the
                // test itself takes.
                Hourglass.EnforceServerTime(true, serverTime);

                Assert.True(Hourglass.IsChecked);
                Assert.True(Hourglass.IsEnforced);
                Assert.True((Hourglass.ProjectedNow - serverTime).Duration() < TimeSpan.FromSeconds(5));

                // An end two hours ahead is one hour away after a one-hour skip, because AddOffset
                // moves ProjectedNow forward.
                DateTime end = Hourglass.ProjectedNow.AddHours(2);
                Hourglass.AddOffset(TimeSpan.FromHours(1));

                TimeSpan left = end - Hourglass.ProjectedNow;
                Assert.True((left - TimeSpan.FromHours(1)).Duration() < TimeSpan.FromSeconds(5));

                Hourglass.Invalidate();
                Assert.False(Hourglass.IsChecked);
            }
            finally
            {
                Hourglass.Offset = offset;
                Hourglass.EnforceServerTime(false, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Keeps every rule of the base manager and also requires the person to be able to build.
        /// </summary>
        private class BuildersOnly : LocationManager<Build>
        {
            public override bool CanAssign(Build location, Person person)
            {
                return base.CanAssign(location, person) && person.CanBuild();
            }
        }

        /// <summary>
        /// Gives the person full energy (10 of 10), a single skill at 5 of 5, and an id made from
        /// the skill's name.
        /// </summary>
        private static Person NewPerson(SkillType skill)
        {
            var person = new Person
            {
                Id = "person_" + skill,
                Group = "person",
                Lock = new Lock(),
                Energy = new Energy { Max = 10f, RawCurrent = 10f },
                Skills = new List<Skill> { new Skill { Type = skill, Max = 5f, RawCurrent = 5f } }
            };
            person.Unlock();
            return person;
        }

        [Fact]
        public void ALocationManagerAcceptsTheRightSkillAndRefusesABusyPerson()
        {
            var manager = new GameObject("manager").AddComponent<BuildersOnly>();
            var build = new Build { Id = "build_test", Group = "build", Lock = new Lock(), Amount = new Amount { Max = 10f }, Cost = new List<ItemAmount>() };
            build.Unlock();

            Person builder = NewPerson(SkillType.BUILD);
            Person explorer = NewPerson(SkillType.EXPLORE);

            Assert.True(manager.CanAssign(build, builder));
            Assert.False(manager.CanAssign(build, explorer));

            // The builder still passes CanBuild, so the refusal here comes from the base check
            // once he holds an assignment.
            builder.Assignment = new Assignment { Location = build, People = new List<Person> { builder } };
            Assert.False(manager.CanAssign(build, builder));
        }
    }
}
