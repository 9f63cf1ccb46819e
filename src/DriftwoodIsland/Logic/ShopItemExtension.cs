/*
 * An empty class whose constructor does nothing.
 */
using UnityEngine;

namespace DriftwoodIsland.Logic
{
    public class ShopItemExtension
    {
        public ShopItemExtension()
        {
        }
    }
}
