/*
 * Lays out a fight: one pooled EnemyItemView in the enemy container, and one pooled PersonItemView
 * per person in the people container, all spawned from the "views" pool. Callers add the enemy and
 * the people, then drive animations (intro, damage in each direction, run away, heal) and refresh
 * all item views together. Clear hands every spawned view back to the pool. TriggerIntro and the
 * two damage animations use the enemy field without a null check, so AddEnemy must have run first.
 * Fight numbers go to a separate status view through UpdateStats and the roll methods.
 */
using UnityEngine;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine.UI;
using DriftwoodIsland.Logic;
using PathologicalGames;

namespace DriftwoodIsland {
public class FightArenaView : BasicView {

    [Header("Containers")]
	[SerializeField]
	protected RectTransform enemyContainer;
	[SerializeField]
	protected RectTransform peopleContainer;
	protected EnemyItemView enemy;
    [SerializeField]
    protected ScrollRect PeopleScroll;
    [Header("Fight Status")]
	[SerializeField]
	protected FightStatusView fightStatusView;

	protected List<PersonItemView> people = new List<PersonItemView>();

	public void AddEnemy(Enemy enemy) {
		EnemyItemView ei = PoolManager.Pools["views"].Spawn("EnemyItemView", enemyContainer).GetComponent<EnemyItemView>();
		ei.Init();
		ei.transform.localScale = Vector3.one;
		ei.Enemy = enemy;	

		this.enemy = ei;
	}

	public void AddPeople(List<Person> people) {
		for (int i = 0 ; i < people.Count ; i++) {
			AddPerson(people[i]);
		}
	}

	public void AddPerson(Person person) {

		PersonItemView pi = PoolManager.Pools["views"].Spawn("PersonItemView", peopleContainer).GetComponent<PersonItemView>();
		pi.Init();
		pi.transform.localScale = Vector3.one; 
		pi.Person = person;

		people.Add(pi);
	}

	public void TriggerIntro() {
		foreach (PersonItemView pi in people) {
			pi.TriggerIntro();
		}
		enemy.TriggerIntro();
	}

	public override void Clear ()
	{
		base.Clear();

		if (enemy != null) {
			enemy.Clear();
			PoolManager.Pools["views"].Despawn(enemy.transform);
			enemy = null;
		}

		// Walking backwards lets RemoveAt drop each entry without shifting the indices still to be
		// visited.
		for (int i = people.Count-1 ; i >= 0 ; i--) {
			people[i].Clear();
			PoolManager.Pools["views"].Despawn(people[i].transform);
			people.RemoveAt(i);
		}

		people.Clear();
	}

	public void AnimateEnemyDamage()
	{
		foreach (PersonItemView pv in people) {
			pv.DealDamage();
		}
		enemy.TakeDamage();
	}

	public void AnimatePeopleDamage()
	{
		enemy.DealDamage();
		foreach (PersonItemView pv in people) {
			pv.TakeDamage();
		}
	}

	public void Refresh(bool forceSnap) {

		foreach (PersonItemView pv in people) {
			if (pv != null) {
				pv.Refresh(forceSnap);
			}
		}

		if (enemy != null) {
			enemy.Refresh(forceSnap);
		}
	}

	public void HealPerson(Person p) {

		foreach (PersonItemView pv in people) {

			// Only the matching person is scrolled to and healed; every other person view has its
			// running animation cancelled.
			if (pv.Person == p) {
				ScrollBeforeHeal(pv);
				pv.Heal();
			} else {
				CancelHealSparks(pv);
			}
		}

		Refresh();
	}

    private void ScrollBeforeHeal(PersonItemView personItem)
    {
        // Maps the item's y position to a scroll position. With height 600 and posY -200,
        // (600-200)/600 ≈ 0.67 is above 0.5, so posY becomes -170 and the result is 430/600 ≈
        // 0.72. The result is clamped to the range 0..1.
        float height = peopleContainer.rect.height;
		float posY = (personItem.transform as RectTransform).anchoredPosition.y;
		if ((height + posY) / height > 0.5f)
		{
			posY += 30;
		}
		PeopleScroll.verticalNormalizedPosition = Mathf.Max(Mathf.Min((height + posY) / height, 1), 0);
    }

	public void CancelAllSparks() {

		foreach (PersonItemView pv in people) {
			CancelHealSparks(pv);
		}
	}
	
	private void CancelHealSparks(PersonItemView personItem) {
		personItem.CancelAnimation();
	}

	public override void Refresh ()
	{
		Refresh(false);
	}

	public void UpdateStats(float enemySkill, float peopleSkill, float enemyRoll) {
		fightStatusView.EnemySkill = enemySkill;
		fightStatusView.PeopleSkill = peopleSkill;
		fightStatusView.Roll = enemyRoll;
	}

	public void AnimateRunAway() {
		foreach (PersonItemView pi in people) {
			pi.RunAway();
		}
	}

	public void AnimateRoll(float roll, float duration) {
		fightStatusView.AnimateRoll(roll, 1, duration);
	}

	public void ResetRoll(float roll) {
		fightStatusView.ResetRoll(roll);
	}
}

}
