/*
 * Displays one Person: a pooled CharacterView created on the first Refresh, an energy bar, a dead
 * marker, and named clips on a legacy Animation. Assigning Person refreshes everything. Refresh
 * pushes the person's energy to the EnergyView and toggles the dead image from Energy.IsEmpty.
 * When the energy bar finishes its snap, EnergyViewSnapped plays the death clip if energy is
 * empty. Clear despawns the character view and removes the snap listener, so the handler stays off
 * until the next Init.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace DriftwoodIsland {
    public class PersonItemView : ContainerView<DriftwoodIsland.Data.Person> {

        [SerializeField]
        protected RectTransform characterContainer;

        protected CharacterView characterView;

        [SerializeField]
        protected EnergyView energyView;

        [SerializeField]
        protected Image deadImage;

        [SerializeField]
        private Animation _animation;

        [SerializeField]
        private ParticleSystem HealParticleSystem;

        protected Person person;

        public Person Person {
            get {
                return this.person;
            }

            set {
                this.person = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Clear runs before the listener is added because Clear removes every OnSnap listener.
        /// </summary>
        public override void Init() {
            base.Init();

            if (this.characterView != null) { this.characterView.Init(); }
            this.Clear();
            this.energyView.Init();

            this.energyView.OnSnap.AddListener(EnergyViewSnapped);

        }

        public void TriggerIntro() {
            this._animation.Play("personIntro");
        }

        public override void Refresh() {
            this.Refresh(false);
        }

        /// <summary>
        /// Needs a non-null person, since its Energy is read; forceSnap is handed to
        /// EnergyView.SetEnergy.
        /// </summary>
        public void Refresh(bool forceSnap) {
            if (this.characterView == null) {
                // Spawned on first need into characterContainer, scaled to one, anchored at the
                // container's lower-left corner with zero offset, and made first sibling so it is
                // drawn behind the other children.
                this.characterView = PathologicalGames.PoolManager.Pools["views"].Spawn("CharacterView", this.characterContainer).GetComponent<CharacterView>();
                this.characterView.name = "CharacterView";
                this.characterView.transform.localScale = Vector3.one;
                (this.characterView.transform as RectTransform).anchorMin = Vector2.zero;
                (this.characterView.transform as RectTransform).anchorMax = Vector2.zero;
                (this.characterView.transform as RectTransform).anchoredPosition = Vector2.zero;
                this.characterView.transform.SetAsFirstSibling();
            }

            this.characterView.Person = this.person;

            this.energyView.SetEnergy(this.person.Energy, forceSnap);

            // The dead image is switched only when its state has to change.
            if (this.person.Energy.IsEmpty() && this.deadImage.gameObject.activeSelf == false) {
                this.deadImage.gameObject.SetActive(true);
            }
            else if (!this.person.Energy.IsEmpty() && this.deadImage.gameObject.activeSelf == true) {
                this.deadImage.gameObject.SetActive(false);
            }
        }

        public void TakeDamage() {

            // Reassigning the same person runs Refresh, so the energy bar takes the new value
            // before the check below.
            this.Person = this.person;

            // Both hit reactions depend on the energy bar's value, so a view showing empty energy
            // plays neither.
            if (!this.energyView.Energy.IsEmpty()) {
                this.characterView.TakeDamage();
            }
        }

        public void DealDamage() {
            if (!this.energyView.Energy.IsEmpty()) {
                this.characterView.DealDamage(true);
            }
        }

        public void Heal() {
            this._animation.Play("personFightHeal");
        }


        public void RunAway() {
            this._animation.Play("personRunaway");
        }

        public void EnergyViewSnapped() {

            if (this.person.Energy.IsEmpty()) {
                this._animation.Play("personDead");
            }
        }

        /// <summary>
        /// Only the heal particles and their children are stopped; clips on the Animation keep
        /// playing.
        /// </summary>
        public void CancelAnimation() {
            if (this.HealParticleSystem.isPlaying) {
                this.HealParticleSystem.Stop(true);
            }
        }

        public override void Clear() {
            base.Clear();
            
            this.energyView.OnSnap.RemoveAllListeners();

            // Nulled so the view holds no person while pooled; the character view is despawned
            // too, and the next Refresh spawns a fresh one.
            this.person = null;

            if (this.characterView != null) {
                this.characterView.Clear();
                PathologicalGames.PoolManager.Pools["views"].Despawn(this.characterView.transform);
                this.characterView = null;
            }
        }

    }
}
