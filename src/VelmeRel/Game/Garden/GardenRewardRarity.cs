/*
 * Rarity grades of a garden reward, numbered 0 to 2.
 */
namespace VelmeRel.Game.Garden {
    public enum GardenRewardRarity {
        COMMON,
        RARE,
        EPIC
    }
}
