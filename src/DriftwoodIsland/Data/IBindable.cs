namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An object that takes a slot (on the map or in the camp): the id of the slot it is bound to.
	/// </summary>
	public interface IBindable
	{
		int SlotId { get; set; }
	}
}
