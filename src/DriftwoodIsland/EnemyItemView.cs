/*
 * Displays one enemy in the fight arena: a pooled character view, spawned on the first refresh,
 * shows the enemy's person, and an energy view shows its energy. Setting Enemy refreshes both.
 * TakeDamage and DealDamage play character animations only while energy remains, and the energy
 * view's snap callback plays the death animation once energy is empty. Init must run before use,
 * since it clears state left on a pooled instance and wires the snap listener; Clear returns the
 * character view to the "views" pool.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;

namespace DriftwoodIsland {
public class EnemyItemView : ContainerView<Person> {

	[SerializeField]
	protected RectTransform characterContainer;

	[SerializeField]
	protected Image deadImage;

	protected CharacterView characterView;

	[SerializeField]
	Animation _animation;

	private Enemy enemy;

	[SerializeField]
	protected EnergyView energyView;

	public void TriggerIntro() {
		_animation.Play("enemyIntro");
	}

	public override void Init ()
	{
		base.Init();

		Clear();

		// Removing listeners before adding means a reused instance that is initialised again keeps
		// exactly one snap listener.
		energyView.OnSnap.RemoveAllListeners();
		energyView.OnSnap.AddListener(EnergyViewSnapped);
	}

	public Enemy Enemy {
		set {

			enemy = value;

			Refresh();
		}
	}

	public void TakeDamage() {
		// Reassigning the same enemy runs Refresh, so the energy bar shows the new value before
		// the emptiness check picks the animation.
		Enemy = enemy;
		if (!energyView.Energy.IsEmpty()) {
			characterView.TakeDamage();
		}
	}

	public void DealDamage() {
		if (!energyView.Energy.IsEmpty()) {
			characterView.DealDamage(false);
		}
	}

	public override void Refresh ()
	{
		Refresh(false);
	}

	public void Refresh(bool forceSnap) {

		if (characterView == null) {
			// The view is spawned lazily and kept until Clear, so repeated refreshes reuse the
			// same character view.
			characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer).GetComponent<CharacterView>();
			characterView.name = "CharacterView";
			characterView.transform.localScale = Vector3.one;
		}

		energyView.SetEnergy(enemy.energy, forceSnap);

		if (enemy.person != null) {
			characterView.Person = enemy.person;
            characterView.transform.localScale = Vector3.one;

   
            characterView.Refresh();
		}
			
		if (enemy.energy.IsEmpty() && !deadImage.gameObject.activeSelf) {
		}
		else if (!enemy.energy.IsEmpty() && deadImage.gameObject.activeSelf) {
		}
	}

	public void EnergyViewSnapped()
	{
		if (enemy.energy.IsEmpty()) {
			_animation.Play("enemyDead");
		}
	}

	public override void Clear ()
	{
		base.Clear();

		energyView.OnSnap.RemoveAllListeners();
		energyView.Clear();


		if (characterView != null) {
			characterView.Clear();
			PoolManager.Pools["views"].Despawn(characterView.transform);
			characterView = null;
		}
	}

}

}
