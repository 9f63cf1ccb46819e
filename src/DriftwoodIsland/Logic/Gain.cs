/*
 * Applies reward and effect blocks written as XML to the game state. Parse finds the first gain
 * element, or an init element when there is no gain, and hands each of its child elements to a
 * handler chosen by the element's name. Most handlers resolve their targets with Filter.Parse
 * against the origin object, change those targets, and, while IsNew is set, queue view refreshes
 * on AnimationSequence. Parse(TriggeredWant) stores the want in a static field before dispatch,
 * because the story handler reads its check progress from there, and it resets the want
 * afterwards. The Find methods only scan XML for modifier or upgrade elements and return them
 * without applying anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using System.Xml;
using System.Xml.XPath;
using VelmeRel.Game.Garden;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	using static DriftwoodIsland.Data.Collection;
	public static class Gain
	{
		/// <summary>
		/// The want most recently passed to Parse(TriggeredWant). GainStory reads its check
		/// progress, so a story gain reached through the string overload sees whichever want was
		/// stored last, and one must have been stored at all.
		/// </summary>
		private static TriggeredWant currentTriggeredWant;
		
		/// <summary>
		/// Global switch read by the handlers. While it is true they queue refresh animations for
		/// changed views, and GainUnlock marks freshly unlocked objects as new. While it is false
		/// they change state only. Callers set it from outside.
		/// </summary>
		public static bool IsNew = true;
		
		/// <summary>
		/// Element names the Find methods stop on. quarryShow is handled by Parse but is not listed
		/// here, so the scanners treat it like any other element.
		/// </summary>
		private static List<string> commands = new List<string>()
		{
			"unlock",
			"lock",
			"story",
			"itemModifier",
			"skillModifier",
			"energyModifier",
			"healthModifier",
			"itemAmountModifier",
			"durationModifier",
			"upgrade",
			"world",
			"login",
			"rateApp",
			"likePage",
			"inviteFriends",
			"support",
			"addMemory",
			"removeMemory",
			"cap",
			"liveEvent",
			"generate",
			"potions",
			"pearls",
			"manager",
			"select",
			"gardenReward",
            "damselCastle"
        };

		/// <summary>
		/// Collects every energyModifier element anywhere in the XML without applying it. Any
		/// exception ends the scan silently and the modifiers found so far are returned, so
		/// malformed XML yields a partial or empty list rather than an exception.
		/// </summary>
		public static List<EnergyModifier> FindEnergyModifiers(string xml)
		{
			List<EnergyModifier> energyModifier = new List<EnergyModifier>();
			try
			{
				XmlReader xmlReader = Factory.CreateXMLReader(xml);
				while (xmlReader.Read())
				{
					// ReadOuterXml consumes the whole element and leaves the reader on the node
					// after it. This inner loop therefore continues while consecutive siblings are
					// command elements, and commands of other names are consumed and dropped.
					while (xmlReader.NodeType == XmlNodeType.Element && Gain.commands.IndexOf(xmlReader.Name) > -1)
					{
						string name = xmlReader.Name;
						string str = xmlReader.ReadOuterXml();
						string str1 = name;
						if (str1 == "energyModifier")
						{
							EnergyModifier item = Gain.GetEnergyModifier(str);
							if (item != null)
							{
								energyModifier.Add(item);
							}
						}
					}
				}
			}
			catch
			{
			}
			return energyModifier;
		}

		/// <summary>
		/// Same scan as FindEnergyModifiers but for skillModifier elements, with the same silent
		/// fallback to a partial list on errors.
		/// </summary>
		public static List<SkillModifier> FindSkillModifiers(string xml)
		{
			List<SkillModifier> skillModifier = new List<SkillModifier>();
			try
			{
				XmlReader xmlReader = Factory.CreateXMLReader(xml);
				while (xmlReader.Read())
				{
					while (xmlReader.NodeType == XmlNodeType.Element && Gain.commands.IndexOf(xmlReader.Name) > -1)
					{
						string name = xmlReader.Name;
						string str = xmlReader.ReadOuterXml();
						string str1 = name;
						if (str1 == "skillModifier")
						{
							SkillModifier item = Gain.GetSkillModifier(str);
							if (item != null)
							{
								skillModifier.Add(item);
							}
						}
					}
				}
			}
			catch
			{
			}
			return skillModifier;
		}

		/// <summary>
		/// Returns the from and to locations of the first upgrade element whose ids both resolve to
		/// Location objects, as a two-item list in that order, or null when there is none. Unlike
		/// the other scanners it has no try/catch, so reader errors propagate to the caller.
		/// </summary>
		public static List<Location> FindUpgrade(string xml)
		{
			List<Location> locations = null;
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			while (xmlReader.Read())
			{
				// The loop body always exits after one command element. A command with another
				// name, or an upgrade with a missing attribute, unknown id or non-location target,
				// breaks out, and the outer Read then continues into that element's children and
				// beyond.
				while (xmlReader.NodeType == XmlNodeType.Element && Gain.commands.IndexOf(xmlReader.Name) > -1)
				{
					string name = xmlReader.Name;
					string str1 = name;
					if (str1 != null && str1 == "upgrade")
					{
						string attribute = xmlReader.GetAttribute("from");
						string str2 = xmlReader.GetAttribute("to");
						if (string.IsNullOrEmpty(attribute))
						{
							break;
						}
						if (string.IsNullOrEmpty(str2))
						{
							break;
						}
						Base @object = Collection.GetObject(attribute);
						Base @base = Collection.GetObject(str2);
						if (@object == null)
						{
							break;
						}
						if (@base == null)
						{
							break;
						}
						Location location = @object as Location;
						Location location1 = @base as Location;
						if (location != null && location1 != null)
						{
							locations = new List<Location>()
							{
								location,
								location1
							};
							return locations;
						}
					}
					break;
				}
			}
			return locations;
		}

		/// <summary>
		/// Order matters here. The content is dispatched while currentTriggeredWant still holds its
		/// progress. Only afterwards is the want detached and its check reset to untriggerable with
		/// progress -1, so the same trigger is not applied twice.
		/// </summary>
		public static void Parse(TriggeredWant triggerWant)
		{
			Gain.currentTriggeredWant = triggerWant;
			Gain.Parse(Gain.currentTriggeredWant.want.Content, Gain.currentTriggeredWant.origin);
			Gain.currentTriggeredWant.want = null;
			Gain.currentTriggeredWant.checkInfo.canTrigger = false;
			Gain.currentTriggeredWant.checkInfo.progress = -1f;
			Gain.currentTriggeredWant.origin = null;
		}

		/// <summary>
		/// Only the first gain element in document order is used; an init element is used only when
		/// no gain exists. Only its direct children are dispatched, in document order, and names
		/// without a case are ignored.
		/// </summary>
		public static void Parse(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			XPathDocument xPathDocument = new XPathDocument(xmlReader);
			XPathNavigator xPathNavigator = xPathDocument.CreateNavigator();
			// The //gain search covers the whole document. When a nested gain's outer XML is
			// re-parsed, the nested element itself is found, and its children run with the same
			// origin.
			XPathNavigator xPathNavigator1 = xPathNavigator.SelectSingleNode("//gain");
			XPathNavigator xPathNavigator2 = xPathNavigator1 ?? xPathNavigator.SelectSingleNode("//init");
			if (xPathNavigator2 == null)
			{
				return;
			}
			XPathNodeIterator xPathNodeIterators = xPathNavigator2.Select("./child::*");
			foreach (XPathNavigator xPathNavigator3 in xPathNodeIterators)
			{
				string outerXml = xPathNavigator3.OuterXml;
				string name = xPathNavigator3.Name;
				switch (name)
				{
					case "gain":
					{
						Gain.Parse(outerXml, origin);
						break;
					}
					case "unlock":
					{
						Gain.GainUnlock(outerXml, origin);
						break;
					}
					case "lock":
					{
						Gain.GainLock(outerXml, origin);
						break;
					}
					case "story":
					{
						Gain.GainStory(outerXml, origin);
						break;
					}
					case "itemModifier":
					{
						Gain.GainItemModifier(outerXml, origin);
						break;
					}
					case "skillModifier":
					{
						Gain.GainSkillModifier(outerXml, origin);
						break;
					}
					case "energyModifier":
					{
						Gain.GainEnergyModifier(outerXml, origin);
						break;
					}
					case "itemAmountModifier":
					{
						Gain.GainItemAmountModifier(outerXml, origin);
						break;
					}
					case "durationModifier":
					{
						Gain.GainDurationModifier(outerXml, origin);
						break;
					}
					case "upgrade":
					{
						Gain.GainUpgrade(outerXml);
                        break;
					}
					case "world":
					{
						Gain.GainWorld(outerXml);
                        break;
					}
					case "login":
					{
						Gain.GainLogin(outerXml);
                        break;
					}
					case "rateApp":
					{
						Gain.GainRateApp(outerXml);
                        break;
					}
					case "likePage":
					{
						Gain.GainLikePage(outerXml);
                        break;
					}
					case "inviteFriends":
					{
						Gain.GainInviteFriends(outerXml);
                        break;
					}
					case "support":
					{
						Gain.GainSupport(outerXml);
                        break;
					}
					case "addMemory":
					{
						Gain.GainAddMemory(outerXml, origin);
                        break;
					}
					case "removeMemory":
					{
						Gain.GainRemoveMemory(outerXml, origin);
                        break;
					}
					case "cap":
					{
						Gain.GainCap(outerXml, origin);
                        break;
					}
					case "liveEvent":
					{
                        Gain.GainLiveEvent(outerXml, origin);
						break;
					}
					case "generate":
					{
						Gain.GainGenerate(outerXml);
						break;
					}
					case "potions":
					{
						Gain.GainPotions(outerXml, origin);
						break;
					}
					case "pearls":
					{
						Gain.GainPearls(outerXml);
						break;
					}
					case "manager":
					{
						Gain.GainManager(outerXml, origin);
						break;
					}
					case "select":
					{
						Gain.GainSelect(outerXml, origin);
						break;
					}
					case "gardenReward":
					{
						Gain.GainGardenReward(outerXml, origin);
						break;
					}
					case "damselCastle":
					{
						Gain.GainDamselStage(outerXml, origin);
						break;
					}
					case "quarryShow":
					{
						Gain.GainQuarryShow();
						break;
					}
				}
			}
			xmlReader.Close();
		}

		/// <summary>
		/// Sets the live event's damsel stage to the one after the given id; for example, id="2"
		/// sets stage 3. int.Parse throws when the attribute is missing or is not an integer.
		/// </summary>
		private static void GainDamselStage(string xml, Base origin)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(xml);
			XmlNode xmlNode = xmlDocument.SelectSingleNode("/damselCastle");
			var damselStageId = int.Parse(xmlNode.Attributes["id"].Value);
			LiveEventDispatcher.instance.SetDamselStage(damselStageId + 1);
		}

		private static void GainQuarryShow()
		{
			LiveEventDispatcher.instance.ShowDamselQuarry();
		}

		/// <summary>
		/// Adds amount to one of the three special counters in the garden save and writes the save
		/// back. The amount and type attributes are required. An unrecognised type still rewrites
		/// the save, unchanged.
		/// </summary>
		private static void GainGardenReward(string xml, Base origin)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(xml);
			XmlNode xmlNode = xmlDocument.SelectSingleNode("/gardenReward");
			int amount = int.Parse(xmlNode.Attributes["amount"].Value);
            string rewardType = xmlNode.Attributes["type"].Value;

            // Load the garden save game
            GardenSaveGame sSaveGame = null;
            // While the garden dialog is open, its own save game is used, so the increment builds
            // on the dialog's in-memory values and UpdateSpecialValues below can show the result.
            // Otherwise the stored JSON is loaded, or a fresh save is created when none is stored.
            if (DialogGarden.instance.IsVisible)
            {
                sSaveGame = DialogGarden.instance.FetchSaveGame();
            }
            else
            {
                var json = Collection.LoadGardenData("garden");
                if (!string.IsNullOrEmpty(json))
                {
                    sSaveGame = GardenSaveGame.FromJson(json);
                }
                else
                {
                    sSaveGame = new GardenSaveGame();
                }
            }

            if (sSaveGame != null)
            {
                switch (rewardType)
                {
                    case "bomb":
                        sSaveGame.specialBomb += amount;
                        break;
                    case "moves":
                        sSaveGame.specialFiveMoves += amount;
                        break;
                    case "discard":
                        sSaveGame.specialDiscard += amount;
                        break;
                }

                Collection.SaveGardenData("garden", sSaveGame.ToJson());

                if (DialogGarden.instance.IsVisible)
                {
                    DialogGarden.instance.UpdateSpecialValues(sSaveGame);
                }
            }
        }

		/// <summary>
		/// Picks num distinct children of a select element at random, weighted by their
		/// selectChance attributes, and applies each pick as its own gain block. selectItem
		/// children may carry a check part and a content part; other children are applied as they
		/// are.
		/// </summary>
		private static void GainSelect(string xml, Base origin)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.LoadXml(xml);
			XmlNode xmlNode = xmlDocument.SelectSingleNode("/select");
			int num = int.Parse(xmlNode.Attributes["num"].Value);
			XmlNodeList xmlNodeLists = xmlDocument.SelectNodes("/select/child::*");

			// Filter duplicates
			List<XmlNode> xmlNodes = xmlNodeLists.Cast<XmlNode>().Distinct().ToList();

            // Sort out every selectItem with unfulfilled check
            for (var i = xmlNodes.Count - 1; i >= 0; i--)
            {
                // Walking backwards lets RemoveAt drop an entry without shifting the entries still
                // to be visited.
                var singleXmlNode = xmlNodes[i];
                if (singleXmlNode.Name == "selectItem")
                {
                    var checkNode = singleXmlNode.SelectSingleNode("./check");
                    if (checkNode != null)
                    {
                        // The check's inner XML is wrapped in a check root so Check.Parse sees a
                        // complete document. Items whose check fails are removed before any weight
                        // is counted, while items without a check always stay.
                        var checkResult = Check.Parse(Gain.WrapInCheck(checkNode.InnerXml), origin);
                        if (!checkResult.canTrigger)
                        {
                            xmlNodes.RemoveAt(i);
                        }
                    }
                }
            }

			// num is limited to the number of remaining candidates and raised to at least 1, so
			// asking for 5 out of 3 candidates picks all 3.
			num = Mathf.Clamp(num, 1, xmlNodes.Count);

			if (num > xmlNodes.Count) {
				return;
			}

			for (int i = 0; i < num; i++) {
				// Weights are rebuilt every round because the previous pick was removed from
				// xmlNodes. A missing or non-integer selectChance counts as 1, so unweighted
				// children are equally likely.
				List<int> weights = xmlNodes.ConvertAll(
					x =>
					{
						XmlNode weightAttribute = x.Attributes.GetNamedItem("selectChance");
						int selectChance = 1;
						if (weightAttribute == null)
						{
							selectChance = 1;
						}
						else if (int.TryParse(weightAttribute.Value, out selectChance) == false)
						{
							selectChance = 1;
						}

						return selectChance;
					});

				int total = 0;
				weights.ForEach(x => total += x);

				// Random.Range with int arguments excludes the upper bound, so rand lies between 0
				// and total-1.
				int rand = UnityEngine.Random.Range(0, total);

				// Let's say we have 3 items with chances of 30, 60, 90
				int lastCheck = 0;
				int sum = 0;

				// Each candidate owns the half-open range from lastCheck up to sum. With weights
				// 30, 60 and 90 the total is 180 and the ranges are [0,30), [30,90) and [90,180),
				// so a roll of 100 picks the third candidate.
				for (int j = 0; j < weights.Count; j++)
				{
					lastCheck = sum;
					sum = lastCheck + weights[j];

					if (rand >= lastCheck && rand < sum)
					{
						XmlNode node = xmlNodes[j];
						if (node.Name == "selectItem")
						{
							// For a selectItem only the content part is applied. Without a content
							// part the whole inner XML is wrapped, and a check child in it is
							// dispatched under the name check, which Parse has no case for.
							var contentNode = node.SelectSingleNode("./content");
							if (contentNode != null)
							{
								node = contentNode;
							}
							Gain.Parse(Gain.WrapInGain(node.InnerXml), origin);
							// Removing the picked node stops it from being chosen in a later
							// round. The break ends the scan, because index j now points at a
							// different node.
							xmlNodes.RemoveAt(j);
						}
						else
						{
							Gain.Parse(Gain.WrapInGain(node.OuterXml), origin);
							xmlNodes.RemoveAt(j);
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// Turns a fragment into a standalone document with a gain root, so Parse finds it through
		/// its //gain search. The fragment may hold several sibling elements.
		/// </summary>
		private static string WrapInGain(string str)
		{
			return
				$"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
					"<gain>\n" +
					$"\t{str}\n" +
					"</gain>";
		}

		/// <summary>
		/// Same wrapping, but with a check root, for Check.Parse.
		/// </summary>
		private static string WrapInCheck(string str)
		{
			return
				$"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
				"<check>\n" +
				$"\t{str}\n" +
				"</check>";
		}

		/// <summary>
		/// Resolves the location the manager element applies to. A Story origin gives its location
		/// and people, and a Location origin gives itself. The location's assigned people, when
		/// present, replace the story's people. Without a location the method returns before
		/// reading the XML.
		/// </summary>
		private static void GainManager(string xml, Base origin)
		{
			Location location = null;
			List<Person> people = null;

			Story story = origin as Story;

			if (story == null)
			{
				location = origin as Location;
			}
			else
			{
				location = story.Location;
				if (story.People != null && story.People.Count > 0)
				{
					people = story.People.ToList();
				}
			}

			if (location == null)
			{
				return;
			}

			if (location.Assignment != null && location.Assignment.People != null && location.Assignment.People.Count > 0)
			{
				people = location.Assignment.People.ToList();
			}

			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();

			string bud = xmlReader.GetAttribute("id");

		    if (location != null)
		    {
		        switch (bud)
		        {
		            case "grind":
					break;
		            case "pirates":
					break;
		        }
		    }
		}

		/// <summary>
		/// Creates one generated bird when type is "bird" and both skill and rarity are given;
		/// other types or missing attributes do nothing. Enum.Parse ignores case here, but throws
		/// for a name that is not a member of SkillType or RarityType.
		/// </summary>
		private static void GainGenerate(string xml)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();

			var type = xmlReader.GetAttribute("type");
			var skill = xmlReader.GetAttribute("skill");
			var rarity = xmlReader.GetAttribute("rarity");

			if (string.IsNullOrEmpty(type))
			{
				return;
			}

			if (type == "bird" && !string.IsNullOrEmpty(skill) && !string.IsNullOrEmpty(rarity))
			{
				var skillType = (SkillType)Enum.Parse(typeof(SkillType), skill, true);
				var rarityType = (RarityType)Enum.Parse(typeof(RarityType), rarity, true);
				var person = GardenHelper.GenerateBird(skillType, rarityType);
				// The new person is added to the collection before OnPeopleAdd listeners are told
				// about it in a one-element list.
				Collection.AddObject(person);
				Work.OnPeopleAdd.Invoke(new List<Person> {person});
			}
		}

		/// <summary>
		/// Passes the reward attribute, which may be null, together with the id and origin to the
		/// live event dispatcher. A missing or empty id does nothing.
		/// </summary>
		private static void GainLiveEvent(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();

			var id = xmlReader.GetAttribute("id");
			var reward = xmlReader.GetAttribute("reward");

			if (string.IsNullOrEmpty(id))
			{
				return;
			}

		    LiveEventDispatcher.instance.Reward(id, reward, origin);
        }

		/// <summary>
		/// Sets the storage cap of items from the element's values. Targets come from Filter.Parse
		/// unless an id attribute is given, in which case only that item is used. An id that does
		/// not resolve to an Item leaves nothing to change, because the is-check below skips it.
		/// </summary>
		private static void GainCap(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			List<Base> list = Filter.Parse(xml, origin);
			var id = xmlReader.GetAttribute("id");
			if (id != null)
			{
				var obj = Collection.GetObject<Item>(id);
				list = new List<Base>();
				list.Add(obj);
			}

			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] is Item)
				{
					Item item = list[i] as Item;
					ItemModifier itemModifier = Factory.CreateItemModifier(xmlReader.ReadSubtree(), item.Id);
					// Items with unlimited amounts, items with no amount, and the resource_gem and
					// resource_essence items are never capped.
					if (item.Amount != null && item.Amount.Unlimited == false && item.Id != "resource_gem" &&
					    item.Id != "resource_essence")
					{
						item.SetCap(itemModifier.Add(), "game");
					}
				}
			}
			if (IsNew)
			{
				var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(list);
				foreach (var basicView in groupsToBeRefreshed)
				{
					AnimationSequence.Add(basicView.RefreshDelay(0f, 0f));
				}
			}
		}

		/// <summary>
		/// Records the id attribute in the memory list of every filtered target. The list is
		/// created on first use, and targets that already hold the id are skipped, so repeating the
		/// gain has no further effect.
		/// </summary>
		private static void GainAddMemory(string xml, Base origin)
		{
			List<Base> bases = Filter.Parse(xml, origin);
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();

			string id = xmlReader.GetAttribute("id");
			for (int i = 0; i < bases.Count; i++)
			{
				if (bases[i].Memory == null)
				{
					bases[i].Memory = new List<string>();
				}

				if (!bases[i].Memory.Contains(id))
				{
					bases[i].Memory.Add(id);
				}
			}
		}

		/// <summary>
		/// Removes the id from each filtered target's memory. Targets without a memory list, or
		/// without the id, are left alone.
		/// </summary>
		private static void GainRemoveMemory(string xml, Base origin)
		{
			List<Base> bases = Filter.Parse(xml, origin);
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();

			string id = xmlReader.GetAttribute("id");
			for (int i = 0; i < bases.Count; i++)
			{
				if (bases[i].Memory != null && bases[i].Memory.Contains(id))
				{
					bases[i].Memory.Remove(id);
				}
			}
		}

		/// <summary>
		/// Opens a pre-filled support mail through the platform's URL handler; the element's
		/// content is not read.
		/// </summary>
		private static void GainSupport(string xml)
		{
			Application.OpenURL("mailto:support@studio.example?subject=Feedback%20Tinker%20Island");
		}

		private static void GainInviteFriends(string xml)
		{
		}

		/// <summary>
		/// The analytics event is sent before the external page is opened.
		/// </summary>
		private static void GainLikePage(string xml)
		{
			AnalyticsManager.SendEvent("social_event", new Dictionary<string, object>(){{"context","FB like page"}});
			Application.OpenURL("fb://page/YOUR_FACEBOOK_PAGE_ID");
		}

		/// <summary>
		/// Same pattern for the store rating page: the analytics event first, then the external
		/// link.
		/// </summary>
		private static void GainRateApp(string xml)
		{
			AnalyticsManager.SendEvent("social_event", new Dictionary<string, object>(){{"context","Rate App"}});

			Application.OpenURL("https://itunes.apple.com/cn/app/idYOUR_APPLE_APP_ID");
		}

		/// <summary>
		/// Reads the service attribute of the parsed document's first child, using null when the
		/// attribute is absent.
		/// </summary>
		private static void GainLogin(string xml)
		{
			XmlNode xmlNode = Factory.CreateXmlDocument(xml);
			xmlNode = xmlNode.FirstChild;
			string value = (xmlNode.Attributes["service"] != null ? xmlNode.Attributes["service"].Value : null);
			if (!string.IsNullOrEmpty(value))
			{
				string str = value;
				if (str != null)
				{
					if (str == "facebook")
					{
						return;
					}
					else if (str == "kongregate")
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Each use attribute is optional and applied on its own. Only values that bool.TryParse
		/// accepts, "true" or "false" in any case, change a world flag, and each change queues a
		/// refresh of the views showing it. For example, useParts="true" sets UseParts and
		/// refreshes the explore and build views, while useBottle="1" is ignored.
		/// </summary>
		private static void GainWorld(string xml)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			bool flag;
			if (bool.TryParse(xmlReader.GetAttribute("useParts"), out flag))
			{
				Collection.World.UseParts = flag;
				AnimationSequence.Add(Game.ExploreView.RefreshDelay(0f, 0f));
				AnimationSequence.Add(Game.BuildView.RefreshDelay(0f, 0f));
			}
			bool flag1 = false;
			if (bool.TryParse(xmlReader.GetAttribute("useSteamEngine"), out flag1))
			{
				Collection.World.UseSteamEngine = flag1;
				AnimationSequence.Add(Game.CampView.RefreshDelay(0f, 0f));
			}
			bool flag2 = false;
			if (bool.TryParse(xmlReader.GetAttribute("useBottle"), out flag2))
			{
				Collection.World.UseBottle = flag2;
				AnimationSequence.Add(Game.CampView.RefreshDelay(0f, 0f));
			}
			bool flag3 = false;
			if (bool.TryParse(xmlReader.GetAttribute("usePackage"), out flag3))
			{
				Collection.World.UsePackage = flag3;
				AnimationSequence.Add(Game.CampView.RefreshDelay(0f, 0f));
			}

			bool flag4 = false;
			if (bool.TryParse(xmlReader.GetAttribute("useNewBuyerPack"), out flag4))
			{
				Collection.World.UseNewBuyerPack = flag4;
				AnimationSequence.Add(Game.CampView.RefreshDelay(0f, 0f));
			}

			bool flag5 = false;
			if (bool.TryParse(xmlReader.GetAttribute("usePearls"), out flag5))
			{
				Collection.World.UsePearls = flag5;
				// The pearls, heal and garden switches pass 0.5 as the first RefreshDelay
				// argument, unlike the other switches.
				AnimationSequence.Add(Game.BuildView.RefreshDelay(0.5f, 0f));
			}
			bool flag6 = false;
			if (bool.TryParse(xmlReader.GetAttribute("useHeal"), out flag6))
			{
				Collection.World.UseHeal = flag6;
				AnimationSequence.Add(Game.BuildView.RefreshDelay(0.5f, 0f));
			}
			bool flag7 = false;
			if (bool.TryParse(xmlReader.GetAttribute("useGarden"), out flag7))
			{
				Collection.World.UseGarden = flag7;
				AnimationSequence.Add(Game.BuildView.RefreshDelay(0.5f, 0f));
			}
		}

		/// <summary>
		/// Replaces the object named by from with the one named by to. Two locations go to
		/// BuildManager when the first is a Build, or to LaborManager when it is a Labor; other
		/// location kinds get no manager call but still get the refresh. Two persons go to
		/// PersonManager and are reported to analytics. A pair of mixed kinds matches neither
		/// branch.
		/// </summary>
		private static void GainUpgrade(string xml)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			string attribute = xmlReader.GetAttribute("from");
			string str = xmlReader.GetAttribute("to");
			Base objectOfOrigin = Collection.GetObject(attribute);
			Base @base = Collection.GetObject(str);

			Location location = objectOfOrigin as Location;
			Location destinationLocation = @base as Location;
			if (location != null && destinationLocation != null)
			{
				if (location is Build)
				{
					BuildManager.Instance.Upgrade(location as Build, destinationLocation as Build, true);
				}
				else if (location is Labor)
				{
					LaborManager.Instance.Upgrade(location as Labor, destinationLocation as Labor, true);
				}

				if (IsNew)
				{
					List<Base> bases = new List<Base>();
					bases.Add(objectOfOrigin as Location);
					bases.Add(@base as Location);
					var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(bases);
					foreach (var basicView in groupsToBeRefreshed)
					{
						AnimationSequence.Add(basicView.RefreshDelay(0.1f, 0.0f));
					}
				}
			}

			Person oldPerson = objectOfOrigin as Person;
			Person destinationPerson = @base as Person;
			if (oldPerson != null && destinationPerson != null)
			{
				PersonManager.Instance.Upgrade(oldPerson, destinationPerson);
				AnalyticsManager.SurvivorUnlock(destinationPerson.Id, "normal gameplay");
			}
		}

        /// <summary>
        /// Unlocks every filtered target. For each target that counts as new, it queues an
        /// animation from the origin's view to the target's view. The refresh queued after the loop
        /// covers all targets, including those skipped by continue.
        /// </summary>
        private static void GainUnlock(string xml, Base origin)
        {
            List<Base> bases = Filter.Parse(xml, origin);
            if (bases.Count > 0)
            {
                // Returning to the main screen is queued first, so the select, focus and icon
                // animations queued below play there.
                AnimationSequence.Add(Game.CloseToMain());
            }

            for (int i = 0; i < bases.Count; i++)
            {
                bases[i].Unlock();
                Person person = bases[i] as Person;
                if (person != null)
                {
                    // Unlocks are reported to analytics only for persons that are neither vanilla
                    // nor generated.
                    if (!person.IsVanilla() && string.IsNullOrEmpty(person.Generated))
                    {
                        AnalyticsManager.SurvivorUnlock(person.Id, "normal gameplay");
                    }
                }

                // A target is flagged as new only when the global IsNew is on and its Lock count
                // equals 1. Otherwise the flag is cleared and no animation is queued for that
                // target.
                if (IsNew && bases[i].Lock.Count == 1f)
                {
                    bases[i].IsNew = true;
                }
                else
                {
                    bases[i].IsNew = false;
                }

                if (bases[i].IsNew == false)
                {
                    continue;
                }

                Location originLocation = null;
                Location destinationLocation = null;

                // The origin location is the origin itself, or a story origin's location. Any
                // other origin leaves it null, which skips the animation.
                if (origin != null && origin is Location)
                {
                    originLocation = origin as Location;
                }
                else if (origin is Story)
                {
                    originLocation = (origin as Story).Location;
                }

                if (bases[i] != null && bases[i] is Location)
                {
                    destinationLocation = bases[i] as Location;
                }

                if (originLocation != null && destinationLocation != null)
                {
                    RectTransform fromTransform = null;
                    RectTransform toTransform = null;

                    if (originLocation is Explore)
                    {
                        fromTransform = Game.ExploreView.HandleView.AnimationTarget;

                        AnimationSequence.Add(Game.ExploreView.SelectDelay(originLocation as Explore));
                        // Focus is queued only when the origin explore location is not locked.
                        if (!originLocation.IsLocked())
                        {
                            AnimationSequence.Add(Game.ExploreView.FocusDelay(originLocation as Explore));
                        }

                        AnimationSequence.Add(Game.ExploreView.HandleView.RefreshDelay(0f, 0.2f));
                    }
                    else if (originLocation is Forage)
                    {
                        // A forage origin gets no select, focus or icon animation.
                        continue;
                    }
                    else if (originLocation is Build)
                    {
                        fromTransform = Game.BuildView.HandleView.AnimationTarget;

                        AnimationSequence.Add(Game.BuildView.SelectDelay(originLocation as Build));
                        AnimationSequence.Add(Game.BuildView.FocusDelay(originLocation as Build));
                        AnimationSequence.Add(Game.BuildView.HandleView.RefreshDelay(0f, 0.2f));
                    }
                    else if (originLocation is Labor)
                    {
                        fromTransform = Game.LaborView.HandleView.AnimationTarget;

                        AnimationSequence.Add(Game.LaborView.SelectDelay(originLocation as Labor));
                        AnimationSequence.Add(Game.LaborView.FocusDelay(originLocation as Labor));
                        AnimationSequence.Add(Game.LaborView.HandleView.RefreshDelay(0f, 0.2f));
                    }

                    // The origin's selection animations are already queued at this point. The icon
                    // flight is skipped when both locations are the same kind, and for explore
                    // destinations.
                    if (destinationLocation.GetType() == originLocation.GetType())
                    {
                        continue;
                    }

                    if (destinationLocation is Explore)
                    {
                        continue;
                    }
                    else if (destinationLocation is Forage)
                    {
                        toTransform = Game.ForageView.HandleView.AnimationTarget;
                    }
                    else if (destinationLocation is Build)
                    {
                        toTransform = Game.BuildView.HandleView.AnimationTarget;
                    }
                    else if (destinationLocation is Labor)
                    {
                        toTransform = Game.LaborView.HandleView.AnimationTarget;
                    }

                    // The icon flies from the origin view's handle to the destination view's
                    // handle. For a destination that is not a forage, build or labor location, the
                    // target transform stays null.
                    if (destinationLocation.IsNew == true)
                        AnimationSequence.AnimateIcon(destinationLocation, fromTransform, toTransform, 1, 1f, 0f, false);
                }
            }

            if (IsNew)
            {
                var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(bases);
                foreach (var basicView in groupsToBeRefreshed)
                {
                    AnimationSequence.Add(basicView.RefreshDelay(0.1f, 0.0f));
                }
            }
        }

		/// <summary>
		/// Locks each filtered target through the Lock of its most specific shown type: Location,
		/// Person, or otherwise Base.
		/// </summary>
		private static void GainLock(string xml, Base origin)
		{
			List<Base> bases = Filter.Parse(xml, origin);
			for (int i = 0; i < bases.Count; i++)
			{
				if (bases[i] is Location)
				{
					Location location = bases[i] as Location;
					location.Lock();
				}
				else if (bases[i] is Person)
				{
					Person person = bases[i] as Person;
					person.Lock();
				}
				else
				{
					bases[i].Lock();
				}
			}

			if (IsNew)
			{
				var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(bases);
				foreach (var basicView in groupsToBeRefreshed)
				{
					AnimationSequence.Add(basicView.RefreshDelay(0.1f, 0.0f));
				}
			}
		}

		/// <summary>
		/// Starts the story named by id. An origin attribute replaces the passed origin with the
		/// object it names. A Location origin supplies itself and, when occupied, its assigned
		/// people. A Person origin supplies only that person. Any other origin passes no location
		/// and no people.
		/// </summary>
		private static void GainStory(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();

			string id = xmlReader.GetAttribute("id");
			string originId = xmlReader.GetAttribute("origin");

			// The progress comes from the want stored by Parse(TriggeredWant), before that method
			// resets it to -1.
			float progress = Gain.currentTriggeredWant.checkInfo.progress;

			Location location = null;
			List<Person> people = null;

			if (!string.IsNullOrEmpty(originId))
			{
				origin = Collection.GetObject(originId);
			}

			if (origin is Location)
			{
				location = origin as Location;
				if (location.IsOccupied())
				{
					people = location.Assignment.People.ToList();
				}
			}
			else if (origin is Person)
			{
				location = null;
				people = new List<Person>();
				people.Add(origin as Person);
			}

			StoryManager.CreateStory(id, location, people, progress, false);
		}

		/// <summary>
		/// Changes item amounts. Targets come from Filter.Parse unless an id attribute names a
		/// single item. Each Item target with a limited amount gets a modifier built from this
		/// element; the modifier is scaled by the live event's sock factors, then applied. The item
		/// is unlocked if it is locked but no longer empty.
		/// </summary>
		private static void GainItemModifier(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			List<Base> bases = Filter.Parse(xml, origin);
			string id = xmlReader.GetAttribute("id");
			if (id != null)
			{
				Item obj = Collection.GetObject<Item>(id);
				bases = new List<Base>();
				bases.Add(obj);
			}

			for (int i = 0; i < bases.Count; i++)
			{
				if (bases[i] is Item)
				{
					Item item = bases[i] as Item;
					ItemModifier itemModifier = Factory.CreateItemModifier(xmlReader.ReadSubtree(), item.Id);
					if (item.Amount != null && item.Amount.Unlimited == false)
					{
						// change result from buff
						{
							var liveEventData = LiveEventDispatcher.instance.GetXmasRewards();
							if (liveEventData != null)
							{
								// Only work for sock rewards
								switch (item.Id)
								{
									case "part_normal_sock":
										// The modifier's Current value is multiplied by the
										// factor; for example, with a normal factor of 2, a story
										// reward of 3 normal socks becomes 6.
										itemModifier.Current *= liveEventData.GetStoryRewardNormalFactor();
										break;
									case "part_golden_sock":
										itemModifier.Current *= liveEventData.GetStoryRewardGoldFactor();
										break;
								}
							}
						}

						// A net change of zero or less counts as Used, and anything above zero
						// counts as Found. A ShopItem origin turns either into Buy.
						ResourceChangeType resourceChangeType = (itemModifier.Add().current <= 0f ? ResourceChangeType.Used : ResourceChangeType.Found);
						if (origin != null && origin is ShopItem)
						{
							resourceChangeType = ResourceChangeType.Buy;
						}

						item.Change(itemModifier.Add(), resourceChangeType);
						// Unlocking comes after the change, so a locked item is unlocked as soon
						// as it holds a non-empty amount.
						if (item.IsLocked() && item.Amount.IsEmpty() == false)
						{
							item.Unlock();
						}
					}
				}
			}

			if (IsNew)
			{
				var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(bases);
				foreach (var basicView in groupsToBeRefreshed)
				{
					AnimationSequence.Add(basicView.RefreshDelay(0f, 0f));
				}
			}
		}

		/// <summary>
		/// Builds an energy modifier from a single element's XML for FindEnergyModifiers. Read
		/// positions the reader on the root element before ReadSubtree is called.
		/// </summary>
		private static EnergyModifier GetEnergyModifier(string xml)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			EnergyModifier energyModifier = Factory.CreateEnergyModifier(xmlReader.ReadSubtree());
			return energyModifier;
		}

		/// <summary>
		/// Same as GetEnergyModifier but for skill modifiers, used by FindSkillModifiers.
		/// </summary>
		private static SkillModifier GetSkillModifier(string xml)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			SkillModifier skillModifier = Factory.CreateSkillModifier(xmlReader.ReadSubtree());
			return skillModifier;
		}

		/// <summary>
		/// Builds one skill modifier and adds that same instance to every Person among the filtered
		/// targets; other targets are ignored.
		/// </summary>
		private static void GainSkillModifier(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			SkillModifier skillModifier = Factory.CreateSkillModifier(xmlReader.ReadSubtree());
			List<Base> bases = Filter.Parse(xml, origin);

			for (int i = 0; i < bases.Count; i++)
			{
				if (bases[i] is Person)
				{
					Person person = bases[i] as Person;
					person.Add(skillModifier);
				}
			}

			if (IsNew)
			{
				var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(bases);
				foreach (var basicView in groupsToBeRefreshed)
				{
					AnimationSequence.Add(basicView.RefreshDelay(0f, 0f));
				}
			}
		}

		/// <summary>
		/// Same as GainSkillModifier but for energy, passing false to Person.Add. The people view
		/// is refreshed right away, even when IsNew is off.
		/// </summary>
		private static void GainEnergyModifier(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			EnergyModifier energyModifier = Factory.CreateEnergyModifier(xmlReader.ReadSubtree());
			List<Base> bases = Filter.Parse(xml, origin);

			for (int i = 0; i < bases.Count; i++)
			{
				if (bases[i] is Person)
				{
					Person person = bases[i] as Person;
					person.Add(energyModifier, false);
				}
			}

			if (IsNew)
			{
				var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(bases);
				foreach (var basicView in groupsToBeRefreshed)
				{
					AnimationSequence.Add(basicView.RefreshDelay(0f, 0f));
				}
			}

			Game.PeopleView.Refresh();
		}

		/// <summary>
		/// Applies one amount modifier to every cost entry of each Build target. Builds without a
		/// cost list, and targets that are not builds, are skipped.
		/// </summary>
		private static void GainItemAmountModifier(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			ItemAmountModifier itemAmountModifier = Factory.CreateItemAmountModifier(xmlReader.ReadSubtree());
			List<Base> bases = Filter.Parse(xml, origin);
			for (int i = 0; i < bases.Count; i++)
			{
				if (bases[i] is Build)
				{
					Build build = bases[i] as Build;
					if (build.Cost != null)
					{
						for (int j = 0; j < build.Cost.Count; j++)
						{
							build.Cost[j].Change(itemAmountModifier);
						}
					}
				}
			}

			if (IsNew)
			{
				var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(bases);
				foreach (var basicView in groupsToBeRefreshed)
				{
					AnimationSequence.Add(basicView.RefreshDelay(0f, 0f));
				}
			}
		}

		/// <summary>
		/// Scales the remaining countdown of each Location target by (1 + PercentMax) and never
		/// lets it drop below one second. For example, 10 minutes with PercentMax -0.25 becomes 7.5
		/// minutes, while -1 or less would give zero or less and is raised to 1 second.
		/// </summary>
		private static void GainDurationModifier(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			DurationModifier durationModifier = Factory.CreateDurationModifier(xmlReader.ReadSubtree());
			List<Base> bases = Filter.Parse(xml, origin);
			for (int i = 0; i < bases.Count; i++)
			{
				if (bases[i] is Location)
				{
					Location location = bases[i] as Location;
					TimeSpan timeSpan = TimeSpan.Zero;
					Explore location1 = location as Explore;
					// Explore locations have separate discover and search countdowns, each scaled
					// on its own. Other locations use their single duration.
					if (location1 != null)
					{
						if (location1.Discover != null && location1.Discover.Duration != null)
						{
							// Ticks are multiplied as a float, so the new value is rounded to
							// float precision before it becomes a TimeSpan.
							timeSpan = TimeSpan.FromTicks((long)((float)(location1.Discover.Duration.Countdown().Ticks) * (1f + durationModifier.PercentMax)));
							if (timeSpan.TotalSeconds < 1)
							{
								timeSpan = TimeSpan.FromSeconds(1);
							}
							location1.Discover.Duration.Countdown(timeSpan);
						}
						if (location1.Search != null && location1.Search.Duration != null)
						{
							timeSpan = TimeSpan.FromTicks((long)((float)(location1.Search.Duration.Countdown().Ticks) * (1f + durationModifier.PercentMax)));
							if (timeSpan.TotalSeconds < 1)
							{
								timeSpan = TimeSpan.FromSeconds(1);
							}
							location1.Search.Duration.Countdown(timeSpan);
						}
					}
					else if (location.Duration != null)
					{
						timeSpan = TimeSpan.FromTicks((long)((float)(location.Duration().Ticks) * (1f + durationModifier.PercentMax)));
						if (timeSpan.TotalSeconds < 1)
						{
							timeSpan = TimeSpan.FromSeconds(1);
						}
						location.Duration.Countdown(timeSpan);
					}
				}
			}

			if (IsNew)
			{
				var groupsToBeRefreshed = Game.GetGroupsToBeRefreshed(bases);
				foreach (var basicView in groupsToBeRefreshed)
				{
					AnimationSequence.Add(basicView.RefreshDelay(0f, 0f));
				}
			}
		}

		/// <summary>
		/// Generates num potions; a missing or non-integer num gives 0. When the origin is a Build
		/// and the fight view is not active, it returns to the main screen, selects and focuses
		/// that build, and flies a potion icon from the build handle to the forage handle.
		/// </summary>
		static void GainPotions(string xml, Base origin)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			var numStr = xmlReader.GetAttribute("num");
			var num = 0;
			int.TryParse(numStr, out num);
			xmlReader.Close();

			BuffHelper.GeneratePotions(num);
			RectTransform toRectTransform = Game.BuildView.HandleView.AnimationTarget;
			RectTransform rectTransform = Game.ForageView.HandleView.AnimationTarget;

			Build startBuild = origin as Build;
			if (startBuild != null && !FightView.instance.gameObject.activeSelf)
			{
				AnimationSequence.Add(Game.CloseToMain());
				toRectTransform = Game.BuildView.HandleView.AnimationTarget;
				AnimationSequence.Add(Game.BuildView.SelectDelay(startBuild));
				AnimationSequence.Add(Game.BuildView.FocusDelay(startBuild));
				AnimationSequence.Add(Game.BuildView.HandleView.RefreshDelay(0f, 0.2f));
				AnimationSequence.AnimateIcon("consumables_potion_red", toRectTransform, rectTransform, 1, 1f, 0f, false);
			}
		}

		/// <summary>
		/// Generates num pearls; a missing or non-integer num gives 0.
		/// </summary>
		static void GainPearls(string xml)
		{
			XmlReader xmlReader = Factory.CreateXMLReader(xml);
			xmlReader.Read();
			var numStr = xmlReader.GetAttribute("num");
			var num = 0;
			int.TryParse(numStr, out num);
			xmlReader.Close();

			BuffHelper.GeneratePearls(num);
		}
	}
}
