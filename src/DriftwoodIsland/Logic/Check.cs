/*
 * Evaluates an XML condition block and reports whether it passes. Parse finds the first check
 * element and walks its child elements. It sends each child, by tag name, to a private checker
 * that re-reads that child's own outer XML. Results are ANDed into canTrigger, and the &&
 * short-circuit skips most later checkers once one fails; chance, locationProgress, numOfUse and
 * loggedOut compute their result first. Most checkers resolve their targets with Filter.Parse
 * relative to the optional origin, and the range-style conditions share CheckLME's less/more/equal
 * logic.
 */
using UnityEngine;
using System.Xml;
using System.Linq;
using System.Xml.XPath;

using System.Collections.Generic;

using DriftwoodIsland.Data;

// Check will throw XmlException if Xml is invalid
namespace DriftwoodIsland.Logic
{
	using static DriftwoodIsland.Data.Collection;
	public static class Check
	{
		public static CheckInfo Parse(string xml, Base origin=null)
		{
			return Parse(Factory.CreateXMLReader(xml), origin);
		}

		/// <summary>
		/// canTrigger starts true and progress starts at 1.0, so a document with no check element,
		/// or an empty one, passes. random is drawn once from Random.value in [0,1], so every
		/// chance child in one call compares against the same roll.
		/// </summary>
		public static CheckInfo Parse(XmlReader reader, Base origin=null)
		{
			CheckInfo i = new CheckInfo();
			i.canTrigger = true;
			i.progress = 1.0f;
			i.random = Random.value;

			XPathDocument doc = new XPathDocument(reader);
			XPathNavigator nav = doc.CreateNavigator();
			// "//check" takes the first check element anywhere in the document, in document order.
			// If there is none, the defaults are returned and the trigger is allowed.
			XPathNavigator chk = nav.SelectSingleNode("//check");
			if(chk == null)
				return i;

			// Only direct element children are visited. Passing each child's OuterXml keeps its
			// attributes and nested content, so the checker and Filter.Parse can read them again.
			XPathNodeIterator itr = chk.Select("./child::*");
			foreach(XPathNavigator child in itr) {
				string r = child.OuterXml;
				// A tag name that matches no case changes nothing, so unknown conditions are
				// silently accepted.
				switch(child.Name) {
					case "sealed": {
						i.canTrigger = i.canTrigger && CheckSealed(r, origin);
					} break;

					case "unsealed": {
						i.canTrigger = i.canTrigger && CheckUnsealed(r, origin);
					} break;

					case "itemAmount": {
						i.canTrigger = i.canTrigger && CheckItemAmount(r);
					} break;

					case "chance": {
						// Example: with random 0.3, less="0.5" passes because 0.5 >= 0.3, while
						// more="0.5" fails because 0.5 <= 0.3 is false.
						RangeCheck chance = CheckChance(r, i.random);
						i.canTrigger = i.canTrigger && chance.check;
					} break;

					case "unlocked": {
						i.canTrigger = i.canTrigger && CheckUnlocked(r, origin);
					} break;

					case "locked": {
						i.canTrigger = i.canTrigger && CheckLocked(r, origin);
					} break;

					case "locationProgress": {
						RangeCheck progress = CheckLocationProgress(r, origin);
						i.canTrigger = i.canTrigger && progress.check;
						// progress takes the range check's "more" threshold, not the measured
						// location progress. When that attribute is missing, CheckLME leaves it at
						// 0.
						i.progress = progress.more;
					} break;

					// locationExplored, locationBuilt and locationConsumed all use
					// CheckLocationFull, and locationForaged uses CheckLocationEmpty. Each of
					// these resets progress to 1.0, overriding an earlier locationProgress child.
					case "locationExplored": {
						i.canTrigger = i.canTrigger && CheckLocationFull(r, origin);
						i.progress = 1.0f;
					} break;

					case "locationForaged": {
						i.canTrigger = i.canTrigger && CheckLocationEmpty(r,origin);
						i.progress = 1.0f;
					} break;

					case "locationBuilt": {
						i.canTrigger = i.canTrigger && CheckLocationFull(r, origin);
						i.progress = 1.0f;
					} break;

					case "locationConsumed": {
						i.canTrigger = i.canTrigger && CheckLocationFull(r, origin);
						i.progress = 1.0f;
					} break;

					case "locationBusy": {
						i.canTrigger = i.canTrigger && CheckLocationBusy(r, origin);
					} break;

					case "locationComplete": {
						i.canTrigger = i.canTrigger && CheckLocationComplete(r, origin);
						i.progress = 1.0f;
					} break;

					case "personEnergy": {
						i.canTrigger = i.canTrigger && CheckPersonEnergy(r, origin);
					} break;

					case "personDead": {
						i.canTrigger = i.canTrigger && CheckPersonDead(r, origin);
					} break;

					case "personAlive": {
						i.canTrigger = i.canTrigger && CheckPersonAlive(r, origin);
					} break;

					case "personTogether": {
						i.canTrigger = i.canTrigger && CheckPersonTogether(r, origin);
					} break;

					case "personApart": {
						i.canTrigger = i.canTrigger && CheckPersonApart(r, origin);
					} break;

					case "personExplored": {
						i.canTrigger = i.canTrigger && CheckPersonExplored(r);
					} break;

					case "personForaged": {
						i.canTrigger = i.canTrigger && CheckPersonForaged(r);
					} break;

					case "personBuilt": {
						i.canTrigger = i.canTrigger && CheckPersonBuilt(r);
					} break;

					case "personConsumed": {
						i.canTrigger = i.canTrigger && CheckPersonConsumed(r);
					} break;

					case "numOfUse": {
						RangeCheck useNum = CheckNumOfUse(r, origin);
						i.canTrigger = i.canTrigger && useNum.check;
					} break;

					case "older": {
						i.canTrigger = i.canTrigger && CheckOlder(r, origin);
					} break;

					case "younger": {
						i.canTrigger = i.canTrigger && CheckYounger(r, origin);
					} break;

					case "loggedIn": {
						i.canTrigger = i.canTrigger && CheckSocial(r);
					} break;

					case "loggedOut": {
						// loggedOut is the exact negation of CheckSocial, so it passes only when
						// the element carries a service attribute.
						bool notSocial = !CheckSocial(r);
						i.canTrigger = i.canTrigger && notSocial;
					} break;

					case "hasMemory": {
						i.canTrigger = i.canTrigger && CheckHasMemory(r, origin);
					}break;

					case "noMemory":{
						i.canTrigger = i.canTrigger && CheckNoMemory(r, origin);
					}break;
					
					case "liveEvent":{
						i.canTrigger = i.canTrigger && CheckLiveEvent(r, origin);
					}break;
					
					case "clientOs":{
						i.canTrigger = i.canTrigger && CheckClientOs(r, origin);
					}break;
					
					case "usingAds":{
						i.canTrigger = i.canTrigger && CheckUseAds(r, origin);
					}break;
				}
			}

            // The reader is closed once the XPathDocument has loaded it, so a caller must not
            // reuse a reader it passed in.
            reader.Close();
			return i;
		}

		/// <summary>
		/// Compares the os attribute with "ios" on the iPhone player and with "android" on every
		/// other platform, the editor included. A missing attribute yields null, which never
		/// matches.
		/// </summary>
		private static bool CheckClientOs(string xml, Base origin){
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			string os = check.GetAttribute("os");
			check.Close();
			return os == (Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android");
		}
		/// <summary>
		/// Passes only when useAds is exactly the string "true", and the comparison is
		/// case-sensitive. No runtime ad state is consulted.
		/// </summary>
		private static bool CheckUseAds(string xml, Base origin){
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			string useAds = check.GetAttribute("useAds");
			check.Close();
			return useAds == "true";
		}

		/// <summary>
		/// The event is looked up by Id. State "active" passes when the event has started and is
		/// either permanent or not ended; any other state value, a missing one included, passes in
		/// the opposite case. With no dispatcher or no matching event, the result is false whatever
		/// state was asked for.
		/// </summary>
		private static bool CheckLiveEvent(string xml, Base origin){
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			string eventName = check.GetAttribute("name");
			string eventCond = check.GetAttribute("state");

			if(LiveEventDispatcher.instance!=null){
				LiveEventBase ev = LiveEventDispatcher.instance.LiveEvents.Find(delegate(LiveEventBase x) { return x.Id == eventName; });
				if(ev != null){
					switch(eventCond){
						case "active":
							Debug.Log(eventName +" is active?");
							return (ev.SaveData.IsStarted == true && (ev.IsPermanent == true || ev.SaveData.IsEnded==false));
						default:
							Debug.Log(eventName +" not active?");
							return !(ev.SaveData.IsStarted == true && (ev.IsPermanent == true || ev.SaveData.IsEnded==false));
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Every filtered object must hold a memory collection containing the id that
		/// Factory.CreateId builds from the element, and a null collection fails. An empty filter
		/// result passes.
		/// </summary>
		private static bool CheckHasMemory(string xml, Base origin){
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			string mem = Factory.CreateId(check);

			List<Base> itr = Filter.Parse(xml, origin);
			for(int i=0; i<itr.Count; i++){
				if(itr[i].Memory==null)return false;
				if(!itr[i].Memory.Contains(mem))return false;
			}
			return true;

		}
		/// <summary>
		/// Fails as soon as any filtered object remembers the id. A null memory collection counts
		/// as not remembering, and an empty filter result passes.
		/// </summary>
		private static bool CheckNoMemory(string xml, Base origin){
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			string mem = Factory.CreateId(check);
			List<Base> itr = Filter.Parse(xml, origin);
			for(int i=0; i<itr.Count; i++){
				if((itr[i].Memory!=null) && (itr[i].Memory.Contains(mem)))return false;
			}
			return true;
		}
		/// <summary>
		/// Returns true only when the element has no service attribute, whatever value it would
		/// have held. No login state is read.
		/// </summary>
		private static bool CheckSocial(string xml){
			bool login = false;

			// social check attribute
			XmlNode parse = Factory.CreateXmlDocument(xml);
			parse = parse.FirstChild;

			// connected
			string service = parse.Attributes["service"] != null ? parse.Attributes["service"].Value : null;
			login = (service == null);
			return login;

		}

		/// <summary>
		/// Fails as soon as any filtered object is old enough for the duration's Countdown value,
		/// so every target must be younger. An empty filter result passes.
		/// </summary>
		private static bool CheckYounger(string xml, Base origin)
		{
			XmlReader check = Factory.CreateXMLReader(xml);
			Duration time = Factory.CreateDuration(check);

			List<Base> itr = Filter.Parse(xml, origin);
			for(int i=0; i<itr.Count; i++) {
				if(itr[i].IsOldEnough(time.Countdown()))return false;
			}

			return true;
		}

		/// <summary>
		/// The mirror of CheckYounger: every filtered object must be old enough, and an empty
		/// filter result passes.
		/// </summary>
		private static bool CheckOlder(string xml, Base origin)
		{
			XmlReader check = Factory.CreateXMLReader(xml);
			Duration time = Factory.CreateDuration(check);

			List<Base> itr = Filter.Parse(xml, origin);
			for(int i=0; i<itr.Count; i++) {
				if(!itr[i].IsOldEnough(time.Countdown()))return false;
			}

			return true;
		}

		/// <summary>
		/// Adds up the Sequence counters of Location amounts, Item amounts and Person energy, and
		/// other types add nothing. The total is tested with CheckLME. Example: two locations with
		/// Sequence 2 and 3 give 5, so more="4" passes.
		/// </summary>
		private static RangeCheck CheckNumOfUse(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			float sequence = 0;
			for(int i=0; i<queried.Count; i++) {
				if(queried[i] is Location) {
					Location l = queried[i] as Location;
					sequence += l.Amount.Sequence;
				}
				else if(queried[i] is Item) {
					Item it = queried[i] as Item;
					sequence += it.Amount.Sequence;
				}
				else if(queried[i] is Person) {
					Person p = queried[i] as Person;
					sequence += p.Energy.Sequence;
				}
			}

			return CheckLME(sequence, xml);
		}

		/// <summary>
		/// Despite its name, "max" works as a lower bound here: it passes when the item's current
		/// amount is at least that value. Example: max="3" passes at 5 and fails at 2. A missing or
		/// unparsable max returns false.
		/// </summary>
		private static bool CheckItemAmount(string xml)
		{
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			string id = string.Empty;
			float max = -1.0f;

			id = check.GetAttribute("item");
			if(!float.TryParse(check.GetAttribute("max"), out max))return false;
			Item it = Collection.GetObject<Item>(id);

			return (it.Amount.Current >= max);
		}

		private static RangeCheck CheckChance(string xml, float random)
		{
			RangeCheck ret = CheckLME(random, xml);
			return ret;
		}

		// generalized less-more-equal checker
		static RangeCheck CheckLME(float target, string xml)
		{
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			RangeCheck ret = CheckLME(target, check);
			check.Close();

			return ret;
		}

		/// <summary>
		/// check starts true, and each bound that parses can only clear it. less requires target
		/// &lt;= less and more requires target &gt;= more; both are inclusive and together form a
		/// closed range. equal is applied with Mathf.Approximately, and only when neither less nor
		/// more is present. Example: target 0.4 with more="0.2" less="0.6" passes, and any equal is
		/// ignored. TryParse writes 0 on failure, so an absent bound is reported as 0, not -1.
		/// </summary>
		static RangeCheck CheckLME(float target, XmlReader reader)
		{
			RangeCheck ret = new RangeCheck();

			ret.check = true;
			ret.less = -1.0f;
			ret.more = -1.0f;
			ret.equal = -1.0f;

			float less = -1.0f;
			float more = -1.0f;
			float equal = -1.0f;

			if(float.TryParse(reader.GetAttribute("less"), out less)) {
				ret.check &= (less >= target);
			}

			if(float.TryParse(reader.GetAttribute("more"), out more)) {
				ret.check &= (more <= target);
			}

			if(float.TryParse(reader.GetAttribute("equal"), out equal) && reader.GetAttribute("less") == null && reader.GetAttribute("more") == null)
				ret.check &= Mathf.Approximately(equal, target);

			ret.less = less;
			ret.more = more;
			ret.equal = equal;

			return ret;
		}

		/// <summary>
		/// An all-must-match test over the filter result: any locked object fails it, and an empty
		/// result passes.
		/// </summary>
		static bool CheckUnlocked(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(queried[i].IsLocked())
					return false;
			}

			return true;
		}

		/// <summary>
		/// Any sealed object in the filter result fails the check, and an empty result passes.
		/// </summary>
		static bool CheckUnsealed(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(queried[i].IsSealed())
					return false;
			}

			return true;
		}

		/// <summary>
		/// Every filtered object must be locked, and an empty result passes.
		/// </summary>
		static bool CheckLocked(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(!(queried[i].IsLocked()))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Every filtered object must be sealed, and an empty result passes.
		/// </summary>
		static bool CheckSealed(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(!(queried[i].IsSealed()))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Each Location's Progress() is tested against the element's bounds. The loop stops at the
		/// first failure and returns it; otherwise it returns the last location's result. Entries
		/// that are not Locations are skipped.
		/// </summary>
		static RangeCheck CheckLocationProgress(string xml, Base origin)
		{
			RangeCheck ret = new RangeCheck();

			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(queried[i] is Location) {
					Location l = queried[i] as Location;
					float progress = l.Amount.Progress();

					ret = CheckLME(progress, xml);
					if(!ret.check) break;
				}
			}

			return ret;
		}

		/// <summary>
		/// The Explore test comes first, so an Explore is judged by its Discover amount and never
		/// reaches the Location branch. Other Locations must have a full Amount, and non-locations
		/// are ignored.
		/// </summary>
		static bool CheckLocationComplete(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				Explore e = queried[i] as Explore;
				if(e != null) {
					if(!e.Discover.Amount.IsFull())
						return false;
				}
				else if(queried[i] is Location) {
					Location l = queried[i] as Location;
					if(!l.Amount.IsFull())
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only Build entries (own Amount) and Explore entries (Discover amount) must be full.
		/// Every other type, Forage and Consume included, adds no constraint.
		/// </summary>
		static bool CheckLocationFull(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				Build b = queried[i] as Build;
				Explore e = queried[i] as Explore;
				if(b != null && !b.Amount.IsFull()) {
					return false;
				}
				if(e != null && !e.Discover.Amount.IsFull()) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only Forage and Consume entries are tested, through their Location Amount, which must be
		/// full. Everything else is ignored.
		/// </summary>
		static bool CheckLocationEmpty(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(queried[i] is Forage || queried[i] is Consume) {
					Location l = queried[i] as Location;
					if(!l.Amount.IsFull())
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Every Location in the filter result must be occupied, while other types are ignored.
		/// </summary>
		static bool CheckLocationBusy(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(queried[i] is Location) {
					Location l = queried[i] as Location;
					if(!l.IsOccupied())
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The max and current attributes only choose which energy value is compared; the
		/// thresholds come from less/more/equal. Example: max="1" more="10" passes for a person
		/// whose Energy.Max is 12. If neither attribute parses, the check passes.
		/// </summary>
		static bool CheckPersonEnergy(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			float max = 0.0f;
			float cur = 0.0f;
			if(float.TryParse(check.GetAttribute("max"), out max)) {
				for(int i=0; i<queried.Count; i++) {
					if(queried[i] is Person) {
						Person p = queried[i] as Person;
						if(!CheckLME(p.Energy.Max, xml).check)
							return false;
					}
				}
			}
			else if(float.TryParse(check.GetAttribute("current"), out cur)){
				for(int i=0; i<queried.Count; i++) {
					if(queried[i] is Person) {
						Person p = queried[i] as Person;
						if(!CheckLME(p.Energy.Current, xml).check)
							return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Every Person in the filter result must be dead, non-persons are ignored, and an empty
		/// result passes.
		/// </summary>
		static bool CheckPersonDead(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(queried[i] is Person) {
					Person p = queried[i] as Person;
					if(!p.IsDead())
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Any dead Person fails the check, and non-persons are ignored.
		/// </summary>
		static bool CheckPersonAlive(string xml, Base origin)
		{
			List<Base> queried = Filter.Parse(xml, origin);
			for(int i=0; i<queried.Count; i++) {
				if(queried[i] is Person) {
					Person p = queried[i] as Person;
					if(p.IsDead())
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// An empty or null filter result fails. For a Location origin, num must equal the assigned
		/// head count, and membership is checked only while the location IsBusyWorking. For a Story
		/// origin, num must equal the story's people count and each person must be in it. Any other
		/// origin leaves together true. option="not" inverts the result. int.Parse throws when num
		/// is not an integer.
		/// </summary>
		static bool CheckPersonTogether(string xml, Base origin)
		{
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();
			string num = check.GetAttribute("num");
			string option = check.GetAttribute("option");

			List<Base> queried = Filter.Parse(xml, origin);
			bool together = true;
			if(queried == null || queried.Count == 0) {
				return false;
			}

			if(origin is Location) {
				Location loc = origin as Location;

				if(!string.IsNullOrEmpty(num)) {
					int maxOpt = int.Parse(num);
					together = together && (maxOpt == loc.Assignment.People.Count);
				}

				for(int i=0; i<queried.Count; i++) {
					if(queried[i] is Person) {
						Person p = queried[i] as Person;
						if(p == null)continue;
						if(loc.IsBusyWorking())
						{
							bool con = loc.Assignment.People.Contains(p);
							together = together && con;
						}
					}
					if(!together)break;
				}
			}
			else if(origin is Story) {
				Story story = origin as Story;

				if(!string.IsNullOrEmpty(num)) {
					int maxOpt = int.Parse(num);
					together = together && (maxOpt == story.People.Count);
				}

				for(int i=0; i<queried.Count; i++) {
					if(queried[i] is Person) {
						Person p = queried[i] as Person;
						if(p == null)continue;
						together = together && story.People.Contains(p);
					}
					if(!together)break;
				}
			}

			if(string.IsNullOrEmpty(option))
				return together;
			else
				return (option == "not") ? !together : together;
		}

		/// <summary>
		/// An empty filter result passes. Every queried Person must be absent from the location's
		/// assignment or the story's people, with no busy-working condition. Any other origin
		/// passes.
		/// </summary>
		static bool CheckPersonApart(string xml, Base origin)
		{
			XmlReader check = Factory.CreateXMLReader(xml);
			check.Read();

			List<Base> queried = Filter.Parse(xml, origin);
			bool apart = true;
			if(queried == null || queried.Count == 0) {
				return true;
			}

			if(origin is Location) {
				Location loc = origin as Location;

				for(int i=0; i<queried.Count; i++) {
					if(queried[i] is Person) {
						Person p = queried[i] as Person;
						bool con = !loc.Assignment.People.Contains(p);
						if(!con) return false;
						apart = apart && con;
					}
				}
			}
			else if(origin is Story) {
				Story story = origin as Story;

				for(int i=0; i<queried.Count; i++) {
					if(queried[i] is Person) {
						Person p = queried[i] as Person;
						bool con = !story.People.Contains(p);
						if(!con) return false;
						apart = apart && con;
					}
				}
			}

			return apart;
		}

		/// <summary>
		/// This check and the three below accept any element and always pass.
		/// </summary>
		static bool CheckPersonExplored(string xml)
		{
			return true;
		}

		static bool CheckPersonBuilt(string xml)
		{
			return true;
		}

		static bool CheckPersonForaged(string xml)
		{
			return true;
		}

		static bool CheckPersonConsumed(string xml)
		{
			return true;
		}
	}
}
