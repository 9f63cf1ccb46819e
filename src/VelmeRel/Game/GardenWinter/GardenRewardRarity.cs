/*
 * Three reward rarities, numbered 0 to 2 from COMMON.
 */
namespace VelmeRel.Game.GardenWinter
{
    public enum GardenRewardRarity
    {
        COMMON,
        RARE,
        EPIC
    }
}
