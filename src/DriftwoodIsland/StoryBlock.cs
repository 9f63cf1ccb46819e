/*
 * Plain data for one piece of a story page; the flags say which of the text, id and localization
 * fields a reader should use.
 */
using System.Collections.Generic;

namespace DriftwoodIsland
{
    public class StoryBlock
    {
        public bool hasImage;
        public bool hasPerson;
        public bool hasAnimation;
        public bool hasText;
        public bool hasSeparator;
        public string text;
        public string id;
        public bool isTextBlock;
        public List<string> localization;

        public override string ToString()
        {
            return "[StoryBlock]";
        }
    }
}
