/*
 * Bundles one card's rarity, card type and skill-type value, with a one-line text dump for
 * logging.
 */
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public struct CardInfo
    {
        public RarityType rarityType;

        public CardType cardType;

        public SkillType birdType;

        public override string ToString()
        {
            return $"[BoosterCard] -  BoosterType: {cardType}, RarityType: {rarityType}, BirdType: {birdType}";
        }
    }
}
