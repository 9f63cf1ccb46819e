using System;
using System.Collections.Generic;
using System.IO;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The item and people data: amounts clamp, equipment modifiers apply, and the save keeps people shared.
    /// </summary>
    public class DataItemsTests
    {
        [Fact]
        public void AmountsClampToTheirMaxUnlessUnlimitedOrOverflowing()
        {
            var amount = new Amount { Max = 10f, RawCurrent = 4f };

            Change change = amount.Change(new Change { current = 20f });

            Assert.Equal(10f, amount.Current);
            Assert.Equal(6f, change.current);
            Assert.True(amount.IsFull());
            Assert.Equal(1, amount.Sequence);

            amount.Change(new Change { current = -30f });
            Assert.True(amount.IsEmpty());

            Assert.Equal(15f, new Amount { Max = 0f, RawCurrent = 15f, Unlimited = true }.Current);
            Assert.Equal(12f, new Skill { Max = 10f, RawCurrent = 12f, Overflow = true }.Current);
        }

        [Fact]
        public void EquippingAToolAppliesItsSkillModifiersAndTakingItOffRemovesThem()
        {
            var person = new Person
            {
                Id = "person_test",
                Energy = new Energy { Max = 10f, RawCurrent = 10f },
                Skills = new List<Skill> { new Skill { Type = SkillType.BUILD, Max = 5f, RawCurrent = 3f, Overflow = true } },
                Equipment = new Equipment { CanEquipTool = true }
            };
            var axe = new Tool { Id = "tool_axe", SkillModifiers = new List<SkillModifier> { new SkillModifier { Type = SkillType.BUILD, Current = 2f } } };

            Assert.Null(person.Equip(axe));
            Assert.Equal(5f, person.FindSkill(SkillType.BUILD).Current);

            Assert.Same(axe, person.Equip((Tool)null));
            Assert.Equal(3f, person.FindSkill(SkillType.BUILD).Current);
        }

        [Fact]
        public void AGameDataRoundTripsWithTheSamePeopleAndAmounts()
        {
            var gameData = new GameData();
            gameData.Objects = new Dictionary<string, Base>();
            gameData.Groups = new Dictionary<string, List<Base>>();
            gameData.Assignments = new List<Assignment>();

            var wood = new Resource { Id = "resource_wood", Group = "resource", Lock = new Lock { Count = 1f }, Amount = new Amount { Max = 100f, RawCurrent = 40f } };
            var bob = new Person
            {
                Id = "person_bob",
                Group = "person",
                Energy = new Energy { Max = 10f, RawCurrent = 7f },
                Skills = new List<Skill> { new Skill { Type = SkillType.EXPLORE, Max = 5f, RawCurrent = 4f } },
                Equipment = new Equipment()
            };
            var explore = new Explore { Id = "explore_beach", Group = "explore", Amount = new Amount { Max = 3f, RawCurrent = 1f } };
            var assignment = new Assignment
            {
                Type = AssignmentType.PRODUCTION,
                State = AssignmentState.WORK,
                Location = explore,
                People = new List<Person> { bob },
                TimeStamps = new Dictionary<Person, DateTime> { { bob, new DateTime(2020, 1, 1) } }
            };
            bob.Assignment = assignment;
            explore.Assignment = assignment;
            gameData.Assignments.Add(assignment);
            foreach (Base item in new Base[] { wood, bob, explore })
            {
                gameData.Objects.Add(item.Id, item);
                gameData.Groups.Add(item.Group, new List<Base> { item });
            }

            var serializer = new DriftwoodIslandSerializer();
            var stream = new MemoryStream();
            serializer.Serialize(stream, gameData);
            stream.Position = 0;
            var loaded = (GameData)serializer.Deserialize(stream, null, typeof(GameData));

            var bob2 = (Person)loaded.Objects["person_bob"];
            var explore2 = (Explore)loaded.Objects["explore_beach"];
            Assert.Same(bob2, loaded.Groups["person"][0]);
            Assert.Equal(7f, bob2.Energy.Current);
            Assert.Equal(4f, bob2.FindSkill(SkillType.EXPLORE).Current);
            Assert.Equal(40f, ((Resource)loaded.Objects["resource_wood"]).Amount.Current);
            Assert.Same(bob2.Assignment, explore2.Assignment);
            Assert.Same(bob2.Assignment, loaded.Assignments[0]);
            Assert.Same(bob2, bob2.Assignment.People[0]);
            Assert.True(bob2.Assignment.TimeStamps.ContainsKey(bob2));
        }
    }
}
