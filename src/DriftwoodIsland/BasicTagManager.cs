/*
 * Keeps highlight tags on UI views, spawning them from the "views" pool and returning them to it.
 * A tag requested with a null target is one shared tag, stored in oneTag. A tag requested for a
 * specific view is kept per view in tagDictionary. AddTag spawns a prefab that matches the
 * TagType, initialises it and sizes it to the parent's rect. RemoveTag clears and despawns the tag
 * and forgets it, so a later AddTag for the same key spawns a fresh one.
 */
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
    public class BasicTagManager<T> where T : BasicView
    {
        /// <summary>
        /// One tag per target view; holds only tags spawned by AddTag and not yet removed by
        /// RemoveTag.
        /// </summary>
        private Dictionary<T, Tag> tagDictionary;
        /// <summary>
        /// The shared tag used whenever AddTag or RemoveTag is called with a null target; null
        /// while none is spawned.
        /// </summary>
        private Tag oneTag;

        public BasicTagManager()
        {
            tagDictionary = new Dictionary<T, Tag>();
        }

        public Tag AddTag(TagType type, T target, Transform parent)
        {
            // With no parent nothing is spawned or looked up, and the caller gets null.
            if (parent == null) return null;

            Tag result = null;

            if (target == null)
            {
                // Only the first null-target call spawns; later ones reuse the same instance,
                // ignoring the requested type and not reparenting it.
                if (oneTag == null)
                {
                    switch (type)
                    {
                        case TagType.Hunt:
                            oneTag = result = PoolManager.Pools["views"].Spawn("TagHunt", parent).GetComponent<Tag>();
                            break;
                        case TagType.Pirates:
                            oneTag = result = PoolManager.Pools["views"].Spawn("TagPirates", parent).GetComponent<Tag>();
                            break;
                        // Any TagType other than Hunt or Pirates uses the "TagNormal" prefab.
                        default:
                            oneTag = result = PoolManager.Pools["views"].Spawn("TagNormal", parent).GetComponent<Tag>();
                            break;
                    }
                    result.Init();
                    result.SetSize(parent as RectTransform);
                }
                else
                {
                    // The reused shared tag is resized to the new parent's rect, so it can follow
                    // a different parent of a different size.
                    result = oneTag;
                    result.SetSize(parent as RectTransform);
                }
            }
            else
            {
                // A target that already has a tag gets it back unchanged: the type and parent of
                // this call are ignored and no resize happens.
                if (!tagDictionary.TryGetValue(target, out result))
                {
                    switch (type)
                    {
                        case TagType.Hunt:
                            result = PoolManager.Pools["views"].Spawn("TagHunt", parent).GetComponent<Tag>();
                            break;
                        case TagType.Pirates:
                            result = PoolManager.Pools["views"].Spawn("TagPirates", parent).GetComponent<Tag>();
                            break;
                        default:
                            result = PoolManager.Pools["views"].Spawn("TagNormal", parent).GetComponent<Tag>();
                            break;
                    }
                    result.Init();
                    result.SetSize(parent as RectTransform);
                    // Registered only after Init and SetSize, so the dictionary never holds an
                    // unsized tag.
                    tagDictionary.Add(target, result);
                }
            }

            return result;
        }

        public void RemoveTag(T target)
        {
            Tag result = null;

            // A null target can only remove the shared tag; if none exists this is a no-op.
            if (target == null)
            {
                if (oneTag != null)
                {
                    result = oneTag;
                }
            }
            else
            {
                // An unknown target leaves result null, so nothing below runs.
                if (tagDictionary.TryGetValue(target, out result))
                {
                    tagDictionary.Remove(target);
                }
            }

            if (result != null)
            {
                // Clear re-enables every arrow view and stops the size tween before the object
                // goes back to the pool, so the next spawn starts from a neutral state.
                result.Clear();
                result.transform.localScale = Vector2.one;
                PoolManager.Pools["views"].Despawn(result.transform);
                // Drops the shared-tag reference so the next null-target AddTag spawns a new one
                // instead of reusing a despawned object.
                if (result == oneTag)
                {
                    oneTag = null;
                }
                result = null;
            }
        }
    }
}
