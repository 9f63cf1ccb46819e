/*
 * One story page: its owner, its type flags, its content blocks and its choices.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class StoryPage
    {
        public Base Owner;
        public StoryPageType Type;
        public List<StoryBlock> Blocks;
        public List<StoryChoice> Choices;
    }
}
