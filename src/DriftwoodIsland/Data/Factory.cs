/*
 * Builds the game's static content, the cookbook, from XML text, and keeps player saves consistent
 * with it. CreateCookBook parses the data, camp and map XML into Collection.CookBook and hands the
 * same Objects and Groups dictionaries to a fresh Collection.GameData. CreateAddendum parses an
 * override file into a separate CookBook, and ApplyAddendum swaps its entries into the base one.
 * Around saving, BeforeSerialize clears the cookbook-derived fields of non-generated objects and
 * AfterDeserialize copies them back by dictionary key, so saved keys must match cookbook keys.
 * Upgrade runs an ordered chain of migration and repair steps on a loaded save, and the Create
 * methods each turn one XML element into a typed object.
 */
using DriftwoodIsland.Logic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace DriftwoodIsland.Data
{
    /// <summary>
    /// Holds no game data of its own apart from two lock objects. Every method reads and writes the
    /// shared state in Collection, Hourglass and the various managers, so each call acts on
    /// whatever cookbook and save are current at that moment.
    /// </summary>
    public class Factory
    {
        public Factory() { }

        /// <summary>
        /// Scans the document until the first element named content that carries attributes, reads
        /// version, revision and tag from it, and stops there, so any later content elements are
        /// ignored. A missing or non-numeric version or revision becomes 0 through int.TryParse,
        /// and an empty tag is stored as null. If no such element exists, the CookBookVersion is
        /// returned exactly as constructed.
        /// </summary>
        public CookBookVersion GetVersion(string xml)
        {
            var version = new CookBookVersion();
            var xmlParser = this.CreateXMLReader(xml);

            while (xmlParser.Read())
            {
                // The HasAttributes test also stops the matching end tag from being taken, because
                // end tags never carry attributes.
                if (xmlParser.Name == "content" && xmlParser.HasAttributes)
                {
                    var vers = 0;
                    int.TryParse(xmlParser.GetAttribute("version"), out vers);
                    version.Version = vers;
                    var rev = 0;
                    int.TryParse(xmlParser.GetAttribute("revision"), out rev);
                    version.Revision = rev;
                    var tag = xmlParser.GetAttribute("tag");
                    version.Tag = (string.IsNullOrEmpty(tag) ? null : tag);
                    break;
                }
            }

            return version;
        }
        #region Serialization
        /// <summary>
        /// Guards BeforeSerialize only. AfterDeserialize has its own lock object, so a
        /// BeforeSerialize call and an AfterDeserialize call do not block each other; only two
        /// concurrent calls of the same method do.
        /// </summary>
        private readonly object beforeSerializeLock = new object();
        /// <summary>
        /// Strips from the objects in gameData, in place, the fields that can be rebuilt from the
        /// cookbook, then writes the current runtime state (labor tracking, clock, achievements and
        /// wants) into it. Only objects with an empty Generated value are stripped. A null gameData
        /// returns without any change. After this call the stripped objects have no Id or Group
        /// until AfterDeserialize restores them.
        /// </summary>
        public void BeforeSerialize(GameData gameData)
        {
            lock (beforeSerializeLock)
            {
                if (gameData == null)
                {
                    return;
                }

                foreach (var item in gameData.Objects)
                {
                    // Generated objects are left whole, because AfterDeserialize refills fields
                    // only from a cookbook entry with the same key.
                    if (!string.IsNullOrEmpty(item.Value.Generated))
                        continue;
                    var o = item.Value;
                    // Id and Group are cleared while the dictionary key stays. AfterDeserialize
                    // uses that key to find the cookbook source and set both back. An object whose
                    // key no longer exists in the cookbook therefore comes back with an empty Id,
                    // and CleanupContent drops it on the next Upgrade.
                    o.Id = null;
                    o.Group = null;
                    // The remaining fields are reached by reflection because only some subclasses
                    // have them. GetProperty returns null when the runtime type lacks the
                    // property, and that field is then skipped. AfterDeserialize restores the same
                    // seven property names in the same way, so a name added here has to be added
                    // there as well.
                    var p = o.GetType().GetProperty("DescriptionInfo");
                    if (p != null)
                        p.SetValue(o, null, null);
                    p = o.GetType().GetProperty("IconInfo");
                    if (p != null)
                        p.SetValue(o, null, null);
                    p = o.GetType().GetProperty("LookInfo");
                    if (p != null)
                        p.SetValue(o, null, null);
                    p = o.GetType().GetProperty("Tier");
                    if (p != null)
                        p.SetValue(o, null, null);
                    p = o.GetType().GetProperty("Slots");
                    if (p != null)
                        p.SetValue(o, null, null);
                    p = o.GetType().GetProperty("Limit");
                    if (p != null)
                        p.SetValue(o, null, null);
                    p = o.GetType().GetProperty("DynamicCost");
                    if (p != null)
                        p.SetValue(o, null, null);
                }

                // Story text of non-generated stories is dropped. AfterDeserialize refills it from
                // CookBook.Recipes using each story's own Id, which is why that Id is left in
                // place here.
                if (gameData.Stories != null && gameData.Stories.Count > 0)
                {
                    foreach (var story in gameData.Stories)
                    {
                        // Stories with a Generated value keep their Content, because
                        // AfterDeserialize restores only the non-generated ones.
                        if (string.IsNullOrEmpty(story.Value.Generated))
                            story.Value.Content = null;
                    }
                }

                // Runtime state that lives outside GameData is copied in after the stripping. The
                // saved object then reflects the labor manager, the Hourglass clock and the
                // achievements as they stand at the moment of the call.
                gameData.World.LaborTracking = DriftwoodIsland.LaborManager.Instance.Save();
                gameData.World.GameStart = Hourglass.Start;
                gameData.World.TimeOffset = Hourglass.Offset;
                gameData.Achievements = AchievementManager.instance.Save();

                // Brings WantAmounts in line with the cookbook wants before the data is written
                // out.
                SaveWantsToGameData(gameData);
            }
        }

        private readonly object afterserializeLock = new object();
        /// <summary>
        /// Reverses BeforeSerialize. For every cookbook object whose key also exists in gameData,
        /// it copies Id, Group and the reflected static fields from the cookbook instance onto the
        /// saved one. It then refills story text and restores the Hourglass clock. The reflected
        /// properties are looked up on the cookbook object's type and then set on the saved object.
        /// </summary>
        public void AfterDeserialize(GameData gameData)
        {
            lock (afterserializeLock)
            {
                // The loop runs over the cookbook, so saved objects without a matching cookbook
                // key are never visited and keep whatever BeforeSerialize cleared.
                foreach (var pair in Collection.CookBook.Objects)
                {
                    var source = pair.Value;
                    Base target = null;
                    if (gameData.Objects.TryGetValue(pair.Key, out target))
                    {
                        // A key that is stored with a null value is skipped rather than rebuilt.
                        if (target == null)
                        {
                            continue;
                        }
                        target.Id = source.Id;
                        target.Group = source.Group;
                        var p = source.GetType().GetProperty("DescriptionInfo");
                        if (p != null)
                            p.SetValue(target, p.GetValue(source, null), null);
                        p = source.GetType().GetProperty("IconInfo");
                        if (p != null)
                            p.SetValue(target, p.GetValue(source, null), null);
                        p = source.GetType().GetProperty("LookInfo");
                        if (p != null)
                            p.SetValue(target, p.GetValue(source, null), null);
                        p = source.GetType().GetProperty("Tier");
                        if (p != null)
                            p.SetValue(target, p.GetValue(source, null), null);
                        p = source.GetType().GetProperty("Slots");
                        if (p != null)
                            p.SetValue(target, p.GetValue(source, null), null);
                        p = source.GetType().GetProperty("Limit");
                        if (p != null)
                            p.SetValue(target, p.GetValue(source, null), null);
                        p = source.GetType().GetProperty("DynamicCost");
                        if (p != null)
                            p.SetValue(target, p.GetValue(source, null), null);
                    }
                }

                // Update story content
                if (gameData.Stories != null && gameData.Stories.Count > 0)
                {
                    // Only non-generated stories are refilled, which matches the ones
                    // BeforeSerialize emptied. A story whose Id has no recipe keeps a null
                    // Content.
                    foreach (var pair in gameData.Stories)
                    {
                        if (!string.IsNullOrEmpty(pair.Value.Generated))
                            continue;

                        Recipe story = null;
                        // The recipe is looked up by the story's own Id, not by the key of the
                        // Stories dictionary.
                        if (Collection.CookBook.Recipes.TryGetValue(pair.Value.Id, out story))
                        {
                            pair.Value.Content = story.Content;
                        }
                    }
                }

                // The clock start always comes from the save. While Hourglass.IsEnforced is set,
                // the saved offset is discarded and zero is used, so a stored offset has no effect
                // in that mode.
                Hourglass.Start = gameData.World.GameStart;
                if (!Hourglass.IsEnforced)
                {
                    Hourglass.Offset = gameData.World.TimeOffset;
                }
                else
                {
                    Hourglass.Offset = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Brings gameData.WantAmounts in line with the cookbook wants, keyed by want Id. Each
        /// cookbook want falls into exactly one case. If it is present and removable, it is
        /// deleted. If it is present and not removable, it gets the cookbook's RawCurrent and
        /// Unlimited. If it is absent and not removable, it is added. If it is absent and
        /// removable, it is left out. Example: a want with Current 2 that the save lacks is added
        /// as 2 of 2.
        /// </summary>
        public void SaveWantsToGameData(GameData gameData)
        {
            foreach (var item in Collection.CookBook.Wants)
            {

                // Remove unused wants
                if (gameData.WantAmounts.ContainsKey(item.Value.Id) && item.Value.CanRemove())
                {
                    gameData.WantAmounts.Remove(item.Value.Id);
                    continue;
                }


                // Update wants from cook book
                if (gameData.WantAmounts.ContainsKey(item.Value.Id) && !item.Value.CanRemove())
                {
                    // Only the current value and the unlimited flag are copied; the Max of the
                    // saved amount stays as it was first recorded.
                    gameData.WantAmounts[item.Value.Id].RawCurrent = item.Value.Amount.RawCurrent;
                    gameData.WantAmounts[item.Value.Id].Unlimited = item.Value.Amount.Unlimited;
                }

                // Transfer wants not in Game Data
                if (!gameData.WantAmounts.ContainsKey(item.Value.Id) && !item.Value.CanRemove())
                {
                    // Both Max and RawCurrent are taken from the cookbook's Current, not its Max,
                    // so the new entry's current equals its max.
                    var amount = new Amount();
                    amount.Max = item.Value.Amount.Current;
                    amount.RawCurrent = item.Value.Amount.Current;
                    amount.Unlimited = item.Value.Amount.Unlimited;
                    gameData.WantAmounts.Add(item.Value.Id, amount);
                }
            }

        }

        /// <summary>
        /// Copies saved want amounts back onto the cookbook wants, the reverse of
        /// SaveWantsToGameData. A null or empty WantAmounts returns at once and leaves every
        /// cookbook want as parsed. A limited want that has no saved entry ends at 0, while an
        /// unlimited one without an entry is not changed.
        /// </summary>
        public void LoadWantsToCookbook(GameData gameData)
        {
            if (gameData.WantAmounts == null || gameData.WantAmounts.Count == 0)
                return;

            foreach (var item in Collection.CookBook.Wants)
            {
                Amount wantAmount = null;

                if (gameData.WantAmounts.TryGetValue(item.Value.Id, out wantAmount))
                {
                    item.Value.Amount.RawCurrent = wantAmount.Current;
                    item.Value.Amount.Unlimited = wantAmount.Unlimited;
                }
                else
                {
                    if (!item.Value.Amount.Unlimited)
                    {
                        // This is reached only for limited wants, so setting Unlimited to false
                        // leaves it as it was. The effect is that a limited want missing from the
                        // save gets RawCurrent 0.
                        item.Value.Amount.Unlimited = false;
                        item.Value.Amount.RawCurrent = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the objects of Collection.GameData and passes each generated Build to
        /// BuffHelper.RegisterWant and each generated FriendExplore to
        /// ExploreHelper.RegisterFriendExploreWants. Null objects, objects with an empty Generated,
        /// and objects of any other type are skipped. TransformWants calls this after the saved
        /// amounts have been loaded and validated.
        /// </summary>
        public void RegisterGeneratedWants()
        {
            foreach (var item in Collection.GameData.Objects)
            {
                var target = item.Value;
                if (target == null) continue;
                if (string.IsNullOrEmpty(target.Generated)) continue;
                // The two type checks are independent and both run for every object.
                var build = target as Build;
                if (build != null)
                {
                    BuffHelper.RegisterWant(build);
                }
                var friendExplore = target as FriendExplore;
                if (friendExplore != null)
                {
                    ExploreHelper.RegisterFriendExploreWants(friendExplore);
                }
            }
        }
        #endregion
        #region Localization
        /// <summary>
        /// Refreshes the title, description and subtitle text of every Item, Location and Person
        /// from Localization, using the translation ids kept in their DescriptionInfo. The objects
        /// are taken from Collection.GameData, not from the gameData argument. A field whose id is
        /// 0 keeps its text, so plain strings parsed from the XML survive. CreateGameData calls
        /// this after the new save is built.
        /// </summary>
        public void Localize(GameData gameData)
        {
            // The values are copied to a list first, so the loop walks a fixed snapshot of the
            // dictionary.
            var objects = Collection.GameData.Objects.Values.ToList();
            for (int i = 0; i < objects.Count; i++)
            {
                var o = objects[i];

                DescriptionInfo desc = null;
                var item = o as Item;
                if (item != null)
                {
                    desc = item.DescriptionInfo;
                }
                var location = o as Location;
                if (location != null)
                {
                    desc = location.DescriptionInfo;
                }
                // The casts are tried in order and each match overwrites desc, so an object
                // matching more than one type uses the DescriptionInfo of the last match.
                var person = o as Person;
                if (person != null)
                {
                    desc = person.DescriptionInfo;
                }
                if (desc == null)
                    continue;

                if (desc.DescriptionId > 0)
                {
                    desc.Description = Localization.Get(desc.DescriptionId);
                }
                if (desc.TitleId > 0)
                {
                    desc.Title = Localization.Get(desc.TitleId);
                }
                if (desc.SubtitleId > 0)
                {
                    desc.Subtitle = Localization.Get(desc.SubtitleId);
                }
            }
        }
        #endregion
        #region Addendum
        /// <summary>
        /// Parses an override file into a separate CookBook that carries a version, a
        /// VersionOverride, and replacement objects and shop items. The base cookbook is rebuilt
        /// first from cookbokXml, so item ids in the addendum resolve against freshly parsed base
        /// objects. Nothing is merged here; ApplyAddendum does that with the returned CookBook.
        /// </summary>
        public CookBook CreateAddendum(string cookbokXml, string addendumXml)
        {
            // This call replaces both Collection.CookBook and Collection.GameData, so any state
            // held in them before this call is gone afterwards.
            CreateCookBook(cookbokXml);

            var addendum = new CookBook();
            {
                // Version, revision and tag come from the addendum's own content element, not from
                // the base data.
                var version = this.GetVersion(addendumXml);
                addendum.Version = version.Version;
                addendum.Revision = version.Revision;
                addendum.Tag = version.Tag;
            }

            // A fresh VersionOverride is always attached. ApplyAddendum therefore copies one onto
            // the cookbook even when the file has no override elements.
            addendum.VersionOverride = new VersionOverride();

            var xmlParser = this.CreateXMLReader(addendumXml);

            // Uses the same element names as CreateCookBook minus story and template, plus
            // override. Story and template elements in an addendum are therefore never turned into
            // recipes.
            List<string> cookBookKeywords = new List<string>() {
                "explore","forage","build","consume",
                "person","resource","part","food",
                "key","tool","hat","buff","want",
                "shopItem","labor","mech","override"
            };

            while (xmlParser.Read())
            {
                // Go one step in the xml
                // This will skips the data node
                // and read only the child nodes
                while (xmlParser.NodeType == XmlNodeType.Element &&
                    cookBookKeywords.IndexOf(xmlParser.Name) > -1)
                {
                    // Create sub reader
                    var subXmlReader = xmlParser.ReadSubtree();

                    // Create object
                    var recipe = CreateRecipe(subXmlReader);

                    // Close subreader
                    subXmlReader.Close();

                    // An override element only sets VersionOverride fields and never becomes an
                    // object. The break after the switch leaves the inner loop before the
                    // shop-item and object code below, and the outer Read loop then carries on.
                    if (xmlParser.Name == "override")
                    {
                        Debug.LogFormat("{0} {1} {2}", xmlParser.GetAttribute("name"), xmlParser.GetAttribute("use"), xmlParser.GetAttribute("value"));
                        // Override names that are not listed fall through the switch and change
                        // nothing.
                        switch (xmlParser.GetAttribute("name"))
                        {
                            case "steamEngine":
                                var use = true;
                                // steamEngine defaults to true when use is missing or is not a
                                // boolean, so only an explicit false turns it off.
                                if (!bool.TryParse(xmlParser.GetAttribute("use"), out use))
                                {
                                    use = true;
                                }
                                addendum.VersionOverride.UseSteamEngine = use;
                                break;
                            case "halfCost":
                                var isOverride = false;
                                // halfCost defaults to off with a value of 9. Each attribute falls
                                // back on its own, so use set to true with no value enables it at
                                // 9.
                                if (!bool.TryParse(xmlParser.GetAttribute("use"), out isOverride))
                                {
                                    isOverride = false;
                                }
                                addendum.VersionOverride.UseHalfRushCost = isOverride;
                                var val = 9;
                                if (!int.TryParse(xmlParser.GetAttribute("value"), out val))
                                {
                                    val = 9;
                                }
                                addendum.VersionOverride.HalfRushCost = val;
                                break;
                            case "rushType":
                                var isRushOverRide = false;
                                if (!bool.TryParse(xmlParser.GetAttribute("use"), out isRushOverRide))
                                {
                                    isRushOverRide = false;
                                }
                                RushType type = RushType.VANILA;
                                // The value is parsed only when use is true. Enum.Parse ignores
                                // case, and any failure, including a missing value, keeps VANILA.
                                if (isRushOverRide)
                                {
                                    try
                                    {
                                        type = (RushType)Enum.Parse(typeof(RushType), xmlParser.GetAttribute("value"), true);
                                    }
                                    catch
                                    {
                                        type = RushType.VANILA;
                                    }
                                }
                                addendum.VersionOverride.RushType = type;
                                break;
                        }

                        break;
                    }

                    // Shop items go into their own dictionary. Dictionary.Add throws on a repeated
                    // id, so each shop item id may appear only once per file.
                    if (recipe.Group == "shopItem")
                    {
                        var shopItem = this.Create(recipe) as ShopItem;
                        addendum.ShopItems.Add(shopItem.Id, shopItem);
                    }
                    else
                    {
                        // Create returns null for element names it has no case for, such as
                        // consume or food, and the null check drops those. A Person also gets its
                        // rehab object added under the person id plus _rehab.
                        var item = this.Create(recipe);
                        if (item != null && item.Id != null)
                        {
                            addendum.Objects.Add(item.Id, item);
                            if (item is Person)
                            {
                                var rehab = this.CreateRehab(item as Person);
                                addendum.Objects.Add(rehab.Id, rehab);
                            }
                        }
                    }
                }
            }

            xmlParser.Close();

            return addendum;
        }
        /// <summary>
        /// Rebuilds Collection.CookBook from scratch and points a new Collection.GameData at the
        /// same Objects and Groups dictionaries, so the save and the cookbook share instances while
        /// this runs. The data XML yields the init block, raw recipes, wants, shop items and
        /// objects. The optional camp XML adds building slots and the optional map XML adds explore
        /// slots; both bind to objects already parsed, so the data is loaded first.
        /// Collection.IsCreatingCookbok stays true until the end, and Upgrade checks it before its
        /// repair steps.
        /// </summary>
        public void CreateCookBook(string dataXml, string mapXml = null, string campXml = null)
        {
            Collection.IsCreatingCookbok = true;
            Collection.GameData = new GameData();
            Collection.CookBook = new CookBook();
            // Objects and Groups are assigned by reference. Whichever of the two holders
            // Collection.AddObject writes to during parsing, both see the result.
            Collection.GameData.Objects = Collection.CookBook.Objects;
            Collection.GameData.Groups = Collection.CookBook.Groups;

            // Set cookbook version
            var version = GetVersion(dataXml);
            Collection.CookBook.Version = version.Version;
            Collection.CookBook.Revision = version.Revision;
            Collection.CookBook.Tag = version.Tag;

            XmlReader xmlParser = null;

            // Load data.
            {
                xmlParser = this.CreateXMLReader(dataXml);

                List<string> cookBookKeywords = new List<string>() {
                    "explore","forage","build","consume",
                    "person","resource","part","food",
                    "key","tool","hat","buff","want","story",
                    "shopItem","labor","mech","template"
                };

                while (xmlParser.Read())
                {
                    // The init element is kept as raw XML in CookBook.Init. CreateGameData later
                    // passes it to Gain.Parse to set up the starting state of a new game.
                    if (xmlParser.NodeType == XmlNodeType.Element && xmlParser.Name == "init")
                    {
                        // Bootstrap creation
                        Collection.CookBook.Init = xmlParser.ReadOuterXml();
                    }
                    else
                    {
                        // Go one step in the xml
                        // This will skips the data node
                        // and read only the child nodes
                        while (xmlParser.NodeType == XmlNodeType.Element &&
                            cookBookKeywords.IndexOf(xmlParser.Name) > -1)
                        {
                            // Create sub reader
                            var subXmlReader = xmlParser.ReadSubtree();

                            // Create object
                            var recipe = CreateRecipe(subXmlReader);

                            // Close subreader
                            subXmlReader.Close();

                            // Remember recipe
                            if (recipe.Group == "template")
                            {
                                // Templates and stories are stored unparsed in CookBook.Recipes
                                // under their id. A repeated id keeps the first recipe and logs
                                // BROKEN with that id.
                                if (!Collection.CookBook.Recipes.ContainsKey(recipe.Id))
                                {
                                    Collection.CookBook.Recipes.Add(recipe.Id, recipe);
                                }
                                else
                                {
                                    UnityEngine.Debug.LogFormat("BROKEN: {0}", recipe.Id);
                                }
                            }
                            else if (recipe.Group == "story")
                            {
                                if (!Collection.CookBook.Recipes.ContainsKey(recipe.Id))
                                {
                                    Collection.CookBook.Recipes.Add(recipe.Id, recipe);
                                }
                                else
                                {
                                    UnityEngine.Debug.LogFormat("BROKEN: {0}", recipe.Id);
                                }
                            }
                            else if (recipe.Group == "want")
                            {
                                // Wants and shop items go through their own Collection.Add methods
                                // rather than into Objects.
                                var want = this.Create(recipe) as Want;
                                Collection.AddWant(want);
                            }
                            else if (recipe.Group == "shopItem")
                            {
                                var shopItem = this.Create(recipe) as ShopItem;
                                Collection.AddShopItem(shopItem);
                            }
                            else
                            {
                                // Item ids referenced inside costs are resolved by FindItem while
                                // this element is parsed, so they look only at what Collection
                                // holds so far. ReReferenceData rebinds such references by id
                                // wherever it runs later.
                                var item = this.Create(recipe);
                                Collection.AddObject(item);
                                if (item is Person)
                                {
                                    // Every person gets a companion Rehab object built by
                                    // CreateRehab.
                                    Collection.AddObject(this.CreateRehab(item as Person));
                                }
                            }
                        }
                    }
                }

                xmlParser.Close();
            }
            // Load camp stuff
            if (!string.IsNullOrEmpty(campXml))
            {
                // Camp geometry is set in code rather than read from the file: 10 by 13 tiles of
                // 32 units each.
                xmlParser = this.CreateXMLReader(campXml);
                // Create Camp
                Collection.CookBook.Camp.TileWidth = 32;
                Collection.CookBook.Camp.TileHeight = 32;
                Collection.CookBook.Camp.NumOfHorizontalTiles = 10;
                Collection.CookBook.Camp.NumOfVerticalTiles = 13;
                Collection.CookBook.Camp.Id = "camp";
                // Slots are cleared first, so a rebuild starts numbering at 0.
                Collection.CookBook.Camp.Slots.Clear();
                while (xmlParser.Read())
                {
                    if (xmlParser.NodeType == XmlNodeType.Element && xmlParser.Name == "object")
                    {
                        // Slot parsing
                        var slot = new Slot();
                        // The name attribute is matched against object ids. An object element
                        // whose name is not a Build gets no slot and does not use up an index, so
                        // slot numbers stay consecutive over matched builds only. Example: if the
                        // second element names no build, the third element gets SlotId 1.
                        slot.Id = xmlParser.GetAttribute("name");
                        var currentCount = Collection.CookBook.Camp.Slots.Count;
                        Base body = null;
                        if (Collection.CookBook.Objects.TryGetValue(slot.Id, out body))
                        {
                            var build = body as Build;
                            if (build != null)
                            {
                                // The build and its slot record the same index, which links them
                                // both ways.
                                build.SlotId = currentCount;
                                slot.SlotId = currentCount;
                                slot.Owner = build;

                                // Position
                                var x = 0f;
                                var y = 0f;
                                var w = 0f;
                                var h = 0f;
                                float.TryParse(xmlParser.GetAttribute("x"), out x);
                                float.TryParse(xmlParser.GetAttribute("y"), out y);
                                float.TryParse(xmlParser.GetAttribute("width"), out w);
                                float.TryParse(xmlParser.GetAttribute("height"), out h);
                                slot.PosX = x;
                                // The y value is negated when stored, so positions from the file
                                // are flipped on the vertical axis. Numbers that fail to parse
                                // stay 0.
                                slot.PosY = -y;
                                slot.SizeX = w;
                                slot.SizeY = h;

                                List<Slot> tier = null;

                                // The slot is stored under its index and also added to its build's
                                // tier list. That list is created the first time its tier id is
                                // seen.
                                Collection.CookBook.Camp.Slots.Add(currentCount, slot);

                                // Sort in tiers
                                if (!Collection.CookBook.Camp.Tiers.TryGetValue(build.Tier.Id, out tier))
                                {
                                    tier = new List<Slot>();
                                    Collection.CookBook.Camp.Tiers.Add(build.Tier.Id, tier);
                                }

                                tier.Add(slot);
                            }
                        }
                    }
                }
                xmlParser.Close();
            }
            // Load map stuff
            if (!string.IsNullOrEmpty(mapXml))
            {
                // Map geometry is also set in code: 8 by 8 tiles of 256 units each.
                Collection.CookBook.Map.TileWidth = 256;
                Collection.CookBook.Map.TileHeight = 256;
                Collection.CookBook.Map.NumOfHorizontalTiles = 8;
                Collection.CookBook.Map.NumOfVerticalTiles = 8;
                Collection.CookBook.Map.Id = "map";
                Collection.CookBook.Map.FixedSlots.Clear();
                Collection.CookBook.Map.DynamicSlots.Clear();
                // Get xml ducoment
                var xml = new XmlDocument();
                // External resolution is switched off before the XML is loaded.
                xml.XmlResolver = null;
                xml.LoadXml(mapXml);
                // Get fixed slot nodes
                var fixedXmlNodes = xml.SelectNodes("//objectgroup[@name=\"fixedSlots\"]/object");
                // Get dynamic slots
                var dynamicXmlNodes = xml.SelectNodes("//objectgroup[@name=\"dynamicSlots\"]/object");
                // Create fixed slots
                foreach (XmlNode xmlSlot in fixedXmlNodes)
                {
                    var slot = new Slot();
                    // Unlike camp slots, every fixed-slot object is added whether it matches or
                    // not, so each takes an index in document order. Only a name that is an
                    // Explore gets an owner and a position; an unmatched slot keeps its default
                    // position and size. Example: if the first object names no explore, the second
                    // still gets SlotId 1.
                    slot.Id = xmlSlot.Attributes["name"].Value;
                    var currentCount = Collection.CookBook.Map.FixedSlots.Count;
                    Base body = null;
                    if (Collection.CookBook.Objects.TryGetValue(slot.Id, out body))
                    {
                        var explore = body as Explore;
                        if (explore != null)
                        {
                            explore.SlotId = currentCount;
                            slot.SlotId = currentCount;
                            slot.Owner = explore;
                            // Position
                            var x = 0f;
                            var y = 0f;
                            float.TryParse(xmlSlot.Attributes["x"].Value, out x);
                            float.TryParse(xmlSlot.Attributes["y"].Value, out y);
                            slot.PosX = x;
                            slot.PosY = -y;
                            slot.SizeX = 32;
                            slot.SizeY = 32;
                        }
                    }
                    Collection.CookBook.Map.FixedSlots.Add(currentCount, slot);
                }
                // Create dynamic slots
                foreach (XmlNode xmlSlot in dynamicXmlNodes)
                {
                    // Dynamic slots carry no id or owner, only a position and a 32 by 32 size, and
                    // they are numbered in document order.
                    var slot = new Slot();
                    var currentCount = Collection.CookBook.Map.DynamicSlots.Count;
                    slot.SlotId = currentCount;
                    var x = 0f;
                    var y = 0f;
                    float.TryParse(xmlSlot.Attributes["x"].Value, out x);
                    float.TryParse(xmlSlot.Attributes["y"].Value, out y);
                    slot.PosX = x;
                    slot.PosY = -y;
                    slot.SizeX = 32;
                    slot.SizeY = 32;
                    Collection.CookBook.Map.DynamicSlots.Add(currentCount, slot);
                }
            }

            // Seeds the WantAmounts of the new GameData from the freshly parsed wants before the
            // flag is cleared.
            SaveWantsToGameData(Collection.GameData);
            Collection.IsCreatingCookbok = false;
            UnityEngine.Debug.Log("Cookbook created!");
        }

        /// <summary>
        /// Merges an addendum produced by CreateAddendum into cookbook. Version fields and the
        /// override block are copied unconditionally. Objects and shop items replace existing
        /// entries with the same key, and keys the cookbook lacks are ignored, so an addendum can
        /// change content but never add it. The method returns without change when either argument
        /// is null.
        /// </summary>
        public void ApplyAddendum(CookBook addendum, CookBook cookbook)
        {
            if (addendum == null)
            {
                return;
            }

            if (cookbook == null)
            {
                return;
            }

            {
                cookbook.Tag = addendum.Tag;
                cookbook.Revision = addendum.Revision;
                cookbook.Version = addendum.Version;
                cookbook.VersionOverride = addendum.VersionOverride;
            }

            // Update objects
            {
                if (addendum.Objects != null)
                {
                    foreach (var pair in addendum.Objects)
                    {
                        Base target = null;
                        if (cookbook.Objects.TryGetValue(pair.Key, out target))
                        {
                            // An addendum forage whose gained item did not resolve at parse time
                            // inherits the item of the forage it replaces.
                            var targetForage = target as Forage;
                            if (targetForage != null)
                            {
                                var sourceForage = pair.Value as Forage;
                                if (sourceForage.ItemAmount.Item == null)
                                {
                                    sourceForage.ItemAmount.Item = targetForage.ItemAmount.Item;
                                }
                            }

                            cookbook.Objects.Remove(pair.Key);
                            cookbook.Objects.Add(pair.Key, pair.Value);

                            List<Base> targetGroup = null;
                            // In the group list the old instance is removed and the new one
                            // appended, so replaced objects move to the end of their group.
                            if (cookbook.Groups.TryGetValue(target.Group, out targetGroup))
                            {
                                targetGroup.Remove(target);
                                targetGroup.Add(pair.Value);
                            }
                        }
                    }
                }

                // Runs ReReferenceData with the cookbook as both source and target. References
                // held by other objects are then switched to the replacing instances by id.
                Collection.Factory.ReReferenceData(cookbook.Objects, cookbook.Objects);
            }
            // Update shop items
            {
                if (addendum.ShopItems != null)
                {
                    foreach (var pair in addendum.ShopItems)
                    {
                        ShopItem target = null;
                        // Shop items follow the same rule: only ids the cookbook already has are
                        // replaced.
                        if (cookbook.ShopItems.TryGetValue(pair.Key, out target))
                        {
                            cookbook.ShopItems.Remove(pair.Key);
                            cookbook.ShopItems.Add(pair.Key, pair.Value);
                        }
                    }
                }
            }
            // Apply script overrides
            {
                if (cookbook.VersionOverride != null)
                {
                    List<int> exploreClearingWants = null;
                    // With the steam-engine override off, the want create_story_steam_engine is
                    // removed from the explore_clearing trigger list. That list holds int keys
                    // into cookbook.Wants, so each key is looked up and its want's string Id
                    // compared. The reverse scan stops at the first match.
                    if (!cookbook.VersionOverride.UseSteamEngine && cookbook.Triggers.TryGetValue("explore_clearing", out exploreClearingWants))
                    {
                        for (int i = exploreClearingWants.Count - 1; i >= 0; i--)
                        {
                            var id = exploreClearingWants[i];
                            Want want = null;
                            if (cookbook.Wants.TryGetValue(id, out want))
                            {
                                if (want.Id == "create_story_steam_engine")
                                {
                                    exploreClearingWants.Remove(id);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Staging
        /// <summary>
        /// Starts a new game. It marks the session as new, builds a GameData over the cookbook's
        /// own dictionaries, stamps the cookbook version, applies the init block, enables the
        /// tutorial at index 0, and sets the Hourglass clock. It then replaces Collection.GameData
        /// with the result of SaveLoad.DeepClone and localizes that result. CreateCookBook has to
        /// have run first, since every value here comes from Collection.CookBook.
        /// </summary>
        public void CreateGameData()
        {
            // Upgrade checks IsNewGame and skips all save migration while it is set.
            Collection.IsNewGame = true;
            // Create new game data
            Collection.GameData = new GameData();
            Collection.GameData.Objects = Collection.CookBook.Objects;
            Collection.GameData.Groups = Collection.CookBook.Groups;

            // Set version
            Collection.GameData.CookBookVersion.Version = Collection.CookBook.Version;
            Collection.GameData.CookBookVersion.Revision = Collection.CookBook.Revision;
            Collection.GameData.CookBookVersion.Tag = Collection.CookBook.Tag;
            // Init start state
            Gain.IsNew = false;
            // Gain.IsNew is held false only while the init block captured by CreateCookBook is
            // applied, and set back to true for everything after it.
            Gain.Parse(Collection.CookBook.Init, null);
            Gain.IsNew = true;

            // Start playing tutorial by default
            Collection.Tutorial.Enabled = true;
            // Set tutorial index to 0 state
            Collection.Tutorial.Index = 0;

            // Apply world time data
            Hourglass.Offset = Collection.World.TimeOffset;
            Hourglass.Start = Collection.World.GameStart;

            // Create new save game
            Collection.GameData = Collection.SaveLoad.DeepClone<GameData>(Collection.GameData);

            this.Localize(Collection.GameData);
        }
        /// <summary>
        /// Migrates want state from older saves. Legacy want objects in GameData.Wants copy their
        /// amounts onto the matching cookbook wants. If WantAmounts has entries, wants newer than
        /// the save are reset, the saved amounts are loaded into the cookbook, checked against
        /// world progress, and generated wants are registered. SaveWantsToGameData then writes the
        /// result back. Finally the legacy Wants, Triggers and Recipes fields are cleared so they
        /// are not carried forward.
        /// </summary>
        void TransformWants()
        {
            //Transform wants
            if (Collection.GameData.Wants != null && Collection.GameData.Wants.Count > 0)
            {
                foreach (var want in Collection.GameData.Wants)
                {
                    if (want.Key == null)
                        continue;
                    var oldWant = want.Key;
                    // Find old want
                    var newWant = Collection.GetWant(oldWant.Id);
                    // A legacy want that has no cookbook counterpart is dropped. Only its current
                    // amount and unlimited flag are taken over.
                    if (newWant != null)
                    {
                        // Set new amount
                        newWant.Amount.RawCurrent = oldWant.Amount.Current;
                        newWant.Amount.Unlimited = oldWant.Amount.Unlimited;
                    }

                }
            }
            if (Collection.GameData.WantAmounts != null && Collection.GameData.WantAmounts.Count > 0)
            {
                foreach (var pair in Collection.CookBook.Wants)
                {
                    if (pair.Value == null)
                        continue;
                    var cbWant = pair.Value;

                    // A want counts as new when its Version is above the save's stored cookbook
                    // version, and its saved amount is then replaced. Example: with a save at
                    // version 45, a want of version 50 is reset to its cookbook Current, while a
                    // want with the default version 40 keeps its saved amount.
                    if (cbWant.Version > Collection.GameData.CookBookVersion.Version)
                    {
                        var amount = new Amount();
                        amount.Max = cbWant.Amount.Current;
                        amount.RawCurrent = cbWant.Amount.Current;
                        amount.Unlimited = cbWant.Amount.Unlimited;

                        // Present entries are overwritten and missing ones added, so the result is
                        // the same either way.
                        if (!Collection.GameData.WantAmounts.ContainsKey(cbWant.Id))
                        {
                            Collection.GameData.WantAmounts.Add(cbWant.Id, amount);
                        }
                        else
                        {
                            Collection.GameData.WantAmounts[cbWant.Id] = amount;
                        }
                    }
                }

                // Amounts are loaded into the cookbook before ValidateWants rewrites them from
                // world state, and generated wants are registered last.
                LoadWantsToCookbook(Collection.GameData);
                ValidateWants();
                RegisterGeneratedWants();
            }

            // Update want datas
            SaveWantsToGameData(Collection.GameData);


            // Clean up
            Collection.GameData.Wants = null;
            Collection.GameData.Triggers = null;
            Collection.GameData.Recipes = null;

        }
        /// <summary>
        /// Converts objects of a loaded save to the current content model. It walks a snapshot of
        /// keys backwards and, for each object, strips stories from finished builds and forages,
        /// rebinds slot owners, and removes wants, recipes, stories and shop items found in
        /// Objects. It also drops generated medicine and pill builds, cleans up non-generated
        /// objects the cookbook no longer has, and swaps some explores to newer classes. World.Map
        /// and World.Camp are set to null only after the loop, because the friend-explore branch
        /// reads World.Map.
        /// </summary>
        void TransformObjects()
        {
            // Keys are copied to a list first, because RemoveObject and AddObject change the
            // dictionary during the loop.
            var cookbookKeys = Collection.GameData.Objects.Keys.ToList();

            for (int j = cookbookKeys.Count - 1; j >= 0; j--)
            {
                var key = cookbookKeys[j];
                var body = Collection.GetObject(key);
                var location = body as Location;

                if (location != null && location.Stories != null && location.Stories.Count > 0)
                {
                    var build = body as Build;
                    var forage = body as Forage;
                    if (build != null || forage != null)
                    {
                        if (location.Amount != null && location.Amount.IsFull())
                        {

                            // Stories on a finished build or forage are removed, walking from the
                            // end so that removals do not shift entries not yet visited.
                            // forage_adams_medicine keeps its stories.
                            if (location.Id != "forage_adams_medicine")
                            {
                                for (int i = location.Stories.Count - 1; i >= 0; i--)
                                {
                                    var story = location.Stories[i];
                                    location.RemoveStory(story);
                                }
                            }
                        }
                    }
                }

                // A bindable object looks up its slot by owner id and sets itself as that slot's
                // owner again, so the slot points at this instance.
                if (body is IBindable)
                {
                    var b = body as IBindable;
                    var slot = b.GetSlotByOwnerId();
                    slot.SetOwner(b);
                }

                // These four types are removed from Objects outright, and nothing else in this
                // pass touches them.
                if (body is Want)
                {
                    Collection.RemoveObject(body);
                }
                else if (body is Recipe)
                {
                    // Recipes are useless atm
                    Collection.RemoveObject(body);
                }
                else if (body is Story)
                {
                    // Stories are useless atm 
                    Collection.RemoveObject(body);
                }
                else if (body is ShopItem)
                {
                    // Storeitems are useless atm 
                    Collection.RemoveObject(body);
                }
                else
                {
                    // A generated build whose Generated text equals the name of HealType.Medicine
                    // or HealType.Pill is removed. If it is working, its assignment is cancelled
                    // first.
                    if (body is Build && !string.IsNullOrEmpty(body.Generated))
                    {
                        // Generated items should be removed if the condition was not meat
                        // Next cookbook it will be 
                        var build = body as Build;
                        var generatedCondition = BuffHelper.HealType.Medicine;
                        if (build.Generated == generatedCondition.ToString() && body is Build)
                        {
                            var medicine = body as Build;
                            if (medicine.IsBusyWorking())
                            {
                                Work.Cancel(medicine.Assignment);
                            }
                            Collection.RemoveObject(body);
                        }


                        generatedCondition = BuffHelper.HealType.Pill;
                        if (build.Generated == generatedCondition.ToString() && body is Build)
                        {
                            var pill = body as Build;
                            if (pill.IsBusyWorking())
                            {
                                Work.Cancel(pill.Assignment);
                            }
                            Collection.RemoveObject(body);
                        }
                    }

                    // A non-generated object whose key is missing from CookBook.Objects is handed
                    // to Collection.CleanupObject. The class swaps below run for objects the
                    // cookbook still knows and for generated ones.
                    if (body != null && string.IsNullOrEmpty(body.Generated) && Collection.CookBook.Objects != null && !string.IsNullOrEmpty(key) && !Collection.CookBook.Objects.ContainsKey(key))
                    {
                        Collection.CleanupObject(body);
                    }
                    else
                    {
                        if (body.GetType() == typeof(FriendExplore))
                        {
                            var friendExplore = body as FriendExplore;


                            // A friend explore with no slot but with a legacy slot is moved to a
                            // free map slot within 150 units of the old one. When none is free, it
                            // stays without a slot. The legacy links are cleared on both sides
                            // either way, so this branch runs at most once per save.
                            if (!friendExplore.HasSlot() && friendExplore._LegacySlot != null)
                            {

                                var slots = SlotExtension.GetFreeSlotsAroundTarget(Collection.CookBook.Map, friendExplore._LegacySlot, 150.0f);

                                if (slots.Count > 0)
                                {
                                    // Pick a random slot
                                    var random = UnityEngine.Random.Range(0, slots.Count);
                                    // Random.Range with int arguments excludes the upper bound, so
                                    // the index always falls inside the list.
                                    var slot = slots[random];
                                    slot.SetOwner(friendExplore);
                                }

                                friendExplore._LegacySlot._LegacyExplore = null;
                                friendExplore._LegacySlot = null;
                            }
                        }

                        // An explore_pirates object of the wrong class is replaced by the
                        // cookbook's PirateExplore instance. That instance takes the saved
                        // discover cost, id and slot; no other progress of the saved object is
                        // copied to it.
                        if (!string.IsNullOrEmpty(body.Id) && body.Id == "explore_pirates" && body.GetType() != typeof(PirateExplore))
                        {
                            Base piratesBase = null;
                            if (Collection.CookBook.Objects.TryGetValue("explore_pirates", out piratesBase))
                            {
                                var source = body as Explore;
                                var target = piratesBase as PirateExplore;
                                Collection.RemoveObject(source);
                                target.Discover.Cost = source.Discover.Cost;
                                target.Id = source.Id;
                                target.SlotId = source.SlotId;
                                Collection.AddObject(target);
                            }
                        }
                        else if (body is Explore && !string.IsNullOrEmpty(body.Generated) && body.GetType() == typeof(Explore))
                        {
                            // A generated plain Explore is rebuilt as a FriendExplore. Progress,
                            // costs, display data and memory move to the new object. Its
                            // assignment and stories are re-pointed at it, and Generated is set to
                            // friend.
                            var explore = body as Explore;
                            var container = new FriendExplore();
                            container.Type = explore.Type;
                            container.Id = explore.Id;
                            container.Group = "explore";
                            container.Discover = explore.Discover;
                            container.Search = explore.Search;
                            container.Amount = explore.Amount;

                            if (explore.Assignment != null)
                            {
                                explore.Assignment.Location = container;
                                container.Assignment = explore.Assignment;
                            }

                            if (explore.Stories != null && explore.Stories.Count > 0)
                            {
                                foreach (var story in explore.Stories)
                                {
                                    story.Location = container;
                                }

                                container.Stories = explore.Stories;
                            }

                            container.Cost = explore.Cost;
                            container.DescriptionInfo = explore.DescriptionInfo;
                            container.IconInfo = explore.IconInfo;
                            container.CreationTime = explore.CreationTime;
                            container.Generated = "friend";
                            container.IsNew = explore.IsNew;
                            container.Lock = explore.Lock;
                            container.Memory = explore.Memory;
                            container.UseCount = explore.UseCount;
                            // SlotId -1 is set only while the legacy World.Map still exists, which
                            // is the case until the end of this method.
                            if (Collection.World.Map != null)
                            {
                                container.SlotId = -1;
                            }

                            Collection.RemoveObject(explore);
                            Collection.AddObject(container);
                        }
                        else if (body is Food || body is Buff || body is Tool)
                        {
                            // Food, buffs and tools lose their separate consume object, whose id
                            // is consume_ followed by the item id. Example: an item tool_axe
                            // removes consume_tool_axe.
                            var consume = Collection.GetObject<Consume>("consume_" + body.Id);
                            if (consume != null)
                            {
                                Collection.RemoveObject(consume);
                            }
                        }
                    }
                }
            }

            Collection.World.Map = null;
            Collection.World.Camp = null;
        }
        /// <summary>
        /// Removes every object with an empty Id from GameData.Objects and from each group list.
        /// After AfterDeserialize, these are the non-generated objects whose keys no longer exist
        /// in the cookbook, since only matching keys get their Id back. Upgrade runs this first, so
        /// later steps never see such objects.
        /// </summary>
        void CleanupContent()
        {
            Base thisBase = null;
            // Remove objects
            var cookbookKeys = Collection.GameData.Objects.Keys.ToList();

            foreach (var cbKey in cookbookKeys)
            {
                if (Collection.GameData.Objects.TryGetValue(cbKey, out thisBase))
                {
                    if (string.IsNullOrEmpty(thisBase.Id))
                    {
                        Collection.GameData.Objects.Remove(cbKey);
                    }
                }
            }
            // Remove groups
            foreach (var group in Collection.GameData.Groups)
            {
                var core = group.Value;
                for (int i = core.Count - 1; i >= 0; i--)
                {
                    // Group lists are walked backwards so that RemoveAt does not skip the entry
                    // after a removed one.
                    thisBase = core[i];
                    if (string.IsNullOrEmpty(thisBase.Id))
                    {
                        core.RemoveAt(i);
                    }
                }
            }
        }
        /// <summary>
        /// Adds to the save every cookbook object whose key the save lacks, so content introduced
        /// after the save was made appears in it. It then settles the legacy garden data. When no
        /// stored garden save exists, one is created holding the legacy level id; when one exists,
        /// the legacy copy is discarded. Either way the legacy field ends null.
        /// </summary>
        void UpdateContent()
        {
            // Case: New content added and old game data will not copy new content from cookbook
            var cookbookKeys = Collection.CookBook.Objects.Keys.ToList();
            foreach (var cbKey in cookbookKeys)
            {
                if (!Collection.GameData.Objects.ContainsKey(cbKey))
                {
                    Base item = null;
                    if (Collection.CookBook.Objects.TryGetValue(cbKey, out item))
                    {
                        Collection.AddObject(item);
                    }
                }
            }

            /* Case: Garden save gets trimmed. Due to change from MonoBehaviour to Json
              Data loss between garden instances (left at loading screen, app close, etc...)
            */
            string value = Collection.LoadGardenData("garden");

            if (Collection.GameData._LegacyGardenData != null && string.IsNullOrEmpty(value))
            {
                // Generate a save
                var g = new VelmeRel.Game.Garden.GardenSaveGame();
                g.levelId = Collection.GameData._LegacyGardenData.LevelId;
                // The new garden save holds only the level id; all its other fields keep their
                // defaults.
                Collection.SaveGardenData("garden", g.ToJson());
                Collection.GameData._LegacyGardenData = null;
            }
            else if (Collection.GameData._LegacyGardenData != null && !string.IsNullOrEmpty(value))
            {
                // Remvoe legacy save
                Collection.GameData._LegacyGardenData = null;
            }
        }
        /// <summary>
        /// For saves that existed before this session, the tutorial is switched off, its index set
        /// to 1000, and any running tutorial is cancelled.
        /// </summary>
        void CancelTutorialOnUpgrade()
        {
            if (!Collection.IsNewGame)
            {
                Collection.Tutorial.Enabled = false;
                Collection.Tutorial.Index = 1000;
                DriftwoodIsland.Game.Tutorial.Cancel(true);
            }
        }
        /// <summary>
        /// Sets world feature flags that a save may lack, based on how far certain explores have
        /// progressed. Each flag is only ever turned on here, never off. The usual test is that the
        /// discover phase is full, or that it has started and the explore's own amount has passed a
        /// threshold. UseGarden is not set here; a full meadow discover creates the garden unlock
        /// story instead.
        /// </summary>
        void UnlockMissingWorldStates()
        {
            if (!Collection.World.UseNewBuyerPack)
            {
                var explore = Collection.GetObject<Explore>("explore_ridge");
                if (explore != null)
                {
                    if (explore.Discover.Amount.IsFull() ||
                       (!explore.Discover.Amount.IsEmpty() && explore.Amount.IsFull()))
                    {
                        Collection.World.UseNewBuyerPack = true;
                    }
                }
            }
            if (!Collection.World.UseParts)
            {
                var explore = Collection.GetObject<Explore>("explore_meadow");
                if (explore != null)
                {
                    // Thresholds on explore progress are 0.1 of meadow for parts, 0.7 of ridge for
                    // package, 0.8 of palms for heal and 0.3 of cavern for pearls. Example: meadow
                    // discover started and progress at 0.1 turns on UseParts.
                    if (explore.Discover.Amount.IsFull() ||
                       (!explore.Discover.Amount.IsEmpty() && explore.Amount.Progress() >= 0.1f))
                    {
                        Collection.World.UseParts = true;
                    }
                }
            }
            if (!Collection.World.UsePackage)
            {
                var explore = Collection.GetObject<Explore>("explore_ridge");
                if (explore != null)
                {
                    if (explore.Discover.Amount.IsFull() ||
                       (!explore.Discover.Amount.IsEmpty() && explore.Amount.Progress() >= 0.7f))
                    {
                        Collection.World.UsePackage = true;
                    }
                }
            }
            if (!Collection.World.UseHeal)
            {
                var explore = Collection.GetObject<Explore>("explore_palms");
                if (explore != null)
                {
                    if (explore.Discover.Amount.IsFull() ||
                       (!explore.Discover.Amount.IsEmpty() && explore.Amount.Progress() >= 0.80f))
                    {
                        Collection.World.UseHeal = true;
                    }
                }
            }
            if (!Collection.World.UsePearls)
            {
                var explore = Collection.GetObject<Explore>("explore_cavern");
                if (explore != null)
                {
                    if (explore.Discover.Amount.IsFull() ||
                       (!explore.Discover.Amount.IsEmpty() && explore.Amount.Progress() >= 0.30f))
                    {
                        Collection.World.UsePearls = true;
                    }
                }
            }
            if (!Collection.World.UseGarden)
            {
                var explore = Collection.GetObject<Explore>("explore_meadow");
                if (explore != null)
                {
                    if (explore.Discover.Amount.IsFull())
                    {
                        StoryManager.CreateStory("story_tinker_garden_unlock", explore);
                    }
                }
            }
        }
        /// <summary>
        /// Reconnects the objects in target with the definitions in update. For explores, builds,
        /// labors, forages and tools, it copies current static values from the same-id object in
        /// update while keeping player progress. Every item reference (costs, parts, gains,
        /// equipment, modifiers) is swapped through ReReferenceItem for target's instance with the
        /// same id. Upgrade passes the cookbook as update and the save as target; ApplyAddendum
        /// passes the cookbook as both.
        /// </summary>
        void ReReferenceData(Dictionary<string, Base> update, Dictionary<string, Base> target)
        {
            // Perform re-references with the updated objects
            var keys = target.Values.ToList();
            // The values are snapshotted into a list and walked from the end; the dictionary
            // itself is not changed in this loop.
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                // Enitites
                var item = keys[i];
                var location = item as Location;
                if (location != null)
                {
                    if (location.Assignment != null)
                    {
                        // Every location that has an assignment goes through Work.Verify.
                        Work.Verify(location.Assignment);
                    }
                }

                // Explore
                var explore = item as Explore;
                if (explore != null)
                {
                    // Change type if needed
                    {
                        // Type is reset from the runtime class, so it always matches the class
                        // even if the stored value differs.
                        if (explore is HuntExplore)
                        {
                            explore.Type = ExploreType.Hunt;
                        }
                        else if (explore is PirateExplore)
                        {
                            explore.Type = ExploreType.Pirates;
                        }
                        else if (explore is FriendExplore)
                        {
                            explore.Type = ExploreType.Friend;
                        }
                        else
                        {
                            explore.Type = ExploreType.Default;
                        }
                    }

                    // Update values from cookbook
                    {
                        // Cookbook values are taken only when the explore or its discover is
                        // sealed. Discover duration is always refreshed, but its cost only while
                        // the discover amount is empty, so a started discover keeps its price. A
                        // discover missing from update removes the saved one.
                        if (explore.IsSealed() || explore.Discover.IsSealed())
                        {
                            Base cookbookExplore = null;
                            update.TryGetValue(explore.Id, out cookbookExplore);
                            if (cookbookExplore != null)
                            {
                                var therOtherExplore = cookbookExplore as Explore;
                                if (therOtherExplore != null)
                                {
                                    if (therOtherExplore.Discover != null)
                                    {
                                        explore.Discover.Duration = therOtherExplore.Discover.Duration;
                                        if (explore.Discover.Amount.IsEmpty())
                                        {
                                            explore.Discover.Cost = therOtherExplore.Discover.Cost;
                                        }
                                    }
                                    else
                                    {
                                        explore.Discover = null;
                                    }
                                    // Search values are refreshed only when the search itself is
                                    // sealed. If update has no search, the saved one is removed.
                                    if (explore.Search.IsSealed())
                                    {

                                        if (therOtherExplore.Search != null)
                                        {
                                            explore.Search.Duration = therOtherExplore.Search.Duration;
                                            explore.Search.Cost = therOtherExplore.Search.Cost;
                                        }
                                        else
                                        {
                                            explore.Search = null;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Cost
                    if (explore.Search != null)
                    {
                        if (explore.Search.Cost != null)
                        {
                            explore.Search.Cost.ForEach(delegate (ItemAmount cost)
                            {
                                cost.Item = ReReferenceItem(target, cost.Item);
                            });
                        }
                        if (explore.Search.Parts != null)
                        {
                            explore.Search.Parts.ForEach(delegate (ItemAmount cost)
                            {
                                cost.Item = ReReferenceItem(target, cost.Item);
                            });
                        }
                    }
                    // Discover
                    if (explore.Discover != null)
                    {
                        if (explore.Discover.Cost != null)
                        {
                            explore.Discover.Cost.ForEach(delegate (ItemAmount cost)
                            {
                                cost.Item = ReReferenceItem(target, cost.Item);
                            });
                        }
                    }

                    // Amount and Duration always mirror the discover phase, the same link the
                    // Create methods set up.
                    if (explore.Discover != null)
                    {
                        explore.Amount = explore.Discover.Amount;
                        explore.Duration = explore.Discover.Duration;
                    }

                    // Cost points at whichever phase is active, and only while that phase has not
                    // started; a started phase keeps the cost it began with.
                    if (explore.IsDiscover())
                    {
                        if (explore.Discover.Amount.IsEmpty())
                        {
                            explore.Cost = explore.Discover.Cost;
                        }
                    }
                    else if (explore.IsSearch())
                    {
                        if (explore.Search.Amount.IsEmpty())
                        {
                            explore.Cost = explore.Search.Cost;
                        }
                    }
                }
                // Items
                var build = item as Build;
                if (build != null)
                {
                    // Synchronise with cookbook
                    Base cookbookBuild = null;
                    update.TryGetValue(build.Id, out cookbookBuild);

                    Build data = null;
                    if (cookbookBuild != null)
                    {
                        data = cookbookBuild as Build;
                    }

                    // A same-id build in update supplies tier and display data, and its Amount and
                    // Duration replace the saved ones. Player progress is carried over as a
                    // fraction. Example: a saved 3 of 4 (0.75) into a cookbook max of 8 gives 6. A
                    // full saved build stays full.
                    if (data != null)
                    {
                        build.Tier = data.Tier;
                        build.DescriptionInfo = data.DescriptionInfo;
                        build.IconInfo = data.IconInfo;

                        // Fix state
                        if (build.Amount.IsFull())
                        {
                            data.Amount.ChangeToFull();
                        }
                        else
                        {
                            data.Amount.RawCurrent = (data.Amount.Max * build.Amount.Progress());
                        }

                        build.Duration = data.Duration;
                        // From here on, build.Amount is the same object as data.Amount.
                        build.Amount = data.Amount;

                        // Synchronise

                        if (build.IsSealed())
                        {
                            // A sealed build simply takes the cookbook cost and parts.
                            build.Cost = data.Cost;
                            build.Parts = data.Parts;
                        }
                        else
                        {
                            // For an unsealed build, whether it was paid is recorded before the
                            // cost lists are swapped. If it was paid, every new cost and part is
                            // marked full so the new lists show as paid.
                            var payed = build.IsPayed();
                            build.Cost = data.Cost;
                            build.Parts = data.Parts;

                            if (payed)
                            {
                                if (build.Cost != null)
                                {
                                    build.Cost.ForEach((cost) => { cost.ChangeToFull(); });
                                }
                                if (build.Parts != null)
                                {
                                    build.Parts.ForEach((part) => { part.ChangeToFull(); });
                                }
                            }
                        }
                    }
                    // Replace
                    if (build.Cost != null)
                    {
                        // Cost entries whose item did not resolve are dropped before rebinding. A
                        // cost in resource_essence is swapped for a random resource at half the
                        // amount, rounded down: 7 becomes 3.
                        build.Cost = build.Cost.FindAll((x) => x.Item != null).ToList();
                        build.Cost.ForEach(delegate (ItemAmount cost)
                        {
                            cost.Item = ReReferenceItem(target, cost.Item);

                            if (cost.Item.Id == "resource_essence")
                            {
                                cost.Item = BuffHelper.GetRandomResource();
                                cost.RawCurrent = Mathf.Floor(cost.RawCurrent / 2);
                            }
                        });

                    }

                    if (build.Parts != null)
                    {
                        // Parts are kept only if both their item and that item's Amount are set.
                        build.Parts = build.Parts.FindAll((x) => x.Item != null && x.Item.Amount != null).ToList();
                        build.Parts.ForEach(delegate (ItemAmount part)
                        {
                            part.Item = this.ReReferenceItem(target, part.Item);
                        });
                    }
                }
                // Labors
                var labor = item as Labor;
                if (labor != null)
                {
                    Base laborBase = null;
                    Labor refLabor = null;

                    // A labor takes its type and level from update, and any type other than Normal
                    // loses its item modifier.
                    if (update.TryGetValue(labor.Id, out laborBase))
                    {
                        refLabor = laborBase as Labor;
                        if (refLabor != null)
                        {
                            labor.Type = refLabor.Type;
                            labor.Level = refLabor.Level;

                            // Make sure the amount of items per task does not goes below base required tasks
                            if (labor.Type != LaborType.Normal)
                            {
                                labor.ItemModifier = null;
                            }
                        }
                    }

                    if (labor.ItemModifier != null)
                    {
                        labor.ItemModifier.Item = ReReferenceItem(target, labor.ItemModifier.Item);
                    }
                }

                var forage = item as Forage;
                if (forage != null)
                {
                    Base base1 = null;
                    update.TryGetValue(forage.Id, out base1);
                    var refItem = base1 as Forage;

                    // A forage with no gained item takes the item from the same-id forage in
                    // update.
                    if (forage.ItemAmount != null)
                    {
                        if (forage.ItemAmount.Item != null)
                        {
                            forage.ItemAmount.Item = ReReferenceItem(target, forage.ItemAmount.Item);
                        }
                        else
                        {
                            forage.ItemAmount.Item = ReReferenceItem(target, refItem.ItemAmount.Item);
                        }
                    }
                }

                // Equipable
                var person = item as Person;
                if (person != null)
                {
                    // Hat and tool are rebound only when they carry an id. Unnamed equipment, such
                    // as the placeholders CreateMech creates, is left as it is.
                    if (person.Equipment != null)
                    {
                        // Don't reference basic tool or hats
                        if (person.Equipment.Hat != null && !string.IsNullOrEmpty(person.Equipment.Hat.Id))
                        {
                            person.Equipment.Hat = (Hat)ReReferenceItem(target, person.Equipment.Hat);
                        }

                        if (person.Equipment.Tool != null && !string.IsNullOrEmpty(person.Equipment.Tool.Id))
                        {
                            person.Equipment.Tool = (Tool)ReReferenceItem(target, person.Equipment.Tool);
                        }
                    }
                }

                var tool = item as Tool;
                if (tool != null)
                {
                    Base value = null;

                    // A tool takes only its Layout from update.
                    if (update.TryGetValue(tool.Id, out value))
                    {
                        Tool source = value as Tool;
                        if (source != null)
                        {
                            tool.Layout = source.Layout;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Repairs unlock chains a save may have missed. A full discover on ruins unlocks garden,
        /// bramble unlocks reef, and refuge, tested on its own discover state, unlocks hideout and
        /// shallows. Three other conditions create a story on the earlier explore instead of
        /// unlocking directly: strand for the shop, shore for the fish race, and swamp past 0.79
        /// discover progress for the tangle.
        /// </summary>
        void UnlockMissingContent()
        {
            var explore = Collection.GetObject<Explore>("explore_ruins");
            var explore2 = Collection.GetObject<Explore>("explore_garden");
            if (explore != null && explore2 != null && explore2.Discover.IsLocked() && explore.Discover.Amount.IsFull())
            {
                explore2.Discover.Unlock();
                explore2.Unlock();
            }
            var explore3 = Collection.GetObject<Explore>("explore_bramble");
            var explore4 = Collection.GetObject<Explore>("explore_reef");
            if (explore3 != null && explore4 != null && explore4.Discover.IsLocked() && explore3.Discover.Amount.IsFull())
            {
                explore4.Discover.Unlock();
                explore4.Unlock();
            }
            var explore5 = Collection.GetObject<Explore>("explore_refuge");
            var explore6 = Collection.GetObject<Explore>("explore_hideout");
            var explore7 = Collection.GetObject<Explore>("explore_shallows");
            if (explore5 != null && explore6 != null && explore7 != null && explore5.Discover.IsLocked() && explore5.Discover.Amount.IsFull())
            {
                explore6.Discover.Unlock();
                explore6.Unlock();
                explore7.Discover.Unlock();
                explore7.Unlock();
            }

            var explore8 = Collection.GetObject<Explore>("explore_strand");
            var explore9 = Collection.GetObject<Explore>("explore_shop");
            if (explore8 != null && explore9 != null &&
                    explore8.Discover.Amount.IsFull() && explore9.IsLocked())
            {
                StoryManager.CreateStory("story_shop_intro", explore8);
            }


            var explore10 = Collection.GetObject<Explore>("explore_shore");
            var explore11 = Collection.GetObject<Explore>("explore_fish_race");

            if (explore10 != null && explore11 != null &&
                   explore10.Discover.Amount.IsFull() && explore11.IsLocked())
            {
                StoryManager.CreateStory("story_fish_race_intro", explore10);
            }

            var explore12 = Collection.GetObject<Explore>("explore_swamp");
            var explore13 = Collection.GetObject<Explore>("explore_tangle");

            if (explore13 != null && explore13.Discover != null && explore13.IsLocked())
            {
                if (explore12 != null && explore12.Discover != null && explore12.Discover.Amount.Progress() > 0.79f)
                {
                    StoryManager.CreateStory("story_tangle_unlock", explore12);
                }
            }
        }
        /// <summary>
        /// Reapplies the lasting duration and cost bonuses of three completed buildings to a loaded
        /// save. Each value is computed from the cookbook value, not the saved one, so repeated
        /// upgrades do not stack the bonus. A full build_lighthouse cuts explore countdowns, a full
        /// build_reactor cuts build countdowns, and a full build_pyramid lowers build cost maxima.
        /// </summary>
        void FixSpecialBuildingBuffs()
        {
            // Lighthouse
            var lighthouse = Collection.GetObject<Build>("build_lighthouse");

            if (lighthouse != null && lighthouse.Amount.IsFull())
            {
                var explores = Collection.GetGroup<Explore>("explore", true);
                // DurationModifier is used here only to hold the percentage; 1 + PercentMax gives
                // a factor of 0.85.
                var modifier = new DurationModifier();
                modifier.PercentMax = -0.15f;
                // Apply to explores
                for (int i = 0; i < explores.Count; i++)
                {
                    var explore = explores[i];
                    if (explore == null)
                        continue;
                    Base exploreBase = null;
                    if (Collection.CookBook.Objects.TryGetValue(explore.Id, out exploreBase))
                    {
                        var newExplore = exploreBase as Explore;
                        var duration = TimeSpan.Zero;
                        if (explore.Discover != null && explore.Discover.Duration != null &&
                            newExplore.Discover != null && newExplore.Discover.Duration != null)
                        {
                            // Ignore cases where timer has drastically changed already (maintain progression)
                            if (explore.Discover.Duration.Countdown() < newExplore.Discover.Duration.Countdown())
                            {
                                // This continue moves on to the next explore, so its search
                                // duration is not adjusted either.
                                continue;
                            }
                            // Example: a cookbook countdown of 10 minutes becomes 8.5 minutes,
                            // with a floor of one second. An explore whose saved countdown is
                            // already below the cookbook value was skipped just above, so a second
                            // run does not shorten it again.
                            duration = TimeSpan.FromTicks((long)(newExplore.Discover.Duration.Countdown().Ticks * (1 + modifier.PercentMax)));
                            if (duration.TotalSeconds < 1)
                            {
                                duration = TimeSpan.FromSeconds(1);
                            }
                            explore.Discover.Duration.Countdown(duration);
                        }
                        if (explore.Search != null && explore.Search.Duration != null &&
                            newExplore.Search != null && newExplore.Search.Duration != null)
                        {
                            // Ignore cases where timer has drastically changed already (maintain progression)
                            if (explore.Search.Duration.Countdown() < newExplore.Search.Duration.Countdown())
                            {
                                continue;
                            }
                            duration = TimeSpan.FromTicks((long)(newExplore.Search.Duration.Countdown().Ticks * (1 + modifier.PercentMax)));
                            if (duration.TotalSeconds < 1)
                            {
                                duration = TimeSpan.FromSeconds(1);
                            }
                            explore.Search.Duration.Countdown(duration);
                        }
                    }
                }
            }

            // Reactor
            var reactor = Collection.GetObject<Build>("build_reactor");
            if (reactor != null && reactor.Amount.IsFull())
            {
                var modifier = new DurationModifier();
                modifier.PercentMax = -0.20f;
                var builds = Collection.GetGroup<Build>("build", true);
                // Apply to builds
                for (int i = 0; i < builds.Count; i++)
                {
                    var build = builds[i];
                    if (build == null)
                        continue;
                    Base buildBase = null;
                    if (Collection.CookBook.Objects.TryGetValue(build.Id, out buildBase))
                    {
                        var newBuild = buildBase as Build;
                        // Ignore cases where timer has drastically changed already (maintain progression)
                        if (build.Duration.Countdown() < newBuild.Duration.Countdown())
                        {
                            continue;
                        }
                        // Example: a 10 minute cookbook countdown becomes 8 minutes. Unlike the
                        // explore case, there is no one-second floor.
                        var min = TimeSpan.FromTicks((long)(newBuild.Duration.Countdown().Ticks * (1 + modifier.PercentMax)));
                        build.Duration.Countdown(min);
                    }
                }
            }

            // Pyramd
            var pyramid = Collection.GetObject<Build>("build_pyramid");

            if (pyramid != null && pyramid.Amount.IsFull())
            {
                var builds = Collection.GetGroup<Build>("build", true);
                // Apply to builds
                for (int i = 0; i < builds.Count; i++)
                {
                    var build = builds[i];
                    if (build == null)
                        continue;
                    Base buildBase = null;
                    if (Collection.CookBook.Objects.TryGetValue(build.Id, out buildBase))
                    {
                        var newBuild = buildBase as Build;

                        if (build.Cost == null)
                            continue;
                        if (newBuild.Cost == null)
                            continue;
                        // Costs are scaled only when both lists have the same length, pairing
                        // entries by index. A cookbook cost of 100 becomes a max of 90.
                        if (build.Cost.Count == newBuild.Cost.Count)
                        {
                            for (int j = 0; j < build.Cost.Count; j++)
                            {
                                build.Cost[j].Max = newBuild.Cost[j].Max * 0.9f;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Repairs people in a loaded save. It locks empty mechs, takes people out of invalid work,
        /// unlocks healing people, and raises energy and skills to the cookbook baseline plus
        /// upgrades. It then applies several per-character repairs by id. Generated people skip the
        /// baseline updates. Upgrade runs this method twice, once before and once after
        /// WantManager.CleanUpWants.
        /// </summary>
        void FixPeople()
        {
            // Skill
            var skillModifiers = Collection.FindSkillUpgrades();
            var people = Collection.GetGroup<Person>("person", true);
            var energyModifier = Collection.FindEnergyUpgrades();
            foreach (var person in people)
            {
                // Old Mech cleanup
                if (person is Mech && !person.IsLocked())
                {
                    var mech = person as Mech;
                    mech.Calculate();
                    // An unlocked mech whose recalculated maximum skill is about zero is locked.
                    if (Mathf.Approximately(person.MaxSkill(), 0))
                    {
                        person.Lock();
                    }
                }

                // Heal person that are healign if upgrading
                if (person.IsBusy() && !Work.Verify(person))
                {
                    // A busy person whose assignment no longer verifies is taken out of its
                    // location.
                    Work.Remove(person.Assignment.Location, person);
                }

                if (person.IsHealing())
                {
                    person.Unlock();
                }

                // Fix people
                if (person.Energy.Max < 10)
                {
                    // Energy Max has a floor of 10.
                    person.Energy.Max = 10;
                }

                if (!person.IsSealed() && person.IsLocked())
                {
                    // Did not get unlocked
                    if (person.Id != "person_weak_adam")
                    {
                        // A locked, unsealed person other than person_weak_adam, and not a mech,
                        // is unlocked when its energy ratio lies strictly between 0.84 and 0.87.
                        // Example: 17 of 20 gives 0.85 and unlocks.
                        var lockedPerc = Mathf.Approximately(person.Energy.Current, 0) ? 0 : person.Energy.Current / person.Energy.Max;
                        // Fix unlocking prop for siblings
                        // Hardcoded sibling override to reduce mis-sibling propt
                        if (!(person is Mech) && (lockedPerc > 0.84f && lockedPerc < 0.87f))
                        {
                            person.Unlock();
                        }
                    }
                }

                // Generated people stop here; everything below compares against the cookbook entry
                // with the same id.
                if (!string.IsNullOrEmpty(person.Generated))
                    continue;

                // Remove if upgrade is depleting energy - Should no longer happen
                if (person.IsBusy() && !Work.Verify(person))
                {
                    // For non-generated people, an assignment that still fails Work.Verify is
                    // cancelled.
                    Work.Cancel(person.Assignment);
                }

                var body = (Base)null;
                if (!string.IsNullOrEmpty(person.Id))
                {
                    Collection.CookBook.Objects.TryGetValue(person.Id, out body);
                }
                Person cookbookPerson = body as Person;

                if (cookbookPerson != null)
                {
                    // Update energy
                    if (person.Energy.Max < cookbookPerson.Energy.Max + energyModifier.Max)
                    {
                        // Energy Max is raised to the cookbook value plus the energy upgrade while
                        // keeping the same fill ratio: 5 of 10 raised to a max of 14 becomes 7. A
                        // larger saved Max is left alone.
                        var diff = person.Energy.Progress();
                        person.Energy.Max = cookbookPerson.Energy.Max + energyModifier.Max;
                        person.Energy.RawCurrent = person.Energy.Max * diff;
                    }

                    // Update all new skills
                    foreach (var skill in person.Skills)
                    {
                        // Only skill types that have an upgrade modifier and a non-zero cookbook
                        // maximum are touched. Max is raised to cookbook plus modifier and is
                        // never lowered.
                        var cbSkill = cookbookPerson.FindSkill(skill.Type);
                        SkillModifier modifier = null;
                        if (skillModifiers.TryGetValue(skill.Type, out modifier))
                        {
                            if (cbSkill != null && !Mathf.Approximately(cbSkill.Max, 0))
                            {
                                if (skill.Max < cbSkill.Max + modifier.Max)
                                {
                                    skill.Max = cbSkill.Max + modifier.Max;
                                }

                                // Apply skill
                                var curSkill = skill.RawCurrent;
                                // curSkill starts from the stored value. It adds the current
                                // returned by Remove() on each tool and hat modifier of this skill
                                // type, for equipment the person can use.
                                if (person.Equipment != null)
                                {
                                    if (person.Equipment.CanEquipTool && person.Equipment.Tool != null)
                                    {
                                        foreach (var o in person.Equipment.Tool.SkillModifiers)
                                        {
                                            if (o.Type == skill.Type)
                                            {
                                                if (!Mathf.Approximately(cbSkill.Max, 0))
                                                    curSkill += o.Remove().current;
                                            }
                                        }
                                    }
                                    if (person.Equipment.CanEquipHat && person.Equipment.Hat != null)
                                    {
                                        foreach (var o in person.Equipment.Hat.SkillModifiers)
                                        {
                                            if (o.Type == skill.Type)
                                            {
                                                if (!Mathf.Approximately(cbSkill.Max, 0))
                                                    curSkill += o.Remove().current;
                                            }
                                        }
                                    }
                                }
                                // If that sum is below the cookbook current plus the upgrade
                                // current, it is replaced by that baseline plus what Add() returns
                                // for each matching modifier, and stored. Otherwise RawCurrent
                                // keeps its old value.
                                if (curSkill < cbSkill.Current + modifier.Current)
                                {
                                    curSkill = cbSkill.Current + modifier.Current;
                                    if (person.Equipment != null)
                                    {
                                        if (person.Equipment.CanEquipTool && person.Equipment.Tool != null)
                                        {
                                            foreach (var o in person.Equipment.Tool.SkillModifiers)
                                            {
                                                if (o.Type == skill.Type)
                                                {
                                                    if (!Mathf.Approximately(cbSkill.Max, 0))
                                                        curSkill += o.Add().current;
                                                }
                                            }
                                        }
                                        if (person.Equipment.CanEquipHat && person.Equipment.Hat != null)
                                        {
                                            foreach (var o in person.Equipment.Hat.SkillModifiers)
                                            {
                                                if (o.Type == skill.Type)
                                                {
                                                    if (!Mathf.Approximately(cbSkill.Max, 0))
                                                        curSkill += o.Add().current;
                                                }
                                            }
                                        }
                                    }

                                    skill.RawCurrent = curSkill;
                                }
                            }
                        }
                    }
                }
            }

            #region Mad Sage Skill Cap
            // Willy - tmp hack to remove sage capping
            var willy = Collection.GetObject<Person>("person_willy");
            // The next three blocks use person_willy's EXPLORE Max as the cap for its FORAGE,
            // BUILD and FIGHT skills. A skill whose Current is at or above 19000 gets that Max,
            // and its RawCurrent is shifted down by the constant in its block.
            var max = willy.FindSkill(SkillType.EXPLORE).Max;
            // Sun
            var sageSkill = willy.FindSkill(SkillType.FORAGE);

            if (sageSkill.Current >= 19000)
            {
                sageSkill.Max = max;
                sageSkill.RawCurrent += -19994;
            }

            // Mining
            sageSkill = willy.FindSkill(SkillType.BUILD);

            if (sageSkill.Current >= 19000)
            {
                sageSkill.Max = max;
                sageSkill.RawCurrent += -19997;
            }

            // Fishing
            sageSkill = willy.FindSkill(SkillType.FIGHT);

            if (sageSkill.Current >= 19000)
            {
                sageSkill.Max = max;
                sageSkill.RawCurrent += -19997;
            }
            #endregion
            #region Zoe Adult transition
            // Zoe & Co
            var xantos = Collection.GetObject<Person>("person_xantos");
            var zoe = Collection.GetObject<Person>("person_zoe");
            var zoeTeen = Collection.GetObject<Person>("person_zoe_teen");
            var hermit = Collection.GetObject<Person>("person_hermit");
            Amount zoeWant = null;
            // The adult transition is forced when the save has no create_story_zoe_adult amount or
            // that amount is empty, and person_zoe is sealed. PersonManager then upgrades
            // person_zoe_teen into person_zoe.
            Collection.GameData.WantAmounts.TryGetValue("create_story_zoe_adult", out zoeWant);

            if (zoeWant == null || zoeWant.IsEmpty())
            {
                if (zoe.IsSealed())
                {
                    PersonManager.Instance.Upgrade(zoeTeen, zoe);
                }
            }

            // person_hermit is locked while person_xantos is not sealed, and person_zoe_teen is
            // locked while person_zoe is not sealed.
            if (!xantos.IsSealed() && !hermit.IsLocked())
            {
                hermit.Lock();
            }

            if (!zoe.IsSealed() && !zoeTeen.IsLocked())
            {
                zoeTeen.Lock();
            }
            #endregion

            #region Adam Hack
            var medicine = Collection.GetObject<Forage>("forage_adams_medicine");
            // Once forage_adams_medicine is full and both person_weak_adam and person_adam are
            // unlocked, the weak one is upgraded into person_adam.
            if (medicine != null && medicine.Amount.IsFull())
            {
                var adam = Collection.GetObject<Person>("person_adam");
                var weakAdam = Collection.GetObject<Person>("person_weak_adam");
                if (adam != null && weakAdam != null && !weakAdam.IsLocked() && !adam.IsLocked())
                {
                    PersonManager.Instance.Upgrade(weakAdam, adam);
                }
            }
            #endregion
        }
        /// <summary>
        /// Replays the explore-completion event for palms, plains and reef when their discover is
        /// full. Achievements loaded just before this in Upgrade then reflect that progress.
        /// </summary>
        void FixAchievements()
        {
            var palm = Collection.GetObject<Explore>("explore_palms");
            if (palm != null && palm.Discover != null && palm.Discover.Amount.IsFull())
            {
                AchievementManager.TriggerEvent(EventTrigger.COMPLETE_EXPLORE, "explore_palms");
            }
            var plain = Collection.GetObject<Explore>("explore_plains");
            if (plain != null && plain.Discover != null && plain.Discover.Amount.IsFull())
            {
                AchievementManager.TriggerEvent(EventTrigger.COMPLETE_EXPLORE, "explore_plains");
            }
            var reef = Collection.GetObject<Explore>("explore_reef");
            if (reef != null && reef.Discover != null && reef.Discover.Amount.IsFull())
            {
                AchievementManager.TriggerEvent(EventTrigger.COMPLETE_EXPLORE, "explore_reef");
            }
        }
        /// <summary>
        /// Sets resource storage caps from the highest level among completed house-tier builds.
        /// Each level from 1 to 21 maps to a fixed cap. With no completed house, or at a level
        /// above 21, nothing changes. Example: completed house builds at levels 2 and 3 give level
        /// 3 and a cap of 450.
        /// </summary>
        void FixResourceCaps()
        {
            var houseLevel = 0;
            var buildings = Collection.GetGroup<Build>("build", true);

            if (buildings == null || buildings.Count == 0)
                return;


            foreach (var build in buildings)
            {
                if (build.Tier.Id == "house" && build.Amount.IsFull())
                {
                    houseLevel = Math.Max(houseLevel, build.Tier.Level);
                }
            }

            switch (houseLevel)
            {
                case 1: FixResourceCaps(240); break;
                case 2: FixResourceCaps(300); break;
                case 3: FixResourceCaps(450); break;
                case 4: FixResourceCaps(600); break;
                case 5: FixResourceCaps(750); break;
                case 6: FixResourceCaps(900); break;
                case 7: FixResourceCaps(1200); break;
                case 8: FixResourceCaps(1500); break;
                case 9: FixResourceCaps(1800); break;
                case 10: FixResourceCaps(2200); break;
                case 11: FixResourceCaps(4200); break;
                case 12: FixResourceCaps(6000); break;
                case 13: FixResourceCaps(8200); break;
                case 14: FixResourceCaps(13000); break;
                case 15: FixResourceCaps(18000); break;
                case 16: FixResourceCaps(30000); break;
                case 17: FixResourceCaps(45000); break;
                case 18: FixResourceCaps(68000); break;
                case 19: FixResourceCaps(90000); break;
                case 20: FixResourceCaps(130000); break;
                case 21: FixResourceCaps(200000); break;
            }
        }
        /// <summary>
        /// Resets resource_gem and resource_essence to their cookbook maxima and gives the other
        /// resources in the group the maxCap passed in.
        /// </summary>
        void FixResourceCaps(float maxCap)
        {
            var gem = Collection.GetObject<Resource>("resource_gem");
            var essence = Collection.GetObject<Resource>("resource_essence");
            Base b1 = null;
            Base b2 = null;
            Resource r1 = null;
            Resource r2 = null;
            if (gem != null && Collection.CookBook.Objects.TryGetValue(gem.Id, out b1))
            {
                r1 = b1 as Resource;
                if (r1 != null)
                {
                    gem.Amount.Max = r1.Amount.Max;
                }
            }

            if (essence != null && Collection.CookBook.Objects.TryGetValue(essence.Id, out b2))
            {
                r2 = b2 as Resource;
                if (r2 != null)
                {
                    essence.Amount.Max = r2.Amount.Max;
                }
            }

            Collection.GetGroup<Resource>("resource", true).ForEach((x) => 
            {
                if (gem == null || gem.Id == x.Id) return;
                if (essence == null || essence.Id == x.Id) return;
                x.Amount.Max = maxCap;
            });
        }
        /// <summary>
        /// Adds the mammoth_dead memory to explore_weald when all of these hold: the weald is not
        /// sealed, its memory is empty, it triggers at least one want, and the want
        /// create_story_winter_weald_mammoth is removed or absent.
        /// </summary>
        void FixContent()
        {
            var weald = Collection.GetObject<Explore>("explore_weald");
            var workers = Collection.GetWantsFromTrigger(weald.Id);
            var traitorMammoth = Collection.GetWant("create_story_winter_weald_mammoth");

            if (!weald.IsSealed())
            {
                if ((traitorMammoth != null && traitorMammoth.IsRemoved()) || traitorMammoth == null)
                {
                    if (weald.Memory == null || weald.Memory.Count == 0)
                    {
                        if (weald != null && workers.Count > 0)
                        {
                            if (weald.Memory == null)
                            {
                                weald.Memory = new List<string>();
                            }
                            weald.Memory.Add("mammoth_dead");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Converts the legacy templeEvent JSON string, if present, into a LiveEventSaveData.
        /// Started and teased both come from isInitialized and completed from isCompleted; the
        /// timestamp, stage and unlocked productions are stored as strings. Any error during
        /// parsing or conversion is logged, and nothing is written in that case.
        /// </summary>
        void FixTemple()
        {
            TempleData old = null;

            string data = null;
            if (Collection.TryGetString("templeEvent", out data))
            {
                try
                {
                    old = UnityEngine.JsonUtility.FromJson<TempleData>(data);
                    string newData;
                    Collection.TryGetString("temple_event_2019_save", out newData);

                    var save = new LiveEventSaveData();
                    save.IsStarted = old.isInitialized;
                    save.IsTeased = old.isInitialized;
                    save.IsCompleted = old.isCompleted;
                    save.SetValue("timeStamp", old.timeStamp.ToString());
                    save.SetValue("stage", old.currentStage.ToString());
                    save.SetValue("productions", old.productionsUnlocked.ToString());
                    Collection.TrySetString("temple_event_2019_save", UnityEngine.JsonUtility.ToJson(save));
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
        /// <summary>
        /// Keeps only the highest-level unlocked labor among labors whose item modifiers target the
        /// same item. Example: unlocked labors at levels 1 and 2 that both boost one resource leave
        /// level 2 unlocked. Level 1 has its work cancelled if occupied, is removed from work
        /// permanently, and is locked. Locked labors are skipped, and a locked higher-level sibling
        /// does not cause a lock.
        /// </summary>
        void FixLabors()
        {
            var list = Collection.GetGroup<Labor>("labor", true);
            foreach (Labor labor in list)
            {
                if (labor.IsLocked())
                {
                    continue;
                }
                if (labor.ItemModifier != null)
                {
                    // Siblings share the very same Item instance in their modifier.
                    // ReReferenceData, which runs earlier in Upgrade, points these references at
                    // one instance per id.
                    var sisters = list.FindAll((Labor l) => l.ItemModifier != null && l != labor && l.ItemModifier.Item == labor.ItemModifier.Item);
                    foreach (Labor sister in sisters)
                    {
                        if (sister.Level <= labor.Level)
                        {
                            continue;
                        }
                        if (!sister.IsLocked())
                        {
                            if (labor.IsOccupied())
                            {
                                Work.Cancel(labor);
                            }
                            Work.RemovePermanent(labor);
                            labor.Lock();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sorts all builds so that each tier's levels sit together in ascending order. For each
        /// build it looks ahead through the rest of its tier to repair its completion state, then
        /// applies pending upgrades triggered by completed builds. A lower level that is not full
        /// while a higher level of its tier is unsealed is marked full. In the remaining cases,
        /// such as tiers in the no-refund list, a full but unpaid build is emptied and the wants it
        /// triggers are recalculated.
        /// </summary>
        void FixBuildings()
        {
            var list = Collection.GetGroup<Build>("build", true);
            // CompareBuilds puts the next levels of a tier directly after the current build, which
            // the look-ahead below relies on.
            list.Sort(CompareBuilds);

            Build currentBuild = null;
            Build upgradeBuild = null;
            // Tiers in this list never have a lower level filled because a higher one exists.
            List<string> noRefundTrigger = new List<string>()
            {
                "special",
                "build_pearl",
                "astrolabe",
                "baby",
                "build_heal",
                "build_pearl",
                "collection",
                "cyborg",
                "fidget spinner",
                "flag",
                "flagcollection",
                "flail",
                "forage_pearl",
                "hat",
                "mech_predator",
                "pirate mech",
                "treasure map"
            };
            // For tiers in this list, a following same-tier build triggers the repair without the
            // level comparison.
            List<string> exceptions = new List<string>()
            {
                "mech prop",
                "paperpartial",
                "astro clockwork"
            };
            for (int i = 0; i < list.Count; i++)
            {
                currentBuild = list[i];
                var noRefundBuilding = noRefundTrigger.Contains(currentBuild.Tier.Id);
                var exception = exceptions.Contains(currentBuild.Tier.Id);
                var index = i + 1;

                do
                {
                    if (index < list.Count)
                    {
                        upgradeBuild = list[index];
                    }
                    else
                    {
                        upgradeBuild = null;
                    }

                    if (upgradeBuild != null)
                    {
                        // Example: hut level 1 not full while hut level 2 is unsealed, so level 1
                        // is set full.
                        if (currentBuild.Tier.Id == upgradeBuild.Tier.Id
                            && currentBuild.Tier.Level < upgradeBuild.Tier.Level && !noRefundBuilding)
                        {
                            if (!currentBuild.Amount.IsFull() && !upgradeBuild.IsSealed())
                            {
                                currentBuild.Amount.ChangeToFull();
                                // The break ends the look-ahead for this build as soon as one
                                // repair is made.
                                break;
                            }
                        }
                        else if (exception && upgradeBuild.Tier.Id == currentBuild.Tier.Id)
                        {
                            if (!currentBuild.Amount.IsFull() && !upgradeBuild.IsSealed())
                            {
                                currentBuild.Amount.ChangeToFull();
                                break;
                            }
                        }
                        else if (currentBuild.Tier.Id != upgradeBuild.Tier.Id && !noRefundBuilding)
                        {
                            // Meeting another tier ends the look-ahead for a tier that is not in
                            // the no-refund list.
                            break;
                        }
                        else
                        {
                            // For a full build that is not paid, the build is emptied. Each
                            // limited want it triggers is set to 0 when every trigger location is
                            // full, and to 1 otherwise.
                            if (!currentBuild.IsPayed() && currentBuild.Amount.IsFull())
                            {
                                currentBuild.Amount.ChangeToEmpty();

                                // Update want states
                                var wants = Collection.GetWantsFromTrigger(currentBuild.Id);
                                foreach (var want in wants)
                                {
                                    if (want.Amount.Unlimited)
                                        continue;
                                    var wantID = Collection.GetWantId(want);
                                    // assuming only intrested in upgraded version
                                    var triggers = Collection.GetTriggers(wantID);
                                    var isFull = true;
                                    foreach (var trigger in triggers)
                                    {
                                        var o = Collection.GetObject(trigger);
                                        var loct = o as Location;
                                        isFull &= loct.Amount.IsFull();
                                    }

                                    if (isFull) // Last building 
                                    {
                                        want.Amount.RawCurrent = 0;
                                    }
                                    else
                                    {
                                        want.Amount.RawCurrent = 1;
                                    }
                                }
                                break;
                            }
                        }
                    }

                    // index moves one step per pass. The loop condition stops once the build
                    // looked at belongs to another tier or the list has ended.
                    index++;
                } while (upgradeBuild != null && currentBuild.Tier.Id == upgradeBuild.Tier.Id);

                // Only completed builds go on to the upgrade check.
                if (!currentBuild.Amount.IsFull())
                {
                    continue;
                }
                // We found the highest level progress. See if we need to apply an upgrade

                var triggerWants = Collection.GetWantsFromTrigger(currentBuild.Id);
                foreach (var want in triggerWants)
                {
                    // Gain.FindUpgrade gives a pair from the want content. When the first is full,
                    // the second is sealed and Check.Parse says the want can trigger, BuildManager
                    // replaces the first with the second and the first's wants are triggered.
                    var root = Gain.FindUpgrade(want.Content);

                    if (root == null)
                        continue;

                    var outcome = Check.Parse(want.Content);
                    if (root[0].Amount.IsFull() && root[1].IsSealed() && outcome.canTrigger)
                    {
                        // Replace
                        BuildManager.Instance.Upgrade(root[0] as Build, root[1] as Build, false);
                        WantManager.Instance.TriggerWants(root[0]);
                    }
                }

            }
        }
        /// <summary>
        /// Recomputes want amounts from world progress. A limited want triggered by a completed
        /// build, or by an explore whose discover is full, is set to 0 when all of its trigger
        /// locations are full, and otherwise to 1. Example: a want triggered by builds A and B with
        /// only A full gets 1.
        /// </summary>
        void ValidateWants()
        {

            var cookbookKeys = Collection.GameData.Objects.Keys.ToList();

            // Go through buildings and cancel wants if something reachable
            foreach (var cbKey in cookbookKeys)
            {
                var cbObject = Collection.GameData.Objects[cbKey];
                var building = cbObject as Build;

                // Do this for builds
                if (building != null && building.Amount.IsFull())
                {

                    var wants = Collection.GetWantsFromTrigger(building.Id);
                    foreach (var want in wants)
                    {
                        if (want.Amount.Unlimited)
                            continue;
                        var wantID = Collection.GetWantId(want);
                        // assuming only intrested in upgraded version
                        var triggers = Collection.GetTriggers(wantID);
                        var isFull = true;
                        foreach (var trigger in triggers)
                        {
                            var o = Collection.GetObject(trigger);
                            var loct = o as Location;
                            isFull &= loct.Amount.IsFull();
                        }

                        if (isFull) // Last building 
                        {
                            want.Amount.RawCurrent = 0;
                        }
                        else
                        {
                            want.Amount.RawCurrent = 1;
                        }
                    }
                }

                var explore = cbObject as Explore;

                // Do this for explores
                if (explore != null && explore.Discover.Amount.IsFull())
                {
                    var wants = Collection.GetWantsFromTrigger(explore.Id);

                    foreach (var want in wants)
                    {
                        var wantID = Collection.GetWantId(want);
                        var triggers = Collection.GetTriggers(wantID);
                        var isFull = true;
                        foreach (var trigger in triggers)
                        {
                            var o = Collection.GetObject(trigger);
                            var loct = o as Location;
                            // For the explore being checked, its discover amount is tested instead
                            // of its overall amount. explore_refuge is left out of that test, so
                            // it cannot make isFull false.
                            if (loct == explore)
                            {
                                // Special case for refuge      
                                if (explore.Id != "explore_refuge")
                                {
                                    isFull &= explore.Discover.Amount.IsFull();
                                }
                            }
                            else
                            {
                                isFull &= loct.Amount.IsFull();
                            }
                        }

                        if (isFull && !want.Amount.Unlimited) // Last building 
                        {
                            want.Amount.RawCurrent = 0;
                        }
                        else if (want.Amount.Current < 1 && !want.Amount.Unlimited)
                        {
                            // For explores a want is raised to 1 only when it is below 1, so a
                            // larger count is kept. The build case above always writes 1.
                            want.Amount.RawCurrent = 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs after a save is loaded to bring it up to the current cookbook. The first group runs
        /// only for existing saves and restructures data. It starts with CleanupContent and
        /// UpdateContent, and runs TransformObjects before ReReferenceData so that rebinding sees
        /// the objects TransformObjects swapped in. The second group repairs gameplay state and is
        /// skipped for new games and while a cookbook is being created. Achievements, shop items,
        /// and the stored version and revision are refreshed every time; the stored Tag is not.
        /// </summary>
        public void Upgrade()
        {
            var changed = false;
            // 1. Let syantax changes pass through: merge some game data
            if (!Collection.IsNewGame)
            {
                this.CleanupContent();
                this.UpdateContent();
                this.TransformWants();
                this.TransformObjects();
                this.CancelTutorialOnUpgrade();
                this.UnlockMissingWorldStates();
                this.ReReferenceData(Collection.CookBook.Objects, Collection.GameData.Objects);
                this.UnlockMissingContent();
                this.FixGarden();
                changed = true;
            }

            // 2. Erroneous bugs that needed old syntax to identify behaviour to fix
            if (!Collection.IsNewGame && !Collection.IsCreatingCookbok)
            {
                this.FixLabors();
                this.FixBuildings();
                this.FixPeople();
                this.FixResourceCaps();
                this.FixSpecialBuildingBuffs();
                this.FixContent();
                this.FixTemple();
                changed = true;
            }

            if (changed)
            {
                // Want cleanup runs only if one of the groups ran, and FixPeople runs again
                // afterwards for existing saves.
                WantManager.CleanUpWants();
            }

            if (!Collection.IsNewGame && !Collection.IsCreatingCookbok)
            {
                this.FixPeople();
            }

            // Achievements are loaded from the save after all repairs, and FixAchievements then
            // replays completion events on top of them.
            AchievementManager.instance.Load(Collection.GameData.Achievements);

            this.FixAchievements();

            // Try fixing shop items
            ShopManager.instance.Load();

            // Update versions to match actual one
            Collection.GameData.CookBookVersion.Version = Collection.CookBook.Version;
            Collection.GameData.CookBookVersion.Revision = Collection.CookBook.Revision;
        }

        /// <summary>
        /// Reads the stored garden save and unlocks features from its level: above 1 turns on
        /// UseEssence, and above 9 unlocks the bird_cage labor. Example: level 5 sets only
        /// UseEssence.
        /// </summary>
        void FixGarden()
        {
            string json = Collection.LoadGardenData("garden");
            if (!string.IsNullOrEmpty(json))
            {
                VelmeRel.Game.Garden.GardenSaveGame data = VelmeRel.Game.Garden.GardenSaveGame.FromJson(json);
                if (data != null)
                {
                    int num = data.levelId;
                    if (num > 1)
                    {
                       Collection.World.UseEssence = true;
                    }
                    if (num > 9)
                    {
                        Labor target = Collection.GetObject<Labor>("bird_cage");
                        target.Unlock();
                    }
                }
            }
        }

        #endregion
        #region Factory
        /// <summary>
        /// Returns the instance that source holds under refItem's id when that is a different
        /// object, so callers point references at one instance per id. A null refItem, or a source
        /// entry that is missing, null or the same instance, returns refItem unchanged.
        /// </summary>
        public Item ReReferenceItem(Dictionary<string, Base> source, Item refItem)
        {
            if (refItem == null) return refItem;

            Base found = null;
            if (source.TryGetValue(refItem.Id, out found) && found != null && found != refItem)
            {
                var item = found as Item;
                return item != refItem ? item : refItem;
            }
            return refItem;
        }

        /// <summary>
        /// Re-parses a recipe's stored XML with a fresh reader and dispatches on recipe.Group to
        /// the matching Create method. Groups without a case, such as consume, food, template or
        /// override, return null, as does a null recipe.
        /// </summary>
        public Base Create(Recipe recipe)
        {
            if (recipe == null) return null;

            // The reader wraps the outer XML that CreateRecipe stored, so each Create method calls
            // Read first to step onto the root element.
            var reader = this.CreateXMLReader(recipe.Content);
            switch (recipe.Group)
            {
                case "explore": return this.CreateExplore(reader);
                case "forage": return this.CreateForage(reader);
                case "build": return this.CreateBuild(reader);
                case "part": return this.CreatePart(reader);
                case "resource": return this.CreateResource(reader);
                case "buff": return this.CreateBuff(reader);
                case "tool": return this.CreateTool(reader);
                case "hat": return this.CreateHat(reader);
                case "key": return this.CreateKey(reader);
                case "person": return this.CreatePerson(reader);
                case "want": return this.CreateWant(reader);
                case "story": return this.CreateStory(reader);
                case "shopItem": return this.CreateShopItem(reader);
                case "labor": return this.CreateLabor(reader);
                case "mech": return this.CreateMech(reader);
            }
            return null;
        }

        /// <summary>
        /// Looks the id up in recipes and builds the object; an unknown id gives null.
        /// </summary>
        public Base Create(string id, Dictionary<string, Recipe> recipes)
        {
            Recipe recipe = null;
            if (recipes.TryGetValue(id, out recipe))
            {
                return Create(recipe);
            }
            return null;
        }

        /// <summary>
        /// Returns the ids that DriftwoodIsland.Logic.Filter.Parse produces for the first trigger
        /// element in a want's content. Later triggers are ignored, and a want without a trigger
        /// yields an empty list.
        /// </summary>
        public List<string> GetParsedTriggersFromWant(Want want)
        {
            var ret = new List<string>();
            var reader = this.CreateXMLReader(want.Content);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "trigger")
                {
                    var xml = reader.ReadOuterXml();

                    var result = DriftwoodIsland.Logic.Filter.Parse(xml, null);
                    ret.AddRange(result.Select((x) => x.Id).ToList());
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads the root shop item element: id and group, a required type parsed
        /// case-insensitively, the optional dependsOn, and the whole element as Content. Enum.Parse
        /// throws when the type is missing or unknown.
        /// </summary>
        public ShopItem CreateShopItem(System.Xml.XmlReader reader)
        {
            reader.Read();
            var shopItem = new ShopItem();

            // Store base
            this.CreateBase<ShopItem>(reader, shopItem);

            // Store charge type
            shopItem.Type = (ShopItemType)Enum.Parse(typeof(ShopItemType), reader.GetAttribute("type"), true);

            // Stre dependencies
            shopItem.Dependency = reader.GetAttribute("dependsOn");

            // Store full recipe
            var recipe = reader.ReadOuterXml();
            shopItem.Content = recipe;

            return shopItem;
        }

        /// <summary>
        /// Builds a want from its root element. count decides the amount: missing means 1 of 1 and
        /// limited, infinite means unlimited, and a number is raised to at least 1, so 0.5 gives 1
        /// and 3 gives 3. Any other text leaves the Amount as constructed. version defaults to 40
        /// when missing or not an integer, and TransformWants compares it with the save's cookbook
        /// version.
        /// </summary>
        public Want CreateWant(System.Xml.XmlReader reader)
        {
            reader.Read();

            var version = reader.GetAttribute("version");
            var count = reader.GetAttribute("count");
            var want = new Want();

            // Store base
            this.CreateBase<Want>(reader, want);

            var min = (float)1;
            want.Amount = new Amount();
            // Default scenario
            if (string.IsNullOrEmpty(count))
            {
                want.Amount.Max = min;
                want.Amount.RawCurrent = min;
                want.Amount.Min = 0;
                want.Amount.Unlimited = false;
            }
            else if (!string.IsNullOrEmpty(count) && count == "infinite")
            {
                want.Amount.Unlimited = true;
            }
            else if (!string.IsNullOrEmpty(count) && float.TryParse(count, out min))
            {
                min = Mathf.Max(1, min);
                want.Amount.Max = min;
                want.Amount.RawCurrent = min;
                want.Amount.Unlimited = false;
            }

            int ver = 40;
            if (!string.IsNullOrEmpty(version) && int.TryParse(version, out ver))
            {
                want.Version = ver;
            }
            else
            {
                want.Version = 40;
            }
            // Store full recipe
            var recipe = reader.ReadOuterXml();
            want.Content = recipe;
            return want;
        }

        /// <summary>
        /// Content and Telling both start as the full outer XML of the story element.
        /// </summary>
        public Story CreateStory(System.Xml.XmlReader reader)
        {
            reader.Read();
            var story = new Story();
            // Store base
            this.CreateBase<Story>(reader, story);
            // Store full recipe
            var recipe = reader.ReadOuterXml();
            story.Content = recipe;
            story.Telling = recipe;
            return story;
        }

        /// <summary>
        /// Builds the rehab object paired with a person. Its id is the person id plus _rehab, its
        /// group is rehab, it has an empty cost and a one-minute duration, and it takes the
        /// person's description and icon objects.
        /// </summary>
        public Rehab CreateRehab(Data.Person person)
        {
            var rehab = new Rehab();
            rehab.Group = "rehab";
            rehab.Id = person.Id + "_rehab";
            rehab.IsNew = true;
            rehab.Lock = new Lock();
            rehab.Cost = new List<ItemAmount>();
            rehab.Duration = new Duration();
            rehab.Duration.Minutes = 1;
            rehab.DescriptionInfo = person.DescriptionInfo;
            rehab.IconInfo = person.IconInfo;
            return rehab;
        }

        /// <summary>
        /// Builds a mech with all four skills at 0, empty crew and item lists, and a placeholder
        /// tool and hat without ids. Group is forced to person after CreateBase, which would
        /// otherwise set mech from the element name, so mechs sit in the person group. In an
        /// equipment element, a missing useHat or useTool counts as true, while a present value
        /// that bool.TryParse rejects counts as false.
        /// </summary>
        public Mech CreateMech(System.Xml.XmlReader reader)
        {
            reader.Read();
            var mech = new Mech();
            mech.Skills = new List<Skill>();
            mech.Skills.Add(new Skill() { Type = SkillType.EXPLORE, Max = 0, RawCurrent = 0 });
            mech.Skills.Add(new Skill() { Type = SkillType.FORAGE, Max = 0, RawCurrent = 0 });
            mech.Skills.Add(new Skill() { Type = SkillType.BUILD, Max = 0, RawCurrent = 0 });
            mech.Skills.Add(new Skill() { Type = SkillType.FIGHT, Max = 0, RawCurrent = 0 });
            mech.Crew = new List<Person>();
            mech.Items = new List<Item>();
            mech.Equipment = new Equipment();
            mech.Equipment.CanEquipTool = false;
            mech.Equipment.CanEquipHat = false;
            mech.Equipment.Tool = new Tool();
            mech.Equipment.Tool.SkillModifiers = new List<SkillModifier>();
            mech.Equipment.Hat = new Hat();
            mech.Equipment.Hat.SkillModifiers = new List<SkillModifier>();
            mech.Assignment = null;
            mech.Vanilla = false;
            this.CreateBase<Mech>(reader, mech);
            mech.Group = "person";
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "iconInfo": mech.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": mech.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "equipment":
                                bool useHat = true, useTool = true;
                                var equipeableHat = reader.GetAttribute("useHat");
                                var equipeableTool = reader.GetAttribute("useTool");
                                if (!string.IsNullOrEmpty(equipeableHat))
                                {
                                    bool.TryParse(equipeableHat, out useHat);
                                }
                                if (!string.IsNullOrEmpty(equipeableTool))
                                {
                                    bool.TryParse(equipeableTool, out useTool);
                                }
                                mech.Equipment.CanEquipTool = useTool;
                                mech.Equipment.CanEquipHat = useHat;
                                break;
                            case "energy": mech.Energy = this.CreateEnergy(reader.ReadSubtree()); break;
                        }
                        break;
                }
            }
            return mech;
        }

        /// <summary>
        /// Builds a person. Equipment starts unusable until an equipment element says otherwise,
        /// with the same defaulting as in CreateMech. Skills are appended in document order, and a
        /// vanilla element sets Vanilla.
        /// </summary>
        public Person CreatePerson(System.Xml.XmlReader reader)
        {
            reader.Read();
            var person = new Person();

            person.Equipment = new Equipment();
            person.Equipment.CanEquipTool = false;
            person.Equipment.CanEquipHat = false;
            person.Assignment = null;
            person.Vanilla = false;

            this.CreateBase<Person>(reader, person);
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "iconInfo": person.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": person.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "lookInfo": person.LookInfo = this.CreateLookInfo(reader.ReadSubtree()); break;
                            case "energy": person.Energy = this.CreateEnergy(reader.ReadSubtree()); break;
                            case "skill":
                                if (person.Skills == null) { person.Skills = new List<Skill>(); }
                                person.Skills.Add(this.CreateSkill(reader.ReadSubtree()));
                                break;
                            case "equipment":
                                bool useHat = true, useTool = true;
                                var equipeableHat = reader.GetAttribute("useHat");
                                var equipeableTool = reader.GetAttribute("useTool");
                                if (!string.IsNullOrEmpty(equipeableHat))
                                {
                                    bool.TryParse(equipeableHat, out useHat);
                                }
                                if (!string.IsNullOrEmpty(equipeableTool))
                                {
                                    bool.TryParse(equipeableTool, out useTool);
                                }
                                person.Equipment.CanEquipTool = useTool;
                                person.Equipment.CanEquipHat = useHat;
                                break;
                            case "vanilla":
                                person.Vanilla = true;
                                break;
                        }
                        break;
                }
            }
            return person;
        }

        /// <summary>
        /// The type attribute is parsed case-insensitively; an unknown value is ignored and leaves
        /// Default.
        /// </summary>
        public Part CreatePart(System.Xml.XmlReader reader)
        {
            reader.Read();
            Part part = new Part();

            var partType = reader.GetAttribute("type");

            part.Type = PartType.Default;

            if (!string.IsNullOrEmpty(partType))
            {
                try
                {
                    var type = (PartType)Enum.Parse(typeof(PartType), partType, true);
                    part.Type = type;
                }
                catch (Exception) { }
            }

            this.CreateBase<Part>(reader, part);
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": part.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": part.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "iconInfo": part.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": part.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                        }
                        break;
                }
            }
            return part;
        }

        /// <summary>
        /// Reads id and group, then fills duration, amount, icon and description from child
        /// elements. A child that is absent leaves its field unset.
        /// </summary>
        public Resource CreateResource(System.Xml.XmlReader reader)
        {
            reader.Read();
            Resource resource = new Resource();
            this.CreateBase<Resource>(reader, resource);
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": resource.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": resource.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "iconInfo": resource.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": resource.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                        }
                        break;
                }
            }
            return resource;
        }

        /// <summary>
        /// Works like CreateResource, and also appends every skillModifier child to SkillModifiers.
        /// That list is created on first use and stays null for a hat without any.
        /// </summary>
        public Hat CreateHat(System.Xml.XmlReader reader)
        {
            reader.Read();
            var hat = new Hat();
            this.CreateBase<Hat>(reader, hat);
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": hat.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": hat.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "iconInfo": hat.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": hat.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "skillModifier":
                                if (hat.SkillModifiers == null) { hat.SkillModifiers = new List<SkillModifier>(); }
                                var skillModifier = this.CreateSkillModifier(reader.ReadSubtree());
                                hat.SkillModifiers.Add(skillModifier);
                                break;
                        }
                        break;
                }
            }
            return hat;
        }

        /// <summary>
        /// The layout attribute is parsed case-insensitively; a missing or unknown value gives
        /// NotSet.
        /// </summary>
        public Tool CreateTool(System.Xml.XmlReader reader)
        {
            reader.Read();
            Tool tool = new Tool();

            tool.Layout = ItemLayout.NotSet;
            {
                var layout = reader.GetAttribute("layout");
                if (layout != null)
                {
                    try
                    {
                        tool.Layout = (ItemLayout)Enum.Parse(typeof(ItemLayout), layout, true);
                    }
                    catch
                    {
                        tool.Layout = ItemLayout.NotSet;
                    }
                }
            }
            this.CreateBase<Tool>(reader, tool);
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": tool.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": tool.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "iconInfo": tool.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": tool.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "skillModifier":
                                if (tool.SkillModifiers == null) { tool.SkillModifiers = new List<SkillModifier>(); }
                                var skillModifier = this.CreateSkillModifier(reader.ReadSubtree());
                                tool.SkillModifiers.Add(skillModifier);
                                break;
                        }
                        break;
                }
            }
            return tool;
        }

        /// <summary>
        /// Skill and energy modifiers share one Modifiers list, in document order.
        /// </summary>
        public Buff CreateBuff(System.Xml.XmlReader reader)
        {
            reader.Read();
            Buff buff = new Buff();
            this.CreateBase<Buff>(reader, buff);
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": buff.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": buff.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "iconInfo": buff.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": buff.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "skillModifier":
                                if (buff.Modifiers == null) { buff.Modifiers = new List<Modifier>(); }
                                var skillModifier = this.CreateSkillModifier(reader.ReadSubtree());
                                buff.Modifiers.Add(skillModifier);
                                break;
                            case "energyModifier":
                                if (buff.Modifiers == null) { buff.Modifiers = new List<Modifier>(); }
                                var energyModifier = this.CreateEnergyModifier(reader.ReadSubtree());
                                buff.Modifiers.Add(energyModifier);
                                break;
                        }
                        break;
                }
            }
            return buff;
        }

        public Key CreateKey(System.Xml.XmlReader reader)
        {
            reader.Read();
            Key key = new Key();
            this.CreateBase<Key>(reader, key);
            // Only the exact text false hides the key; any other value, including False, leaves it
            // visible.
            key.Visible = reader.GetAttribute("visible") == "false"? false : true;
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": key.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": key.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "iconInfo": key.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": key.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                        }
                        break;
                }
            }
            return key;
        }

        /// <summary>
        /// Parses like CreateExplore but always produces a FriendExplore. When a discover element
        /// exists, Amount, Duration and Cost afterwards refer to the discover phase's objects;
        /// otherwise Cost stays an empty list.
        /// </summary>
        public FriendExplore CreateFriendExplore(System.Xml.XmlReader reader)
        {
            reader.Read();
            var friendExplore = new FriendExplore();

            this.CreateBase<FriendExplore>(reader, friendExplore);
            friendExplore.Cost = new List<ItemAmount>();

            friendExplore.Type = ExploreType.Friend;

            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "iconInfo": friendExplore.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": friendExplore.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "search":
                                friendExplore.Search = this.CreateSearch(reader.ReadSubtree());
                                break;
                            case "discover":
                                friendExplore.Discover = this.CreateDiscover(reader.ReadSubtree());
                                break;
                        }

                        break;
                }
            }

            if (friendExplore.Discover != null)
            {
                friendExplore.Amount = friendExplore.Discover.Amount;
                friendExplore.Duration = friendExplore.Discover.Duration;
                friendExplore.Cost = friendExplore.Discover.Cost;
            }

            return friendExplore;
        }

        /// <summary>
        /// Chooses the class from the type attribute. Pirates gives PirateExplore and Hunt gives
        /// HuntExplore. Every other value, including Friend or a missing or unknown one, gives a
        /// plain Explore, with Type set to the parsed value or Default. Afterwards Amount and Cost
        /// are the same objects as the discover phase's, so a change through one shows in the
        /// other.
        /// </summary>
        public Explore CreateExplore(System.Xml.XmlReader reader)
        {
            reader.Read();


            Explore explore = null;

            var exploreType = reader.GetAttribute("type");
            var type = ExploreType.Default;
            if (exploreType != null)
            {
                try
                {
                    type = (ExploreType)Enum.Parse(typeof(ExploreType), exploreType, true);

                }
                catch
                {
                    type = ExploreType.Default;
                }
            }
            else
            {
                type = ExploreType.Default;
            }
            switch (type)
            {
                case ExploreType.Pirates: explore = new PirateExplore(); break;
                case ExploreType.Hunt: explore = new HuntExplore(); break;
                default: explore = new Explore(); break;
            }

            explore.Type = type;

            this.CreateBase<Explore>(reader, explore);
            // Cost starts as an empty list and is replaced by the discover cost below when a
            // discover element exists.
            explore.Cost = new List<ItemAmount>();
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "iconInfo": explore.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": explore.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "search": explore.Search = this.CreateSearch(reader.ReadSubtree()); break;
                            case "discover": explore.Discover = this.CreateDiscover(reader.ReadSubtree()); break;
                        }

                        break;
                }
            }

            if (explore.Discover != null)
            {
                explore.Amount = explore.Discover.Amount;
                explore.Duration = explore.Discover.Duration;
                explore.Cost = explore.Discover.Cost;
            }

            return explore;
        }

        /// <summary>
        /// Parses a search phase: an optional duration, plus cost and parts lists built from
        /// itemAmount children. Its Amount stays unlimited, since this method reads no amount
        /// element.
        /// </summary>
        public Search CreateSearch(System.Xml.XmlReader reader)
        {
            var search = new Search();
            search.Parts = new List<ItemAmount>();
            this.CreateBase<Search>(reader, search);
            search.Cost = new List<ItemAmount>();
            search.Amount = new Amount();
            search.Amount.Unlimited = true;
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": search.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "cost":

                                var costReader = reader.ReadSubtree();
                                while (costReader.Read())
                                {
                                    switch (costReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (costReader.Name)
                                            {
                                                // Found duration nodes
                                                case "itemAmount": search.Cost.Add(this.CreateItemAmount(reader.ReadSubtree())); break;
                                            }

                                            break;
                                    }
                                }

                                break;
                            case "parts":

                                var partsReader = reader.ReadSubtree();
                                while (partsReader.Read())
                                {
                                    switch (partsReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (partsReader.Name)
                                            {
                                                // Found duration nodes
                                                case "itemAmount": search.Parts.Add(this.CreateItemAmount(reader.ReadSubtree())); break;
                                            }

                                            break;
                                    }
                                }

                                break;
                        }
                        break;
                }
            }
            return search;
        }

        /// <summary>
        /// Parses a discover phase. Its amount is unlimited unless an amount element is present, in
        /// which case CreateAmount makes it limited.
        /// </summary>
        public Discover CreateDiscover(System.Xml.XmlReader reader)
        {
            reader.Read();
            var discover = new Discover();
            discover.Amount = new Amount();
            discover.Amount.Unlimited = true;
            this.CreateBase<Discover>(reader, discover);
            discover.Cost = new List<ItemAmount>();
            // Loop through tags
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": discover.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": discover.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "cost":

                                var costReader = reader.ReadSubtree();
                                while (costReader.Read())
                                {
                                    switch (costReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (costReader.Name)
                                            {
                                                // Found duration nodes
                                                case "itemAmount": discover.Cost.Add(this.CreateItemAmount(reader.ReadSubtree())); break;
                                            }

                                            break;
                                    }
                                }

                                break;
                        }
                        break;
                }
            }
            return discover;
        }


        /// <summary>
        /// Parses a forage. The amount is unlimited unless an amount element is given. The gained
        /// item comes from an itemAmount inside gain, where a later one replaces an earlier one,
        /// and cost items are collected in order.
        /// </summary>
        public Forage CreateForage(System.Xml.XmlReader reader)
        {
            reader.Read();

            var forage = new Forage();
            this.CreateBase<Forage>(reader, forage);
            forage.Cost = new List<ItemAmount>();
            forage.Amount = new Amount();
            forage.Amount.Unlimited = true;
            while (reader.Read())
            { // Loop through tags
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": forage.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": forage.Amount = this.CreateForageAmount(reader.ReadSubtree()); break;
                            case "iconInfo": forage.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": forage.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "gain":

                                var gainReader = reader.ReadSubtree();
                                while (gainReader.Read())
                                {
                                    switch (gainReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (gainReader.Name)
                                            {
                                                // Found duration nodes
                                                case "itemAmount": forage.ItemAmount = this.CreateItemAmount(reader.ReadSubtree()); break;
                                            }

                                            break;
                                    }
                                }

                                break;
                            case "cost":

                                var costReader = reader.ReadSubtree();
                                while (costReader.Read())
                                {
                                    switch (costReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (costReader.Name)
                                            {
                                                // Found duration nodes
                                                case "itemAmount": forage.Cost.Add(this.CreateItemAmount(reader.ReadSubtree())); break;
                                            }

                                            break;
                                    }
                                }

                                break;
                        }
                        break;
                }
            }
            return forage;
        }


        /// <summary>
        /// Parses a build. A default Amount and empty cost and parts lists are set before the
        /// children, which may replace them. The tier comes from a tier child through CreateTier.
        /// </summary>
        public Build CreateBuild(System.Xml.XmlReader reader)
        {
            reader.Read();
            var build = new Build();

            this.CreateBase<Build>(reader, build);
            build.Amount = new Amount();
            build.Cost = new List<ItemAmount>();
            build.Parts = new List<ItemAmount>();

            while (reader.Read())
            { // Loop through tags
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": build.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": build.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "iconInfo": build.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": build.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "tier": build.Tier = this.CreateTier(reader.ReadSubtree()); break;
                            case "cost":

                                var costReader = reader.ReadSubtree();
                                while (costReader.Read())
                                {
                                    switch (costReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (costReader.Name)
                                            {
                                                // Found duration nodes
                                                case "itemAmount": build.Cost.Add(this.CreateItemAmount(reader.ReadSubtree())); break;
                                            }

                                            break;
                                    }
                                }

                                break;
                            case "parts":

                                var partsReader = reader.ReadSubtree();
                                while (partsReader.Read())
                                {
                                    switch (partsReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (partsReader.Name)
                                            {
                                                // Found duration nodes
                                                case "itemAmount": build.Parts.Add(this.CreateItemAmount(reader.ReadSubtree())); break;
                                            }

                                            break;
                                    }
                                }

                                break;
                        }
                        break;
                }
            }
            return build;
        }

        /// <summary>
        /// Parses a labor. Defaults are level 1, one slot, factors of 1 and an unlimited amount. A
        /// tier or factor element replaces them with parsed values, and a missing attribute there
        /// becomes 0. Example: a tier element with only slots 3 gives Slots 3, Limit 3 and Level 0.
        /// A type attribute is parsed case-insensitively, and Enum.Parse throws on an unknown name.
        /// </summary>
        public Labor CreateLabor(System.Xml.XmlReader reader)
        {
            reader.Read();
            var labor = new Labor();

            labor.Type = LaborType.Normal;
            {
                var type = reader.GetAttribute("type");
                if (!string.IsNullOrEmpty(type))
                {
                    labor.Type = (LaborType)Enum.Parse(typeof(LaborType), type, true);
                }
            }

            this.CreateBase<Labor>(reader, labor);
            labor.Cost = new List<ItemAmount>();
            labor.Level = 1;
            labor.Slots = 1;
            labor.BaseFactor = 1f;
            labor.SkillFactor = 1f;
            labor.Amount = new Amount();
            labor.Amount.Unlimited = true;
            while (reader.Read())
            { // Loop through tags
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // Found duration nodes
                            case "duration": labor.Duration = this.CreateDuration(reader.ReadSubtree()); break;
                            case "amount": labor.Amount = this.CreateAmount(reader.ReadSubtree()); break;
                            case "iconInfo": labor.IconInfo = this.CreateIconInfo(reader.ReadSubtree()); break;
                            case "descriptionInfo": labor.DescriptionInfo = this.CreateDescriptionInfo(reader.ReadSubtree()); break;
                            case "tier":
                                var level = 0;
                                var slots = 0;
                                var unlimited = false;
                                var limit = 0;
                                int.TryParse(reader.GetAttribute("level"), out level);
                                int.TryParse(reader.GetAttribute("slots"), out slots);
                                bool.TryParse(reader.GetAttribute("unlimited"), out unlimited);
                                // limit falls back to the slot count when it is missing or not an
                                // integer.
                                if (int.TryParse(reader.GetAttribute("limit"), out limit))
                                {
                                    labor.Limit = limit;
                                }
                                else
                                {
                                    labor.Limit = slots;
                                }
                                labor.Slots = slots;
                                labor.Level = level;
                                labor.Unlimited = unlimited;
                                break;
                            case "factor":
                                var baseFactor = 0f;
                                var skillFactor = 0f;
                                // A factor element with only skill 2 gives SkillFactor 2 and
                                // BaseFactor 0, not the default of 1.
                                float.TryParse(reader.GetAttribute("skill"), out skillFactor);
                                float.TryParse(reader.GetAttribute("base"), out baseFactor);
                                labor.SkillFactor = skillFactor;
                                labor.BaseFactor = baseFactor;
                                break;
                            case "itemModifier":
                                labor.ItemModifier = this.CreateItemModifier(reader.ReadSubtree());
                                break;
                            case "cost":

                                var costReader = reader.ReadSubtree();
                                while (costReader.Read())
                                {
                                    switch (costReader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            switch (costReader.Name)
                                            {
                                                // Found duration nodes
                                                case "itemAmount": labor.Cost.Add(this.CreateItemAmount(reader.ReadSubtree())); break;
                                            }

                                            break;
                                    }
                                }

                                break;
                        }
                        break;
                }
            }
            return labor;
        }

        /// <summary>
        /// Wraps the string in a reader that skips comments and whitespace, so each Read lands on
        /// markup nodes only. The caller owns the reader.
        /// </summary>
        public System.Xml.XmlReader CreateXMLReader(string xml)
        {
            var textReader = new StringReader(xml);

            var settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;

            return XmlReader.Create(textReader, settings);
        }

        /// <summary>
        /// Loads the whole string into an XmlDocument with external resolution turned off.
        /// </summary>
        public System.Xml.XmlDocument CreateXmlDocument(string xml)
        {
            XmlDocument doc = null;

            using (StringReader sr = new StringReader(xml))
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sr);
            }

            return doc;
        }

        /// <summary>
        /// Writes node out with each element on its own line and no indentation.
        /// </summary>
        public string CreateXmlString(XmlNode node)
        {
            string xmlString = null;

            using (var sw = new StringWriter())
            {
                using (var writer = new XmlTextWriter(sw))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 0;
                    node.WriteTo(writer);
                }
                xmlString = sw.ToString();
            }

            return xmlString;
        }

        /// <summary>
        /// Reads the first node, records its id attribute and element name as Id and Group, and
        /// keeps the whole element text as Content for a later Create. Example: a build element
        /// with id build_hut gives Group build and Id build_hut.
        /// </summary>
        public Recipe CreateRecipe(XmlReader reader)
        {
            reader.Read();
            var recipe = new Recipe();
            this.CreateBase<Recipe>(reader, recipe);

            // ReadOuterXml includes the element's own tag and attributes, so Create can read id
            // and group again from Content.
            var xml = reader.ReadOuterXml();
            recipe.Content = xml;

            return recipe;
        }

        /// <summary>
        /// Reads the energy element's min, max and current into an Energy; max is raised to current
        /// when it is lower.
        /// </summary>
        public Energy CreateEnergy(System.Xml.XmlReader reader)
        {
            reader.Read();
            var energy = new Energy();
            this.CreateAmount<Energy>(reader, energy);
            return energy;
        }

        /// <summary>
        /// The type attribute is required. A Vanilla skill is hidden, Overflow is set, and max is
        /// not raised to current, so current 30 with max 20 keeps max 20.
        /// </summary>
        public Skill CreateSkill(System.Xml.XmlReader reader)
        {
            reader.Read();
            var skill = new Skill();
            skill.Type = (SkillType)Enum.Parse(typeof(SkillType), reader.GetAttribute("type"), true);
            skill.IsHidden = skill.Type == SkillType.Vanilla;
            skill.Overflow = true;
            this.CreateAmount<Skill>(reader, skill, false);
            return skill;
        }

        /// <summary>
        /// Reads chance and amount from the itemAmount element, resolves the item from its id
        /// through FindItem, and closes the reader it was given.
        /// </summary>
        public ItemAmount CreateItemAmount(System.Xml.XmlReader reader)
        {
            reader.Read();
            var itemAmount = new ItemAmount();
            itemAmount.Chance = this.CreateChance(reader);
            this.CreateAmount<ItemAmount>(reader, itemAmount);
            itemAmount.Item = this.FindItem(this.CreateItemId(reader));
            reader.Close();
            return itemAmount;
        }

        public Amount CreateForageAmount(System.Xml.XmlReader reader)
        {
            var amount = this.CreateAmount(reader);
            return amount;
        }

        public string CreateItemId(System.Xml.XmlReader reader)
        {
            return reader.GetAttribute("id");
        }

        public float CreateChance(System.Xml.XmlReader reader)
        {
            var chance = (float)1;
            if (float.TryParse(reader.GetAttribute("chance"), out chance))
            {
                return chance;
            }
            return chance;
        }

        public Amount CreateAmount(System.Xml.XmlReader reader)
        {
            reader.Read();
            var amount = new Amount();
            this.CreateAmount<Amount>(reader, amount);
            return amount;
        }

        /// <summary>
        /// Returns the Collection object with this id as an Item. When it is not found, Create is
        /// run on the matching entry of CookBook.Recipes; the object Create returns is discarded,
        /// and the result comes from a second lookup.
        /// </summary>
        public Item FindItem(string id)
        {
            Item item = null;
            item = Collection.GetObject<Item>(id);
            if (item == null)
            {
                Create(id, Collection.CookBook.Recipes);
            }

            item = Collection.GetObject<Item>(id);

            return item;
        }

        /// <summary>
        /// Reads min, max and current, each 0 when missing or not a number. When current is
        /// present, min is reset to 0 and, if overrideMax is set, max is raised to current: max 5
        /// with current 8 gives max 8 and min 0. Unlimited is always cleared.
        /// </summary>
        public void CreateAmount<T>(System.Xml.XmlReader reader, T amount, bool overrideMax = true) where T : Amount
        {
            var min = (float)0;
            var max = (float)0;
            var current = (float)0;
            float.TryParse(reader.GetAttribute("min"), out min);
            float.TryParse(reader.GetAttribute("max"), out max);
            if (float.TryParse(reader.GetAttribute("current"), out current))
            {
                if (overrideMax && max < current)
                {
                    max = current;
                }

                min = 0; // Reset min to zero
            }
            amount.Unlimited = false;
            amount.RawCurrent = current;
            amount.Min = min;
            amount.Max = max;
        }

        /// <summary>
        /// Sets the fields every parsed object shares: a fresh Lock, Id from the id attribute,
        /// Group from the element name, IsNew, and an empty Memory list. The reader has to be on
        /// the element already, which is why callers Read first.
        /// </summary>
        public void CreateBase<T>(System.Xml.XmlReader reader, T obj) where T : Base
        {
            obj.Lock = new Lock();
            obj.Id = this.CreateId(reader);
            obj.Group = this.CreateGroupId(reader);
            obj.IsNew = true;
            obj.Memory = new List<string>();
        }

        /// <summary>
        /// Reads days, hours, minutes and seconds, each 0 when missing, then closes the reader.
        /// </summary>
        public Duration CreateDuration(System.Xml.XmlReader reader)
        {
            reader.Read();
            Duration duration = new Duration();
            int days, hours, minutes;
            var seconds = 0;
            int.TryParse(reader.GetAttribute("days"), out days);
            int.TryParse(reader.GetAttribute("hours"), out hours);
            int.TryParse(reader.GetAttribute("minutes"), out minutes);
            int.TryParse(reader.GetAttribute("seconds"), out seconds);
            duration.Days = days;
            duration.Hours = hours;
            duration.Minutes = minutes;
            duration.Seconds = seconds;
            reader.Close();
            return duration;
        }

        /// <summary>
        /// A later icon or groupIcon element overwrites an earlier one.
        /// </summary>
        public IconInfo CreateIconInfo(System.Xml.XmlReader reader)
        {
            var iconInfo = new IconInfo();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "icon")
                {
                    iconInfo.IconId = reader.GetAttribute("id");
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "groupIcon")
                {
                    iconInfo.GroupIconId = reader.GetAttribute("id");
                }
            }

            return iconInfo;
        }

        /// <summary>
        /// For each of title, description and subtitle, an i18n id above 0 stores the id and its
        /// translated text, which Localize refreshes later. Without such an id, the element text is
        /// used as it is. Fields that do not appear stay empty strings.
        /// </summary>
        public DescriptionInfo CreateDescriptionInfo(System.Xml.XmlReader reader)
        {
            var description = new DescriptionInfo();
            description.Description = string.Empty;
            description.Subtitle = string.Empty;
            description.Title = string.Empty;
            var tId = 0;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "title")
                {
                    tId = this.GetTranslationId(reader);
                    if (tId > 0)
                    {
                        description.TitleId = tId;
                        description.Title = GetTranslation(tId);
                    }
                    else
                    {
                        description.Title = reader.ReadString();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "description")
                {
                    tId = this.GetTranslationId(reader);
                    if (tId > 0)
                    {
                        description.DescriptionId = tId;
                        description.Description = GetTranslation(tId);
                    }
                    else
                    {
                        description.Description = reader.ReadString();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "subtitle")
                {
                    tId = this.GetTranslationId(reader);
                    if (tId > 0)
                    {
                        description.SubtitleId = tId;
                        description.Subtitle = GetTranslation(tId);
                    }
                    else
                    {
                        description.Subtitle = reader.ReadString();
                    }
                }
            }

            return description;
        }

        public LookInfo CreateLookInfo(System.Xml.XmlReader reader)
        {
            var lookInfo = new LookInfo();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "body")
                {
                    lookInfo.BodyIconId = reader.GetAttribute("id");
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "head")
                {
                    lookInfo.HeadIconId = reader.GetAttribute("id");
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "hair")
                {
                    lookInfo.HairIconId = reader.GetAttribute("id");
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "armEquiped")
                {
                    lookInfo.ArmEquipedIconId = reader.GetAttribute("id");
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "armNotEquiped")
                {
                    lookInfo.ArmNotEquipedIconId = reader.GetAttribute("id");
                }
            }

            return lookInfo;
        }

        /// <summary>
        /// Takes the id parameter, or the id attribute when no id is passed. resource_random is
        /// replaced by the id of one random resource chosen at parse time, so separate calls can
        /// pick different resources. The item is looked up in Collection while parsing.
        /// </summary>
        public ItemModifier CreateItemModifier(XmlReader reader, string id = null)
        {
            reader.Read();

            // Backup if not sending in parameter id
            if (id == null)
            {
                id = reader.GetAttribute("id");
            }

            if (id == "resource_random")
            {
                id = BuffHelper.GetRandomResource().Id;
            }

            var modifier = new ItemModifier();
            this.CreateModifier<ItemModifier>(reader, modifier);
            modifier.Item = Collection.GetObject<Item>(id);
            return modifier;
        }

        public ItemAmountModifier CreateItemAmountModifier(System.Xml.XmlReader reader)
        {
            reader.Read();
            var modifier = new ItemAmountModifier();
            this.CreateModifier<ItemAmountModifier>(reader, modifier);
            return modifier;
        }

        public EnergyModifier CreateEnergyModifier(System.Xml.XmlReader reader)
        {
            reader.Read();
            var modifier = new EnergyModifier();
            this.CreateModifier<EnergyModifier>(reader, modifier);
            return modifier;
        }

        /// <summary>
        /// The type attribute is required and parsed case-insensitively.
        /// </summary>
        public SkillModifier CreateSkillModifier(System.Xml.XmlReader reader)
        {
            reader.Read();
            var modifier = new SkillModifier();
            this.CreateModifier<SkillModifier>(reader, modifier);
            modifier.Type = (SkillType)Enum.Parse(typeof(SkillType), reader.GetAttribute("type"), true);
            return modifier;
        }

        public DurationModifier CreateDurationModifier(System.Xml.XmlReader reader)
        {
            reader.Read();
            var modifier = new DurationModifier();
            this.CreateModifier<DurationModifier>(reader, modifier);
            return modifier;
        }

        /// <summary>
        /// Reads min, max, current and both percentages as numbers, each 0 when missing. A max or
        /// current attribute that is present but not a number is kept as a name in TargetMax or
        /// TargetCurrent. When neither name is set, a non-zero percentCurrent sets TargetCurrent to
        /// percentCurrent and a non-zero percentMax sets it to percentMax; with both non-zero,
        /// percentMax wins because it is assigned second.
        /// </summary>
        public void CreateModifier<T>(System.Xml.XmlReader reader, T modifier) where T : Modifier
        {
            var min = (float)0;
            var max = (float)0;
            var current = (float)0;
            var percentCur = (float)0;
            var percentMax = (float)0;
            float.TryParse(reader.GetAttribute("percentCurrent"), out percentCur);
            float.TryParse(reader.GetAttribute("percentMax"), out percentMax);
            float.TryParse(reader.GetAttribute("min"), out min);
            if (!float.TryParse(reader.GetAttribute("max"), out max))
            {
                modifier.TargetMax = reader.GetAttribute("max");
            }
            if (!float.TryParse(reader.GetAttribute("current"), out current))
            {
                modifier.TargetCurrent = reader.GetAttribute("current");
            }

            modifier.Current = current;
            modifier.Min = min;
            modifier.Max = max;
            modifier.PercentMax = percentMax;
            modifier.PercentCurrent = percentCur;

            if (string.IsNullOrEmpty(modifier.TargetCurrent) && string.IsNullOrEmpty(modifier.TargetMax))
            {
                if (!Mathf.Approximately(modifier.PercentCurrent, 0))
                {
                    modifier.TargetCurrent = "percentCurrent";
                }
                if (!Mathf.Approximately(modifier.PercentMax, 0))
                {
                    modifier.TargetCurrent = "percentMax";
                }
            }
        }

        /// <summary>
        /// Id comes from the id attribute, and level defaults to 0. Category is parsed
        /// case-insensitively and defaults to Normal; Enum.Parse throws on an unknown name. Only
        /// the exact text true makes the tier visible.
        /// </summary>
        public Tier CreateTier(System.Xml.XmlReader reader)
        {
            reader.Read();
            Tier tier = new Tier();
            tier.Id = this.CreateId(reader);
            var level = 0;
            if (int.TryParse(reader.GetAttribute("level"), out level))
            {
                tier.Level = level;
            }
            else
            {
                tier.Level = 0;
            }
            if (reader.GetAttribute("category") != null)
            {
                tier.Category = (BuildCategory)Enum.Parse(typeof(BuildCategory), reader.GetAttribute("category"), true);
            }
            else
            {
                tier.Category = BuildCategory.Normal;
            }

            tier.Visible = reader.GetAttribute("visible") == "true" ? true : false;
            return tier;
        }

        public string CreateId(System.Xml.XmlReader reader)
        {
            return reader.GetAttribute("id");
        }

        /// <summary>
        /// The group is the element's own name, such as build or person.
        /// </summary>
        public string CreateGroupId(System.Xml.XmlReader reader)
        {
            return reader.Name;
        }

        public int CreateLevel(System.Xml.XmlReader reader)
        {
            var level = 1;
            int.TryParse(reader.GetAttribute("level"), out level);
            return level;
        }

        /// <summary>
        /// An id of 0 gives null without asking Localization.
        /// </summary>
        public string GetTranslation(int tId)
        {
            if (tId == 0) return null;
            return Localization.Get(tId);
        }

        /// <summary>
        /// A missing or non-numeric i18n attribute gives 0, which callers treat as no translation.
        /// </summary>
        public int GetTranslationId(System.Xml.XmlReader reader)
        {
            var tId = 0;
            int.TryParse(reader.GetAttribute("i18n"), out tId);
            return tId;
        }
        #endregion
        #region Sort Comparer

        /// <summary>
        /// Orders builds by tier id ignoring case, with the fire tier after every other tier, then
        /// by tier level, then by Tier.Order, and finally by id. FixBuildings relies on this to
        /// place each tier's levels next to each other in ascending order.
        /// </summary>
        private static int CompareBuilds(Build a, Build b)
        {
            // InvariantCultureIgnoreCase treats House and house as the same tier.
            int strIdx = string.Compare(a.Tier.Id, b.Tier.Id, StringComparison.InvariantCultureIgnoreCase);
            var lvlIdx = a.Tier.Level == b.Tier.Level ? 0 :
                         a.Tier.Level < b.Tier.Level ? -1 : 1;
            var ordIdx = a.Tier.Order == b.Tier.Order ? 0 :
                         a.Tier.Order < b.Tier.Order ? -1 : 1;
            // Need to push firepit back in line as it will be the one triggering  massive tool buff unlocks.
            var fireA = a.Tier.Id.Equals("fire");
            var fireB = b.Tier.Id.Equals("fire");
            // The fire tier compares as 1 against any other tier and 0 against itself, which
            // places it last.
            if (fireA && fireB)
            {
                strIdx = 0;
            }
            else if (fireA && !fireB)
            {
                strIdx = 1;
            }
            else if (fireB && !fireA)
            {
                strIdx = -1;
            }

            if (strIdx == 0)
            {
                if (lvlIdx == 0)
                {
                    if (ordIdx == 0)
                    {
                        // When both ids end in an integer after the last underscore, the prefixes
                        // are compared first with underscores removed, then the numbers as
                        // integers. Example: build_hut_2 sorts before build_hut_10, which a plain
                        // string compare would reverse. Otherwise the whole ids are compared
                        // ignoring case.
                        var firstSplit = a.Id.Split('_');
                        var secondSplit = b.Id.Split('_');

                        if (int.TryParse(firstSplit[firstSplit.Length - 1], out int firstNumber) && int.TryParse(secondSplit[secondSplit.Length - 1], out int secondNumber))
                        {
                            var firstName = string.Empty;
                            var secondName = string.Empty;
                            for (int i = 0; i < firstSplit.Length - 1; i++)
                            {
                                firstName += firstSplit[i];
                            }
                            for (int i = 0; i < secondSplit.Length - 1; i++)
                            {
                                secondName += secondSplit[i];
                            }

                            var cli = string.Compare(firstName, secondName, StringComparison.InvariantCultureIgnoreCase);

                            if (cli != 0) { return cli; }

                            return firstNumber == secondNumber ? 0 : firstNumber < secondNumber ? -1 : 1;
                        }
                        else
                        {
                            return string.Compare(a.Id, b.Id, StringComparison.InvariantCultureIgnoreCase);
                        }
                    }
                    else { return ordIdx; }
                }
                else { return lvlIdx; }
            }
            else { return strIdx; }
        }
        #endregion
    }
}
