/*
 * Builds a fight opponent from an XML enemy element, read either through an XPath navigator or
 * through a writable XmlNode. Power is held in a skill of type FIGHT and toughness in an Energy
 * pool. For each of the power and toughness children, current and max are taken as given, raised
 * to at least 1, or derived from game-wide averages by CalculatePower and CalculateToughness when
 * both are absent. The XmlNode form writes derived values back into the node, and TakeDamage keeps
 * the toughness current attribute in step with later damage. The navigator form keeps no node and
 * writes nothing back.
 */
using UnityEngine;
using System.Xml;
using System.Xml.XPath;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

public class Enemy {
	/// <summary>
	/// Set only by the XmlNode constructor; it stays null for navigator-built enemies, which makes
	/// TakeDamage skip the write-back.
	/// </summary>
	XmlNode node;
	public Person person;
	public Energy energy;
	public Skill skill;
	/// <summary>
	/// Raw value and hits attributes from the power element; they matter only as inputs to
	/// CalculatePower when current and max are both absent.
	/// </summary>
	float powerValue;
	int powerHits;
	float toughnessValue;
	int toughnessHits;
	/// <summary>
	/// Stays 0 when the settings element or its roll attribute is missing or does not parse.
	/// </summary>
	float rollValue;
	float escapeValue;
	public int tier;
	public int level;

	public Enemy(XPathNavigator navigator) {
		energy = new Energy();
		skill = new Skill();
		skill.Type = SkillType.FIGHT;
		var id = navigator.GetAttribute("id", string.Empty);

		// GetAttribute returns an empty string for a missing attribute, so TryParse fails and tier
		// and level stay 0.
		int.TryParse(navigator.GetAttribute("tier", string.Empty), out tier);
		int.TryParse(navigator.GetAttribute("level", string.Empty), out level);
			
		// Power
		var power = navigator.SelectSingleNode("power");
		// This form needs a power child: SelectSingleNode returns null without one, and this call
		// would then throw.
		float.TryParse(power.GetAttribute("value", string.Empty), out powerValue);
		int.TryParse(power.GetAttribute("hits", string.Empty), out powerHits);
		var powerMax = power.GetAttribute("max", string.Empty);
		var powerCurrent = power.GetAttribute("current", string.Empty);

		//If given values then use it, if not then calcualte it
		if (string.IsNullOrEmpty(powerCurrent) && string.IsNullOrEmpty(powerMax)) {
			// Values are derived only when both attributes are absent; if just one is given, the
			// other parses to 0 and is raised to 1 below.
			CalculatePower(skill, powerValue, powerHits);
		} else {
			float c = 0.0f;
            float m = 0.0f;
			float.TryParse(powerCurrent, out c);
			float.TryParse(powerMax, out m);
			// For example, current="0" with max="50" gives max 50 and current 1.
			m = Mathf.Max(m,1.0f); //Sanity check
			c = Mathf.Max(c,1.0f); //Sanity check
			skill.Max = m;
			skill.RawCurrent = c;
		}
		
		// Toughness
		var toughness = navigator.SelectSingleNode("toughness");
		float.TryParse(toughness.GetAttribute("value", string.Empty), out toughnessValue);
		int.TryParse(toughness.GetAttribute("hits", string.Empty), out toughnessHits);
		var toughnessMax = toughness.GetAttribute("max", string.Empty);
		var toughnessCurrent = toughness.GetAttribute("current", string.Empty);
		
		//If toughness has values then use it, otherwise calcualte it from toughness
		if (string.IsNullOrEmpty(toughnessCurrent) && string.IsNullOrEmpty(toughnessMax)) {	
			CalculateToughness(energy, toughnessValue, toughnessHits);
		} else {
			float c = 0.0f;
            float m = 0.0f;
			float.TryParse(toughnessCurrent, out c);
			float.TryParse(toughnessMax, out m);
			m = Mathf.Max(m,1.0f); //Sanity check
			c = Mathf.Max(c,1.0f); //Sanity check
			energy.Max = m;
			energy.RawCurrent = c;
		}

		// Settings
		var settings = navigator.SelectSingleNode("settings");
		if (settings != null) {
			float.TryParse(settings.GetAttribute("roll", string.Empty), out rollValue);
		}
		
		// The person is looked up last, after the stats are set, by the element's id attribute.
		person = Collection.GetObject<Person>(id);
	}


	
	/// <summary>
	/// Unlike the navigator form, this uses int.Parse and float.Parse, so a malformed number throws
	/// instead of defaulting to 0. A null node yields a default skill and energy, tier and level 0,
	/// and no person. Children are visited in document order, so a repeated power or toughness
	/// element overwrites the earlier one.
	/// </summary>
	public Enemy(XmlNode node) {
		energy = new Energy();
		skill = new Skill();
		skill.Type = SkillType.FIGHT;
		this.node = node;
		
		if (node != null) {
			string id = node.Attributes["id"] != null ? node.Attributes["id"].Value : null;
			level = node.Attributes["level"] != null ? int.Parse(node.Attributes["level"].Value) : 0;
			tier = node.Attributes["tier"] != null ? int.Parse(node.Attributes["tier"].Value) : 0;
			for (int i=0; i < node.ChildNodes.Count; i++) {
				switch (node.ChildNodes[i].Name) {
				case "power":
					powerValue = node.ChildNodes[i].Attributes["value"] != null ? float.Parse(node.ChildNodes[i].Attributes["value"].Value) : 0;
					powerHits = node.ChildNodes[i].Attributes["hits"] != null ? int.Parse(node.ChildNodes[i].Attributes["hits"].Value) : 0;
					
					//If missing values then calculate based on hp values
					if(node.ChildNodes[i].Attributes["current"] == null && node.ChildNodes[i].Attributes["max"] == null) {
						CalculatePower(skill, powerValue, powerHits);

						if (node.ChildNodes[i].Attributes["current"] == null) {
							node.ChildNodes[i].Attributes.Append(node.OwnerDocument.CreateAttribute("current"));
						}
						node.ChildNodes[i].Attributes["current"].Value = skill.Current.ToString();
							
						if (node.ChildNodes[i].Attributes["max"] == null) {
							node.ChildNodes[i].Attributes.Append(node.OwnerDocument.CreateAttribute("max"));
						}
						node.ChildNodes[i].Attributes["max"].Value = skill.Max.ToString();
					}else{
						// If only one of current or max exists, the missing attribute's indexer
						// returns null and this line throws.
						skill.Max = float.Parse(node.ChildNodes[i].Attributes["max"].Value);
						skill.RawCurrent = float.Parse(node.ChildNodes[i].Attributes["current"].Value);
						skill.Max = Mathf.Max(skill.Max,1.0f);
						skill.RawCurrent = Mathf.Max(skill.RawCurrent,1.0f);
					}
					break;
				case "toughness":
					toughnessValue = node.ChildNodes[i].Attributes["value"] != null ? float.Parse(node.ChildNodes[i].Attributes["value"].Value) : 0;
					toughnessHits = node.ChildNodes[i].Attributes["hits"] != null ? int.Parse(node.ChildNodes[i].Attributes["hits"].Value) : 0;
					
					//If current and max are missing then calculate based toughness
					if(node.ChildNodes[i].Attributes["current"] == null && node.ChildNodes[i].Attributes["max"] == null) {
						CalculateToughness(energy, toughnessValue, toughnessHits);
							
						if (node.ChildNodes[i].Attributes["current"] == null) {
							node.ChildNodes[i].Attributes.Append(node.OwnerDocument.CreateAttribute("current"));
						}

						if (node.ChildNodes[i].Attributes["max"] == null) {
							node.ChildNodes[i].Attributes.Append(node.OwnerDocument.CreateAttribute("max"));
						}

						node.ChildNodes[i].Attributes["current"].Value = energy.Current.ToString();
						node.ChildNodes[i].Attributes["max"].Value = energy.Max.ToString();
					}else{
						//if missing max or current thinks will go wrong, however as this may ever run we cannot check
						energy.Max = float.Parse(node.ChildNodes[i].Attributes["max"].Value);
						energy.RawCurrent = float.Parse(node.ChildNodes[i].Attributes["current"].Value);
						energy.Max = Mathf.Max(energy.Max,1.0f); //Sanity check
						energy.RawCurrent = Mathf.Max(energy.RawCurrent,1.0f); //Sanity check
					}
					break;
				case "settings":
					rollValue = node.ChildNodes[i].Attributes["roll"] != null ? float.Parse(node.ChildNodes[i].Attributes["roll"].Value) : 0;
					break;
				}
			}
			
			person = Collection.GetObject<Person>(id);			
		}
	}
	
	public static Enemy Create(XmlNode node) {
		return new Enemy(node);
	}
	
	public float Power {
		get {
			return skill.Current;
		}
	}
	
	public float Toughness {
		get {
			return energy.Current;
		}
	}
	
	public float Roll {
		get {
			return rollValue;
		}
	}

	/// <summary>
	/// Computes max as floor(average max fight skill × value × hits × vanilla people count), at
	/// least 1, and starts current full. Example: average 5, value 2, hits 3 and 4 people give 120,
	/// so max and current are both 120. The parameter shadows the field; both constructors pass the
	/// field.
	/// </summary>
	void CalculateToughness(Energy energy, float value, int hits) {
		float total = 0f;

		//Get the average attack skill in the vanilla game * value * hits * vanilla people count
		float peopleCount = Collection.PeopleHelper.VanillaPeopleCount();
		total = (Collection.PeopleHelper.SkillAvgMax(SkillType.FIGHT) * value * hits) * peopleCount;
		
		energy.Max = Mathf.Max(Mathf.Floor(total),1.0f); //Sanity check, this should never trigger unledd there is no people left
		energy.RawCurrent = Mathf.Max(energy.Max,1.0f); //Sanity check, this should never trigger unledd there is no people left
	}

	/// <summary>
	/// Computes max as floor(average max hp × value ÷ hits), at least 1, and starts current full.
	/// Hits below 1 count as 1, which avoids a division by zero. Example: average hp 30 and value
	/// 1.5 give 45 with hits 0 and floor(11.25) = 11 with hits 4.
	/// </summary>
	void CalculatePower(Skill skill, float value, int hits) {
		
		float total = 0f;
		//Get the average enery in the vanilla game * value / hits
		total = (Collection.PeopleHelper.HpAvgMax() * value / (float) Mathf.Max(hits, 1));
		
		skill.Max = Mathf.Max(Mathf.Floor(total),1.0f); //Sanity check, this should never trigger unledd there is no people left
		skill.RawCurrent = Mathf.Max(skill.Max,1.0f); //Sanity check, this should never trigger unledd there is no people left
	}
	
	/// <summary>
	/// Applies the modifier's Add result to the energy pool, then mirrors the new current into the
	/// toughness element so the node matches memory. Navigator-built enemies change only in memory.
	/// </summary>
	public void TakeDamage(EnergyModifier mod) {

		energy.Change(mod.Add());
		
		if (node != null) {
			for (int i=0; i < node.ChildNodes.Count; i++) {
				switch (node.ChildNodes[i].Name) {
					case "toughness":

						if(node.ChildNodes[i].Attributes["current"] == null) {
							node.ChildNodes[i].Attributes.Append(node.OwnerDocument.CreateAttribute("current"));
						}
						// A missing current attribute is created first, so the write cannot hit a
						// null attribute.
						node.ChildNodes[i].Attributes["current"].Value = energy.Current.ToString();

						break;
				}
			}
		}
	}
	
	public bool Dead {
		get {
			return energy.IsEmpty();
		}
	}

	/// <summary>
	/// Returns null for empty text or when no enemy sits directly under a fight element anywhere in
	/// the document. With several matches, SelectSingleNode takes the first in document order.
	/// </summary>
	public static Enemy Find(string telling) {
		if (string.IsNullOrEmpty(telling)) { return null; }
		var reader = Collection.Factory.CreateXMLReader(telling);
		var document = new XPathDocument(reader);
		var navigator = document.CreateNavigator();
		
		var result = navigator.SelectSingleNode("//fight/enemy");
		
		if (result == null) { return null;	}
		
		var enemy = new Enemy(result);
		
		return enemy;
	}
}
