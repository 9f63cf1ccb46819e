/*
 * Plain settings holder with two public integer defaults: three free uses and a price of 50.
 */
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland
{
    public class BottleSettings
    {
        public int FreeUses = 3;
        public int Price    = 50;
    }
}
