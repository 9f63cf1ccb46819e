/*
 * Holds two integer settings, defaulting to one free use and a price of 50.
 */
namespace DriftwoodIsland
{
    public class LaborSettings
    {
        public int FreeUses = 1;
        public int Price = 50;
    }
}
