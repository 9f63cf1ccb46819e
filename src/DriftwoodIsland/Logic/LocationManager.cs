using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// The base of the managers of one kind of location (BuildManager, ExploreManager, LaborManager, …).
	/// CanAssign tells whether a person may be sent to a location, Assign sends them, and when the work of an
	/// assignment of this kind ends, the manager runs BeforeWork, DuringWork and AfterWork on its location and people.
	/// </summary>
	public abstract class LocationManager<T> : MonoBehaviour where T : Location
	{
		public class LocationWorkEvent : UnityEvent<T, List<Person>>
		{
		}

		public static LocationManager<T> Instance;

		/// <summary>Sent before the ended work of a location of this kind is handled.</summary>
		public static LocationWorkEvent OnBeforeWork = new LocationWorkEvent();

		/// <summary>Sent after the ended work of a location of this kind was handled.</summary>
		public static LocationWorkEvent OnAfterWork = new LocationWorkEvent();

		protected virtual void Awake()
		{
			Instance = this;
			Work.OnAssignmentComplete.AddListener(OnAssignmentComplete);
		}

		protected virtual void OnDestroy()
		{
			Work.OnAssignmentComplete.RemoveListener(OnAssignmentComplete);
			if (Instance == this)
				Instance = null;
		}

		/// <summary>
		/// Whether the person may work at the location: both exist, and the person is neither busy, dead nor locked.
		/// The managers add what their kind of location needs (the skill, the cost, …).
		/// </summary>
		public virtual bool CanAssign(T location, Person person)
		{
			if (location == null || person == null)
				return false;

			if (!person.IsAvailable())
				return false;

			return person.IsAssignable();
		}

		public virtual void Assign(T location, Person person)
		{
			Work.Add(location, person);
		}

		private void OnAssignmentComplete(Assignment assignment)
		{
			if (assignment == null)
				return;

			T location = assignment.Location as T;
			if (location == null)
				return;

			List<Person> people = assignment.People != null ? assignment.People.ToList() : new List<Person>();

			BeforeWork(location, people);
			DuringWork(location, people);
			AfterWork(location, people);
		}

		protected virtual void BeforeWork(T location, List<Person> people)
		{
			OnBeforeWork.Invoke(location, people);
		}

		/// <summary>The work is done: the wants that the location triggers are checked and given, and the stories
		/// waiting at the location are told.</summary>
		protected virtual void DuringWork(T location, List<Person> people)
		{
			if (WantManager.Instance != null)
				WantManager.Instance.TriggerWants(location, location);

			// the stories that wait at the location (a hunt's, an escaped fight's) go on with the people who came
			if (location.HasStories())
				foreach (Story story in location.Stories.ToList())
					if (Collection.AddStory(story.Id, story))
						story.People = people;
		}

		protected virtual void AfterWork(T location, List<Person> people)
		{
			OnAfterWork.Invoke(location, people);
		}
	}
}
