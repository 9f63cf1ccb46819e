/*
 * Runs the fight dialog. When Fight.onFightStart fires, StartFight fills the arena, wires the hold
 * buttons and slides the dialog in. Holding attack runs the RepeatAttack coroutine, which calls
 * fight.Attack once per loop, animates and sounds each result, and on a win or loss reports it,
 * reads the matching story entry and leaves. prevState and nextState carry the last attack result
 * across presses, so a press that cuts a loop short first replays that result. Heal buys a potion
 * when none is in stock and uses it on the eligible person with the lowest energy progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;


public class FightView : DialogView
{
	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened instance.
	/// </summary>
	public static FightView instance;

	[Header("References")] 
	[SerializeField]
	private DriftwoodIsland.FightArenaView arena = null;
	[SerializeField] private HoldButton attack = null;
	[SerializeField]
	private HoldButton escape = null;
	[SerializeField] private HoldButton heal = null;

	[SerializeField]
	private TMPro.TextMeshProUGUI attackText = null;
	
	[SerializeField]
	private TMPro.TextMeshProUGUI attackTextIntro = null;
	
	[SerializeField]
	private TMPro.TextMeshProUGUI escapeText = null;
	
	[SerializeField]
	private TMPro.TextMeshProUGUI healText = null;
	[SerializeField] private Image healIcon = null;
	[SerializeField] private Sprite noHeal = null;
	[SerializeField] private Sprite hasHeal = null;

	[SerializeField] private Animation _animation;
	
	[Header("IphoneX Handling")]
	[SerializeField] 
	private Image defaultBackground;
	[SerializeField]
	private Image iphoneXBackground;

	private Fight fight = null;
	/// <summary>
	/// Holds the running RepeatAttack; OnAttackDown and Hide stop it through this reference.
	/// </summary>
	private IEnumerator _coroutine = null;
	
	private bool buttonDown = false;
	/// <summary>
	/// Set when a press stops a running loop; the next loop replays the cut-off result quickly and
	/// skips the long spin.
	/// </summary>
	private bool interupted = false;

	private bool escapeInteraction = true;

	[Header("Fast Fight")] 
	[SerializeField]
	private float threshold = 200;
	private DateTime pressDateTime = DateTime.UtcNow;

	/// <summary>
	/// nextState holds the latest fight.Attack result; prevState copies it at the start of each
	/// loop so the previous result stays available.
	/// </summary>
	private FightState prevState;

	private FightState nextState;

	private DriftwoodIsland.Data.Build potion = null;

	private int numOfPotions = -1;

	protected override void Awake()
	{
		base.Awake();

		instance = this;
		Fight.onFightStart.AddListener(StartFight);
		
		ScreenDetector.OnScreenChanged.AddListener(OnScreenChanged);
        OnScreenChanged(ScreenDetector.DeviceScreenSettings);
	}
	
	private void OnScreenChanged(DeviceScreenSettings screenSettings)
	{
		if(screenSettings.hasBang)
		{
			defaultBackground.gameObject.SetActive(false);
			iphoneXBackground.gameObject.SetActive(true);
		}
		else
		{
			defaultBackground.gameObject.SetActive(true);
			iphoneXBackground.gameObject.SetActive(false);
		}
	}
	
	protected override void OnBackButtonClick()
	{
		base.OnBackButtonClick();
	}
	
	/// <summary>
	/// While a fight is live, navigation to this dialog is refused through Navigation.Blocked. The
	/// win and loss paths clear fight before calling this, so the base handling runs for them.
	/// </summary>
	protected override void OnNavigation(GameObject view)
	{
		if(view == gameObject)
		{
			if (this.fight == null)
			{
				base.OnNavigation(view);
			}
			else
				Game.Navigation.Blocked();
		}
	}
	
	public void OnAttackDown()
	{
		// A new press while a loop is running stops that loop, possibly mid-animation. It cuts the
		// spin sound and flags interupted so that the new loop replays the unfinished result.
		if (_coroutine != null)
		{
			StopCoroutine(_coroutine);

			_coroutine = null;
			interupted = true;
			if (AudioController.IsPlaying("fight_spin"))
			{
				AudioController.Stop("fight_spin");
			}
		}

		if (_coroutine == null && fight != null && fight.people != null && fight.location != null)
		{
			buttonDown = true;			
			StartCoroutine(_coroutine = RepeatAttack());
		}
	}

	public void OnAttackUp()
	{
		buttonDown = false;
		
		// The release time feeds the long-spin check in RepeatAttack.
		pressDateTime = DateTime.UtcNow;
	}

	IEnumerator RepeatAttack()
	{
		prevState = nextState;
		
		if(fight == null)
			yield break;
		
		if(fight.storyReader == null)
			yield break;
		
		if(fight.people == null)
			yield break;

		if(fight.enemy == null)
			yield break;
		
		// If the last stored result already ended the fight, the fight is settled here without
		// attacking again.
		if (prevState.fightEnemyWin)
		{
			RemoveListeners();

			arena.Refresh();

			fight.SendEvent(false,false);
			fight.storyReader.Read(fight.lose);
			fight = null;

			OnNavigation(this.gameObject);

			Game.ExploreView.Refresh();
			if(Game.PeopleView != null)
				Game.PeopleView.Refresh();

			yield break;
		}
		
		if (prevState.fightPeopleWin)
		{
			RemoveListeners();
			
			arena.Refresh();

			fight.SendEvent(false,true);
			
			AchievementManager.TriggerEvent(EventTrigger.FIGHT_WIN, fight.enemy.person.Id);
			
			AudioObject winAudioObject = AudioController.Play("fight_win");

			// The win story is read only after the win sound finishes.
			yield return new WaitForSeconds(winAudioObject.timeUntilEnd);
			
			fight.storyReader.Read(fight.win);
			fight = null;

			OnNavigation(this.gameObject);
			
			Game.ExploreView.Refresh();
			if(Game.PeopleView != null)
				Game.PeopleView.Refresh();
			
			yield break;
		}
		
		// Runs one attack per iteration while the button is held; releasing ends the loop after
		// the current iteration.
		while (buttonDown)
		{
			prevState = nextState;
			
			bool longAnimation = false;
			
			if (fight != null && !prevState.fightEnemyWin && !prevState.fightPeopleWin)
			{	
				nextState = fight.Attack();
				
				// For example, with a threshold of 200, a re-press 150 ms after letting go gives a
				// 0.2-second roll. Holding the button past 200 ms makes the later attacks long.
				longAnimation = (DateTime.UtcNow - pressDateTime).TotalMilliseconds > threshold && !interupted;
				
				// Finishes the result that the stopped loop left unplayed: a 0.1-second roll to
				// it, its hit sound and damage animations, then a 0.1-second pause.
				if (interupted)
				{
					interupted = false;
					
					arena.ResetRoll(prevState.roll);
					
					arena.AnimateRoll(prevState.roll, 0.1f);
					
					if (prevState.attackEnemyWin)
					{
						AudioController.Play("fight_hit_2");
					}
					else
					{
						AudioController.Play("fight_hit_1");
					}
					
					if (prevState.attackEnemyWin)
						arena.AnimatePeopleDamage();
					
					if (prevState.attackPeopleWin)
						arena.AnimateEnemyDamage();

					yield return new WaitForSeconds(0.1f);
                    
				}

				if (fight != null)
				{
					arena.UpdateStats(nextState.enemySkill, nextState.peopleSkill, fight.enemy.Roll);
				}

				// A long roll takes 0.8 seconds; during it the loop waits for the spin sound to
				// end, then waits 0.2 seconds more after the hit sound before the damage
				// animations.
				arena.AnimateRoll(nextState.roll, longAnimation ? 0.8f : 0.2f);

				AudioObject spinAudioObject = null;
				if (longAnimation)
				{
					spinAudioObject = AudioController.Play("fight_spin");
				}

				if (longAnimation && spinAudioObject != null)
				{
					yield return new WaitForSeconds(spinAudioObject.timeUntilEnd);
				}

				AudioObject targetFightClip = nextState.attackEnemyWin ? AudioController.Play("fight_hit_2") : AudioController.Play("fight_hit_1");

				if (longAnimation && targetFightClip != null)
				{
					yield return new WaitForSeconds(longAnimation ? 0.2f : 0);
				}
				
				if (nextState.attackEnemyWin)
					arena.AnimatePeopleDamage();
				
				if (nextState.attackPeopleWin)
					arena.AnimateEnemyDamage();
								
			}
			
			// Removing the listeners first stops further presses from starting a loop once the
			// fight has ended.
			if (nextState.fightEnemyWin)
			{
				RemoveListeners();
				
				if (fight != null)
				{
					fight.SendEvent(false,false);
					fight.storyReader.Read(fight.lose);	
					fight = null;
				}
				
				OnNavigation(this.gameObject);

				Game.ExploreView.Refresh();
				if(Game.PeopleView != null)
					Game.PeopleView.Refresh();
				
				yield break;
			}
			
			if (nextState.fightPeopleWin)
			{
				RemoveListeners();
				
				if (fight != null)
				{
					fight.SendEvent(false,true);
					AchievementManager.TriggerEvent(EventTrigger.FIGHT_WIN, fight.enemy.person.Id);
					AudioObject winAudioObject = AudioController.Play("fight_win");
					yield return new WaitForSeconds(winAudioObject.timeUntilEnd);
					fight.storyReader.Read(fight.win);
					fight = null;
				}

				OnNavigation(this.gameObject);

				Game.ExploreView.Refresh();
				if(Game.PeopleView != null)
					Game.PeopleView.Refresh();
				
				yield break;
			}
			
            // Short rolls still yield one frame, so holding the button gives at most one attack
            // per frame.
            if(!longAnimation)
			    yield return null;
            
            interupted = false;
		}

		_coroutine = null;
	}

	public void StartFight(Fight fight)
	{
		arena.Clear();
		
		this.fight = fight;
		arena.AddEnemy(fight.enemy);
		arena.AddPeople(fight.people);
		// Replaces the last fight's stored result so that the first press reads this fight's
		// state.
		nextState = new FightState();
		
		// Clearing before adding keeps each button at one handler across repeated fights.
		RemoveListeners();
		
		attack.onUp.AddListener(OnAttackUp);
		attack.onDown.AddListener(OnAttackDown);
		attackText.text = fight.attack.look.Text;
		attackTextIntro.text = fight.attack.look.Text;
		
		// The escape button appears only when the escape choice carries the Escape flag.
		if (fight.escape.HasFlag(ChoiceType.Escape))
		{
			escape.gameObject.SetActive(true);
			escape.onDown.AddListener(ChooseEscape);
			escapeInteraction = true;
			escapeText.text = fight.escape.look.Text;
		}
		else
		{
			escape.gameObject.SetActive(false);
		}

		heal.onDown.AddListener(ChooseHeal);

		Show();

		// fight.Start supplies the opening skills shown before any attack.
		FightState roll = this.fight.Start();
        AudioController.Play("fight_start");
        
		arena.UpdateStats(roll.enemySkill, roll.peopleSkill, fight.enemy.Roll);
		_animation.Play();
		arena.TriggerIntro();
	}

	private void RemoveListeners()
	{
		if (attack != null)
		{
			attack.onDown.RemoveAllListeners();
			attack.onUp.RemoveAllListeners();
		}
		if (escape != null)
		{
			escape.onDown.RemoveAllListeners();
		}
		if (heal != null)
		{
			heal.onDown.RemoveAllListeners();
		}
	}

	private void ChooseEscape()
	{
		if(fight == null)
			return;
		
		if (escapeInteraction)
		{
			// Reports an escape, selects the escape choice with no target and clears fight before
			// navigating back.
			fight.SendEvent(true, false);
			fight.escape.Select(null);
			fight = null;

			Game.Navigation.Back(gameObject);
			arena.AnimateRunAway();
			AudioController.Play("fight_escape");
		}
	}

	/// <summary>
	/// Healing candidates are people whose energy is not empty.
	/// </summary>
	private bool CanHeal(Person person)
	{
		if (person == null)
			return false;
		return !person.Energy.IsEmpty();
	}

	private void ChooseHeal()
	{
		// The views are refreshed first so that CanHeal and PotionCount reflect the current stock.
		Game.BuildView.Refresh();
		Game.ForageView.Refresh();

		if (!Game.ForageView.CanHeal)
			return;
		
		if (fight.people == null)
			return;

		List<Person> people = fight.people.FindAll(CanHeal);

		if (people == null || people.Count == 0)
			return;
		
		// With no potion in stock, one is bought at the price of its first cost entry and used at
		// once. If that cannot be paid, the missing-resource dialog opens with ChooseHeal as its
		// callback.
		if (Game.ForageView.PotionCount == 0)
		{
			potion = Game.BuildView.OnePotion;

			if (potion == null)
				return;
			
			var cost = potion.Cost[0].GetCostModifier();
			if (ShopManager.instance.CanPay(cost))
			{
				ShopManager.instance.TryToPay(cost, "buy heal during fight", "fight");
				ShopManager.instance.BuyInstantly(potion);
				Game.BuildView.Refresh();
				Game.ForageView.Refresh();
				HealSomeone();
			}
			else
			{
				MissingInfo info = MissingManager.instance.Buy(potion);
				info.callback = ChooseHeal;
				MissingView.instance.Show(info);
			}
	        
		}
		else
		{
			HealSomeone();
		}
	}

	private void HealSomeone()
	{
		if (Game.ForageView.CurrentPotion == null)
			return;
		
		List<Person> people = fight.people.FindAll(CanHeal);

		if (people != null && people.Count >= 1)
		{            
			// Picks the candidate with the lowest Energy.Progress, and on a tie keeps the earlier
			// one. For example, progress values 0.6, 0.3 and 0.3 pick the second person.
			Person healPerson = people[0];
            
			for(int x = 1; x < people.Count; x++)
			{
				if (healPerson.Energy.Progress() > people[x].Energy.Progress())
					healPerson = people[x];
			}

			ForageManager.Instance.WorkConsume(Game.ForageView.CurrentPotion, new List<Person>{healPerson},false);
			
			arena.HealPerson(healPerson);

			Game.ForageView.Refresh();
			Game.PeopleView.Refresh();
			
			AudioController.Play("heal");
            
		}
	}

	/// <summary>
	/// The empty override keeps the base shade-click handling from running.
	/// </summary>
	protected override void OnShadeClick()
	{
		
	}
	
	public override void Show()
	{
		if (state == DialogState.OPENING || state == DialogState.OPEN)
		{
			return;
		}

		// Reopening while closing skips the 2.2-second shade delay, and only a closed dialog is
		// added to navigation.
		float showDelay = state == DialogState.CLOSING ? 0.0f : 2.2f;
		
		gameObject.SetActive(true);

		if (state == DialogState.CLOSED)
		{
			Game.Navigation.Add(gameObject);
		}
		else
		{
			OnShowStart();
		}
		
		state = DialogState.OPENING;
		
		dialogCanvas.UpdateVisibility();
		dialogCanvas.ShadeShow(showDelay);
		
		float animationTime = 0.5f;

		rectTransform.DOKill();
		// Anchors start one screen width to the right and slide to full screen over 0.5 seconds;
		// after that, OnShowEnd refreshes the arena.
		rectTransform.anchorMax = new Vector2(2.0f,1);
		rectTransform.anchorMin = new Vector2(1.0f,0);
		rectTransform.DOAnchorMax( Vector2.one, animationTime);
		rectTransform.DOAnchorMin(  Vector2.zero, animationTime).OnComplete(OnShowEnd);
		
	}

	protected override void OnShowStart()
	{
		
	}

	protected override void OnShowEnd()
	{
		base.OnShowEnd();
		arena.Refresh(true);
	}

	/// <summary>
	/// Drops and hides the fight only when the given book reads through this fight's story reader.
	/// </summary>
	public void Interupt(StoryBook book)
	{
		if (fight != null && book != null && book.reader == fight.storyReader)
		{
			this.fight = null;
			Hide();
		}
	}

	public override void Hide()
	{
		if (state == DialogState.CLOSED || state == DialogState.CLOSING)
		{
			return;
		}

		if (_coroutine != null)
		{
			StopCoroutine(_coroutine);

			_coroutine = null;
		}

		// Waits 0.5 seconds before sliding out to the right, unless the dialog was still opening.
		float remain = state == DialogState.OPENING ? 0.0f : 0.5f;
			
		OnHideStart();
		
		float animationTime = 0.5f;

		rectTransform.DOKill();
		rectTransform.DOAnchorMax( new Vector2(2.0f,1.0f), animationTime).SetDelay(remain);
		rectTransform.DOAnchorMin( new Vector2(1.0f,0), animationTime).SetDelay(remain).OnComplete(OnHideEnd);
		
		Game.ExploreView.Refresh();
		Game.PeopleView.Refresh();
	}

	protected override void OnHideStart()
	{
		base.OnHideStart();
	}

	protected override void OnHideEnd()
	{
		arena.Clear();
		base.OnHideEnd();
		LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
		_animation.Stop();
	}
	
	/// <summary>
	/// Each frame, the heal button is shown only while healing is possible. It is labelled with the
	/// potion count, or, when none are left, with the first price tag of one potion as a positive
	/// value plus its icon.
	/// </summary>
	private void Update()
	{
		if(heal.gameObject.activeSelf != Game.ForageView.CanHeal)
			heal.gameObject.SetActive(Game.ForageView.CanHeal);

		if (Game.ForageView.CanHeal == false)
			return;
		
		numOfPotions = Game.ForageView.PotionCount;
		
		if (numOfPotions > 0)
		{
			string healTextString = String.Format(Localization.Get(653), FontWrapper(numOfPotions.ToString()));
			healText.text = healTextString;
			healIcon.overrideSprite = hasHeal;
		}
		else
		{
			potion = Game.BuildView.OnePotion;

			if (potion == null)
				return;
			
			List<ShopManager.PriceTag> tags = ShopManager.instance.GetPriceTags(potion.Cost.ConvertAll<Modifier>(
				input =>
				{
					return input.GetCostModifier();
				}
			));
				
			string valueText = Mathf.Abs(tags[0].value).ToString();
			
			string iconText = DisplayUtil.ToString(tags[0].icon, true, false, true);

			string negativeCost = String.Format(Localization.Get(654), $"{FontWrapper(valueText)}{iconText}");
			
			healText.text = negativeCost;
			healIcon.overrideSprite = noHeal;
		}
	}

	/// <summary>
	/// Text in any language other than English wraps numbers in a TextMeshPro font tag.
	/// </summary>
	private string FontWrapper(string str)
	{
		switch (Localization.currentCode)
		{
			case "en":	return str;
			default: return $"<font=\"complex_title_12_b\">{str}</font>";
		}
		
	}
}
