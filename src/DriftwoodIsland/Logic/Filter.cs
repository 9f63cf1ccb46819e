/*
 * Turns a small XML script into a list of game objects for a story or scene. Parse resets one
 * static result list, then handles elements in document order. "one" adds an object by id. "all",
 * "known" and "unknown" draw random members of a collection group, the last two split by lock
 * state. "group" draws from the people the origin holds, and "not" drops an object added earlier.
 * Every random draw goes through AddRandomSelection, which consumes its input list and skips
 * objects already present.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Xml;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
    /// <summary>
    /// Filter, which provides lists of
    /// people to a Story or Scene based on parsed Xml-Code.
    /// </summary>
    public static class Filter
    {
        #region Interface

        /// <summary>
        /// Parses Xml-Code to a list of Person
        /// </summary>
        public static List<Base> Parse(string xml, Base origin)
        {
            return Parse(Collection.Factory.CreateXMLReader(xml), origin);
        }
        
        /// <summary>
        /// Init runs first, so each parse starts empty; non-element nodes and unhandled element
        /// names add nothing.
        /// </summary>
        private static List<Base> Parse(XmlReader reader, Base origin)
        {
            Init();
      
            string id = string.Empty;
            int num = 0;
            
            while (reader.Read())
            {
                var nodeType = reader.NodeType;

                if (nodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case "one":
                        id = reader.GetAttribute("id");
                        AddOne(id);
                        break;
                    case "all":
                        id = reader.GetAttribute("id");
                        // A missing or non-numeric num makes TryParse fail, and int.MaxValue then
                        // means every member once capped at the group size.
                        if (int.TryParse(reader.GetAttribute("num"), out num))
                        {
                            AddAll(id, num, origin);
                        }
                        else
                        {
                            AddAll(id, int.MaxValue, origin);
                        }
                        break;
                    case "group":
                        // The pool comes from the origin's own people, so without an origin the
                        // element is ignored.
                        if (origin == null)
                            break;

                        id = reader.GetAttribute("id");
                        if (int.TryParse(reader.GetAttribute("num"), out num))
                        {
                            AddGroup(id, num, origin);
                        }
                        else
                        {
                            AddGroup(id, int.MaxValue, origin);
                        }
                        break;
                    // unknown passes true and keeps group members whose IsLocked() is true; known
                    // passes false and keeps unlocked ones.
                    case "unknown":
                        id = reader.GetAttribute("id");

                        if (int.TryParse(reader.GetAttribute("num"), out num))
                        {
                            AddAllFiltered(id, num, origin, true);
                        }
                        else
                        {
                            AddAllFiltered(id, int.MaxValue, origin, true);
                        }
                        break;
                    case "known":
                        id = reader.GetAttribute("id");

                        if (int.TryParse(reader.GetAttribute("num"), out num))
                        {
                            AddAllFiltered(id, num, origin, false);
                        }
                        else
                        {
                            AddAllFiltered(id, int.MaxValue, origin, false);
                        }
                        break;
                    // Since elements run in order, not removes only what earlier elements added.
                    case "not":
                        id = reader.GetAttribute("id");
                        RemoveOne(id);
                        break;
                    default:
                        break;
                }
            }
            reader.Close();

            // The shared field itself is returned: a later Clear empties it, while a later Parse
            // assigns a new list and leaves it alone.
            return list;
        }

        #endregion Interface

        #region Internal

        /// <summary>
        /// Null until Init runs, so the public Add and Remove methods throw if called before Init
        /// or Parse.
        /// </summary>
        private static List<Base> list = null;

        /// <summary>
        /// No duplicate check here, so two one elements with the same id add the object twice; an
        /// unknown id adds nothing.
        /// </summary>
        public static void AddOne(string id)
        {
            Base obj = Collection.GetObject(id);
            if (obj != null)
            {
                list.Add(obj);
                return;
            }
        }
        /// <summary>
        /// id is not read; the pool is the people of an occupied Location, a Story's People, or the
        /// Person itself, and any other origin adds nothing.
        /// </summary>
        public static void AddGroup(string id, int num, Base origin)
        {
            List<Base> group = new List<Base>();
            if(origin is Location)
            {
                Location location = origin as Location;
                if (!location.IsOccupied())
                    return;
                for (int i = 0; i < location.Assignment.People.Count; i++)
                {
                    group.Add(location.Assignment.People[i]);
                }
            }
            else if (origin is Story)
            {
                Story story = origin as Story;
                if(story.People != null)
                {
                    for (int i = 0; i < story.People.Count; i++)
                    {
                        group.Add(story.People[i]);
                    }
                }
            }
            else if (origin is Person)
            {
                Person person = origin as Person;
                group.Add(person);
            }
            else
            {
                return;
            }
            
            // num is capped because AddRandomSelection keeps drawing until num reaches zero.
            group = group.Distinct().ToList();
            num = Mathf.Min(group.Count, num);
            AddRandomSelection(group, num, origin);
        }

        public static void AddAll(string id, int num, Base origin)
        {
            List<Base> group = Collection.GetGroup(id);
            if (group == null || group.Count == 0)
                return;

            // Drawing from a new list keeps the removals from shrinking the list GetGroup
            // returned.
            group = group.ToList();
            num = Mathf.Min(num, group.Count);

            AddRandomSelection(group, num, origin);
        }
        /// <summary>
        /// An empty filtered list gives num 0 and adds nothing.
        /// </summary>
        private static void AddAllFiltered(string id, int num, Base origin, bool locked)
        {
            List<Base> group = Collection.GetGroup(id);
            if (group == null)
                return;
            group = group.Where(p => p.IsLocked() == locked).ToList();
            AddRandomSelection(group, Mathf.Min(num, group.Count), origin);
        }
        /// <summary>
        /// Removes only the first matching entry, so an object added twice stays once.
        /// </summary>
        public static void RemoveOne(string id)
        {
            Base obj = Collection.GetObject(id);
            if (list.Contains(obj))
            {
                list.Remove(obj);
            }
        }
       
        /// <summary>
        /// Draws without replacement; integer Random.Range excludes its upper bound. A drawn object
        /// already present still counts toward num: with A present, pool {A, B} and num 1, drawing
        /// A adds nothing.
        /// </summary>
        public static void AddRandomSelection(List<Base> randomList, int num, Base origin)
        {
            while (num > 0)
            {
                int rand = UnityEngine.Random.Range(0, randomList.Count);
                Base obj = randomList[rand];
                randomList.RemoveAt(rand);
                num--;

                if (!list.Contains(obj))
                {
                    list.Add(obj);
                }
            }
        }

        /// <summary>
        /// Assigning rather than clearing leaves lists returned by earlier parses intact.
        /// </summary>
        public static void Init()
        {
            list = new List<Base>();
        }
        public static void Clear()
        {
            list.Clear();
        }
        /// <summary>
        /// Returns a new list, so later changes to the field do not reach it.
        /// </summary>
        public static List<Base> ToList()
        {
            return list.ToList();
        }

        #endregion Internal
    }
}
