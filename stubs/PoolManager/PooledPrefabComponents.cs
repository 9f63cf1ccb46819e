// Part of the PoolManager stand-in (PathologicalGames): which component the objects spawned under a
// prefab name carry, as the game's callers take it from them (Spawn(name, ...).GetComponent<T>()).
// The game's types are found by name among the loaded assemblies, since the stand-ins can't name them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    internal static class PooledPrefabComponents
    {
        /// <summary>Prefab names whose component is named otherwise. Every other name is taken as the
        /// name of the component itself (simple or full type name, e.g. "CharacterView",
        /// "PersonBirdView", "DriftwoodIsland.LogbookPartShopAddon").</summary>
        private static readonly Dictionary<string, string> ComponentOfPrefab = new Dictionary<string, string>
        {
            { "TagHunt", "Tag" },                               // BasicTagManager
            { "TagPirates", "Tag" },                            // BasicTagManager
            { "TagNormal", "Tag" },                             // BasicTagManager
            { "DamselIslandView", "DamselIsleView" },           // DamselLiveEvent
            { "GemShopItem", "GemShopItemView" },               // ShopView
            { "ResourceShopItem", "ResourceShopItemView" },     // ShopView
            { "PersonShopItem", "PersonShopItemView" },         // ShopView
            { "EssenceShopItem", "EssenceShopItemView" },       // ShopView
            { "LogbookChoiceButton", "LogbookButton" },         // LogbookViewItemChoice
            { "LogbookViewSeparator", "LogbookViewItemSeparator" }, // LogbookView
            { "TapStain", "TapStainView" },                     // RehabView
            { "timeSkipPart", "TimeSkipParticle" },             // RehabView
            { "IconBoxView", "IconView" },                      // AnimationSequence
            { "XmasInfoView", "LiveEventInfoView" },            // XmasButton
            { "CastleEventTimer", "LiveEventTimer" },           // DamselLiveEvent (LiveEventBase)
        };

        private static readonly Dictionary<string, Type> found = new Dictionary<string, Type>();

        /// <summary>The component type for a prefab name, or null when no component type has that name.</summary>
        internal static Type Find(string prefabName)
        {
            Type type;
            if (found.TryGetValue(prefabName, out type))
            {
                return type;
            }
            string typeName;
            if (!ComponentOfPrefab.TryGetValue(prefabName, out typeName))
            {
                typeName = prefabName;
            }
            type = FindComponentType(typeName);
            found[prefabName] = type;
            return type;
        }

        private static Type FindComponentType(string typeName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && !type.IsAbstract && !type.IsGenericTypeDefinition
                        && typeof(Component).IsAssignableFrom(type)
                        && (type.Name == typeName || type.FullName == typeName))
                    {
                        return type;
                    }
                }
            }
            return null;
        }
    }
}
