using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DriftwoodIsland;

[System.Serializable]
public class FightStoryEvent : UnityEvent<Fight> {}

/// <summary>
/// One combat read from a story fight node. FightView drives it round by round through Start and
/// Attack.
/// </summary>
public class Fight {
	public static FightStoryEvent onFightStart = new FightStoryEvent();

	public StoryReader storyReader;
	public XmlNode telling;
	public XmlNode win;
	public XmlNode lose;
	public StoryChoice attack;
	public StoryChoice escape;
	public Enemy enemy;
	public List<Person> people;
	public Location location;
	public string uid;

	private float totalHealth;
	private float totalAttack;
	
	public FightState Start() {
		//Start the fight, set the state, roll for each person and each enemy
		
		var state = new FightState();
		state.enemySkill = RollForEnemies();
		state.peopleSkill = RollForPeople();
		
		people = people.Distinct().ToList();
		// These totals feed only the fight_end analytics. Unlike RollForPeople, they include
		// people whose energy is already empty.
		totalHealth = 0;
		totalAttack = 0;
		foreach(var p in people){
			totalAttack += p.FindSkill(SkillType.FIGHT).Current;
			totalHealth += p.Energy.Current;
		}

		return state;
	}
	
	public FightState Attack() {
		
		//Roll for atack
		var state = new FightState();
		state.enemySkill = RollForEnemies();
		state.peopleSkill = RollForPeople();
		state.roll = UnityEngine.Random.value; //Gets a valie between 0 and 1
		
		// enemy.Roll is the enemy's chance to win a round. With 0.35, the people win about 65% of
		// rounds.
		state.attackPeopleWin = state.roll > enemy.Roll;
		state.attackEnemyWin = !state.attackPeopleWin;
		
		//People win roll, reduce enemy toughness
		if (state.attackPeopleWin) {
			var damage = new EnergyModifier();
			// The enemy takes the whole summed fight skill of the living people.
			damage.Current = -state.peopleSkill;
			enemy.TakeDamage(damage);
		} else {
			var damage = new EnergyModifier();
			// Every living person takes the full enemy power, at least 1. A zero-power enemy
			// therefore still deals damage.
			damage.Current = -Mathf.Max(state.enemySkill, 1);
			for (var i = 0; i < people.Count; i++) {
				if (!people[i].Energy.IsEmpty()) {
					people[i].Add(damage);
				}
			}
		}
		
		state.fightPeopleWin = enemy.Dead;
		// This starts true and any living person clears it, so an empty people list counts as a
		// loss.
		state.fightEnemyWin = true;
		
		//Check if all people are dead, otherwise false
		for (int i = 0; i < people.Count; i++) {
			if (!people[i].Energy.IsEmpty()) {
				state.fightEnemyWin = false;
				break;
			}
		}
		
		//Save the story state to fix the active fight page bug
		storyReader.Save(telling);
		
		return state;
	}
	
	public void SendEvent(bool ESCAPE, bool WIN){
		var count = 0;
		var survivors = Collection.GetGroup<Person>("person", true);
		foreach(var p in survivors){
        	if(!p.IsSealed()){
        		count++;
        	}
		}

		// Any failure while building or sending analytics is swallowed, so it cannot interrupt
		// ending the fight.
		try {
			// Escape outranks WIN in fight_outcome, and attack and health are reported as at least
			// 1. enemy_hit_chance truncates, so a Roll of 0.357 reports 35.
			var data = new Dictionary<string, object>() { 	{ "enemy_id", enemy.person.Id },
															{ "enemy_attack", Mathf.Max(enemy.Power,1) }, 
															{ "enemy_health", Mathf.Max(enemy.energy.Max,1) }, 
															{ "fighter_count", people.Count }, 
															{ "total_fighter_health", Mathf.RoundToInt(totalHealth) }, 
															{ "total_fighter_attack", Mathf.RoundToInt(totalAttack) },
															{ "fight_outcome", (ESCAPE ? "escape" : (WIN ? "win" : "lose"))}, 
															{ "total_survivor_count", count},
															{ "enemy_hit_chance", (int) (enemy.Roll*100.0f) }};

			// Vanilla doesn't have level or tier, only override where they exist in the data.
			if (enemy.level > 0) {
				data.Add("fight_level", enemy.level);
			} else {
				data.Add("fight_level", null);
			}
			if (enemy.tier > 0) {
				data.Add("fight_tier", enemy.tier);
			} else {
				data.Add("fight_tier", null);
			}

			AnalyticsManager.SendEvent("fight_end", data); 
		} catch {}
	}

	float RollForEnemies() {
		// Enemy power is fixed and has no random element.
		return enemy.Power;
	}
	
	float RollForPeople() {
		float total = 0f;

		// If there's duplicate entries in the list then it can double the skill value - 
		// this fixes the skill roll for duplicate entries in the list. A set would be faster,
		// but would drop our order.
		people = people.Distinct<Person>().ToList();

		for (var i = 0; i < people.Count; i++) {
			var person = people[i];
			if (!person.Energy.IsEmpty()){
				total += person.FindSkill(SkillType.FIGHT).Current;
			}
		}
		return total;
	}

	public static void Interpret(StoryReader reader, StoryWriter writer, ChoiceHandler handler) {
		//Check if there is a blacklisted tag in the current location
		if (reader.story.Location != null && reader.story.Location.IsBlacklisted()) {
			reader.End();
			return;
		}
		
		var fight = new Fight();
		fight.telling = reader.telling;
		fight.storyReader = reader;

		StoryChoice escape = new StoryChoice();
		StoryChoice attack = new StoryChoice();
		// A later choice with the same flag replaces an earlier one. A choice flagged both Escape
		// and Continue fills both slots.
		foreach (XmlNode node in reader.telling.ChildNodes) {
			switch(node.Name) {
			case "enemy":
				fight.enemy = Enemy.Create(node);
				Debug.LogFormat("Enemy: {0}", fight.enemy.person.DescriptionInfo.Title);
				Debug.LogFormat("Enemy toughness: {0}/{1}", fight.enemy.energy.Current, fight.enemy.energy.Max);
				Debug.LogFormat("Enemy power: {0}/{1}", fight.enemy.skill.Current, fight.enemy.skill.Max);
				break;
			case "win":
				fight.win = node.FirstChild;
				break;
			case "lose":
				fight.lose = node.FirstChild;
				break;
			case "choice":
				var choice = handler.Create(reader.telling, node);
				if (choice.HasFlag(ChoiceType.Escape)) {
					escape = choice;
				}
				if (choice.HasFlag(ChoiceType.Continue)) {
					attack = choice;
				}
				break;
			}
		}
		
		fight.escape = escape;
		fight.attack = attack;
		fight.location = reader.story.Location;
		// This is a copy, so the Distinct reassignments in Start and RollForPeople leave the
		// story's own list unchanged.
		fight.people = reader.story.People.ToList();
		fight.uid = System.Guid.NewGuid().ToString();
		
		Fight.onFightStart.Invoke (fight);
	}
}
