using System.Collections.Generic;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Tutorial
{
	/// <summary>
	/// Drives the tutorial: runs its steps (the TutorialPart children, in order) one at a time from the
	/// step index saved in the game data. Each frame (Process) the running step is checked; when its end
	/// condition holds, the step ends, the index moves on and the next step begins. After the last step
	/// the tutorial is switched off. While it runs, the running step decides what the player may select,
	/// open, deploy and use; listeners of OnTutorialUpdate are told whenever that changes.
	/// </summary>
	public class TutorialView : MonoBehaviour
	{
		[SerializeField]
		private List<TutorialPart> parts = new List<TutorialPart>();

		public UnityEvent OnTutorialUpdate = new UnityEvent();

		private TutorialPart current;

		private void Awake()
		{
			if (parts.Count == 0)
			{
				for (int i = 0; i < transform.childCount; i++)
				{
					TutorialPart part = transform.GetChild(i).GetComponent<TutorialPart>();
					if (part != null)
					{
						parts.Add(part);
					}
				}
			}

			for (int i = 0; i < parts.Count; i++)
			{
				parts[i].tutorialListId = i;
				parts[i].gameObject.SetActive(false);
			}
		}

		private bool IsRunning
		{
			get { return Game.Instance != null && Game.Instance.IsTutorialActive; }
		}

		/// <summary>The step that the saved index points at while the tutorial runs, else null.</summary>
		private TutorialPart Step
		{
			get
			{
				if (!IsRunning)
				{
					return null;
				}
				int index = Collection.Tutorial.Index;
				return index >= 0 && index < parts.Count ? parts[index] : null;
			}
		}

		public void Process()
		{
			if (!IsRunning)
			{
				EndCurrent();
				UseEmptyHandles();
				return;
			}

			TutorialPart step = Step;
			if (step == null)
			{
				Finish();
				return;
			}

			if (current != step)
			{
				EndCurrent();
				current = step;
				current.gameObject.SetActive(true);
				current.Begin();
				OnTutorialUpdate.Invoke();
			}

			if (current.Check())
			{
				current.SendAnalytics();
				EndCurrent();
				Collection.Tutorial.Index++;
				Game.Instance.ScheduleAutoSave();
				OnTutorialUpdate.Invoke();
			}
		}

		public bool CanSelect(string ID)
		{
			TutorialPart step = Step;
			return step == null || step.CanSelect(ID);
		}

		public bool MustSelectInGroup(string GROUP)
		{
			TutorialPart step = Step;
			return step != null && step.MustSelectInGroup(GROUP);
		}

		public bool CanOpen(string ID)
		{
			TutorialPart step = Step;
			return step == null || step.CanOpen(ID);
		}

		public bool CanDeploy(Location location, Person person)
		{
			TutorialPart step = Step;
			return step == null || step.CanDeploy(location, person);
		}

		public bool CanUse(string ID)
		{
			TutorialPart step = Step;
			return step == null || step.CanUse(ID);
		}

		/// <summary>
		/// Stops the tutorial. Unless the game data was already set by the caller, it is switched off
		/// and its index moved past the last step.
		/// </summary>
		public void Cancel(bool DATA_SET = false)
		{
			EndCurrent();
			if (!DATA_SET && Collection.Tutorial != null)
			{
				Collection.Tutorial.Enabled = false;
				Collection.Tutorial.Index = parts.Count;
			}
			OnTutorialUpdate.Invoke();
		}

		private void Finish()
		{
			EndCurrent();
			Collection.Tutorial.Enabled = false;
			Game.Instance.ScheduleAutoSave();
			OnTutorialUpdate.Invoke();
		}

		private void EndCurrent()
		{
			if (current == null)
			{
				return;
			}
			TutorialPart part = current;
			current = null;
			part.End();
			part.gameObject.SetActive(false);
		}

		private void UseEmptyHandles()
		{
			if (!Game.ExploreView.UseEmpty)
			{
				Game.ExploreView.UseEmpty = true;
			}
			if (!Game.ForageView.UseEmpty)
			{
				Game.ForageView.UseEmpty = true;
			}
			if (!Game.BuildView.UseEmpty)
			{
				Game.BuildView.UseEmpty = true;
			}
			if (!Game.LaborView.UseEmpty)
			{
				Game.LaborView.UseEmpty = true;
			}
		}
	}
}
