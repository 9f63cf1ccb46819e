/*
 * Pooled row that shows either a level's goals or its reward as a strip of item cells under a flag
 * label. AddGoals and AddReward each destroy the previous cells, spawn new ones into holder, then
 * tween the layout padding from 300 left and -300 right to zero so the strip slides in from the
 * right. Goals start after 0.5 s and the reward after 0.7 s, so in the popup's two rows the reward
 * follows the goals. showTween is kept so Destroy can stop an unfinished slide.
 */
using System.Collections.Generic;
using VelmeRel.Game.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelmeRel.Game.Garden {
	public class GardenPopupLevelStart : Poolable {

		[SerializeField] private RectTransform holder;
		[SerializeField] private GameObject flag;
		[SerializeField] private TextMeshProUGUI flagText;
		[SerializeField] private LayoutGroup layoutGroup;

		private Tweener showTween;
		private GameGarden garden;
		private List<Poolable> items = new List<Poolable>();
		
		public GardenPopupLevelStart Init(GameGarden garden) {
			this.garden = garden;
			return this;
		}

		public GardenPopupLevelStart AddReward() {
			flagText.text = Localization.Get(544);
			foreach(Poolable p in items) {
				p.Destroy();
			}
			items.Clear();

			var reward = this.garden.model.level.reward;
			var rewardConfig = this.garden.GetRewardConfig(reward);

			// A reward with no config leaves the strip empty but still runs the slide and its
			// sound.
			if(rewardConfig != null) {
				GardenPopupLevelStartItem pitem = Pooler.Spawn<GardenPopupLevelStartItem>("GardenPopupLevelStartItem", holder);
				pitem.Init(garden, rewardConfig.icon, rewardConfig.LevelText, rewardConfig.LevelTextSub);
				items.Add(pitem);
			}

			layoutGroup.padding = new RectOffset(300, -300, 0, 5);
			showTween = DOTween.To(()=> layoutGroup.padding, R => layoutGroup.padding = R, new RectOffset(0, 0, 0, 5), 0.6f).SetEase(Ease.OutBack).SetDelay(0.7f).OnComplete(()=>{
				showTween = null;
			}).OnStart(()=>{
				AudioController.Play("logbook_bubble_show");
			});
			return this;
		}

		public GardenPopupLevelStart AddGoals() {
			flagText.text = Localization.Get(543);
			
			foreach(Poolable p in items) {
				p.Destroy();
			}
			items.Clear();

			foreach(GardenLevelGoal goal in garden.model.level.goals) {
				// Spacer before every goal but the first: three goals give cell, spacer, cell,
				// spacer, cell.
				if(items.Count > 0) {
					items.Add(Pooler.Spawn<Poolable>("GardenPopupLevelStartSpacer", holder));
				}
				var pitem = Pooler.Spawn<GardenPopupLevelStartItem>("GardenPopupLevelStartItem", holder);
				
				var produce = this.garden.GetProduce(goal.produce);
				pitem.Init(garden, produce.icon, goal.target.ToString(), produce.LevelText);
				items.Add(pitem);
			}

			layoutGroup.padding = new RectOffset(300, -300, 0, 5);
			showTween = DOTween.To(()=> layoutGroup.padding, R => layoutGroup.padding = R, new RectOffset(0, 0, 0, 5), 0.6f).SetEase(Ease.OutBack).SetDelay(0.5f).OnComplete(()=>{
				showTween = null;
			}).OnStart(()=>{
				AudioController.Play("logbook_bubble_show");
			});
			return this;
		}

		public override void Destroy() {
			if(showTween != null) {
				showTween.Kill();
				showTween = null;
			}
			foreach(Poolable p in items) {
				p.Destroy();
			}
			items.Clear();
			garden = null;
			base.Destroy();
		}
	}
}
