/*
 * Checks two data rules without starting the game: a change to an amount clamps to its range and
 * reports the part that applied, unless the amount is unlimited or overflows. Equipping a tool
 * adds its skill modifiers, and taking it off removes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using Xunit;

namespace DriftwoodIsland.Tests
{
    /// <summary>
    /// The item and people data: amounts clamp, and equipment modifiers apply.
    /// </summary>
    public class DataItemsTests
    {
        [Fact]
        public void AmountsClampToTheirMaxUnlessUnlimitedOrOverflowing()
        {
            var amount = new Amount { Max = 10f, RawCurrent = 4f };

            Change change = amount.Change(new Change { current = 20f });

            Assert.Equal(10f, amount.Current);
            // The reported change is the part that fit: 4 plus 20 stops at 10, so only 6 applied.
            Assert.Equal(6f, change.current);
            Assert.True(amount.IsFull());
            Assert.Equal(1, amount.Sequence);

            amount.Change(new Change { current = -30f });
            Assert.True(amount.IsEmpty());

            // Unlimited ignores the max of 0, so the 15 stays.
            Assert.Equal(15f, new Amount { Max = 0f, RawCurrent = 15f, Unlimited = true }.Current);
            // Overflow lets the skill stay at 12, above its max of 10.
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

            // Nothing was equipped, so no tool comes back, and the axe's 2 lifts build from 3 to
            // 5.
            Assert.Null(person.Equip(axe));
            Assert.Equal(5f, person.FindSkill(SkillType.BUILD).Current);

            // Equipping null takes the axe off and returns it, and build falls back to 3.
            Assert.Same(axe, person.Equip((Tool)null));
            Assert.Equal(3f, person.FindSkill(SkillType.BUILD).Current);
        }
    }
}
