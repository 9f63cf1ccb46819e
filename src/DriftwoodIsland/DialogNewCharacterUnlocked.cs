using DG.Tweening;
using DriftwoodIsland.Data;
using PathologicalGames;
using TMPro;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// Greets a character that the player has just unlocked (bought in the shop or with a pack):
	/// the character flies from where it was shown into the dialog, with its name. When the dialog
	/// closes, the place it came from is shown again and the people view takes the new character in.
	/// </summary>
	public class DialogNewCharacterUnlocked : DialogView
	{
		[SerializeField]
		private RectTransform characterContainer;

		[SerializeField]
		private TextMeshProUGUI personName;

		[SerializeField]
		private float flyDuration = 0.5f;

		private CharacterView characterView;

		private RectTransform source;

		public void Animate(Person person, RectTransform from)
		{
			if (person == null)
			{
				return;
			}

			if (source != null && source != from)
			{
				source.gameObject.SetActive(true);
			}
			source = from;

			if (characterView == null)
			{
				characterView = PoolManager.Pools["views"].Spawn("CharacterView", characterContainer).GetComponent<CharacterView>();
			}
			characterView.Person = person;

			personName.text = string.Format("{0}\n<font=\"title_10\"><size=10><color=#7C1B34FF>{1}</color></size></font>", person.DescriptionInfo.Title, person.DescriptionInfo.Description);

			Show();

			characterContainer.DOKill(true);
			Vector3 target = characterContainer.position;
			if (from != null)
			{
				characterContainer.position = from.position;
			}
			characterContainer.DOMove(target, flyDuration).SetEase(Ease.OutBack);
		}

		protected override void OnHideEnd()
		{
			base.OnHideEnd();

			characterContainer.DOKill(true);

			if (characterView != null)
			{
				PoolManager.Pools["views"].Despawn(characterView.transform);
				characterView.Clear();
				characterView = null;
			}

			if (source != null)
			{
				source.gameObject.SetActive(true);
				source = null;
			}

			Game.PeopleView.Refresh();
		}
	}
}
