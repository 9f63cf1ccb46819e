using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// The rehabs: a person whose energy (or charge) ran out is sent to their own rehab and is healed to full
	/// when its work ends.
	/// </summary>
	public class RehabManager : LocationManager<Rehab>
	{
		/// <summary>Sends a dead person to heal at their rehab (made for them when missing); the healing starts at once.</summary>
		public static void Rehabilitate(Person person)
		{
			if (person == null || person.IsHealing())
				return;

			Rehab rehab = Collection.GetObject<Rehab>(person.Id + "_rehab");
			if (rehab == null)
			{
				rehab = Collection.Factory.CreateRehab(person);
				Collection.AddObject(rehab);
			}

			if (person.IsBusy())
				Work.Remove(person.Assignment.Location, person);

			if (rehab.IsLocked())
				rehab.Unlock();

			Work.Add(rehab, person);
			Work.Send(rehab);
		}

		protected override void DuringWork(Rehab location, List<Person> people)
		{
			foreach (Person person in people)
			{
				person.Energy.ChangeToFull();

				if (person.HasCharges())
					person.Charge.ChangeToFull();
			}

			base.DuringWork(location, people);

			Game.PeopleView.Refresh();
		}
	}
}
