namespace VelmeRel.Game
{
	/// <summary>
	/// A garden tile's part (state icon, bar) that takes itself away.
	/// </summary>
	public interface IRemovable
	{
		/// <summary>
		/// What taking the part away involves is left to the implementer.
		/// </summary>
		void Remove();
	}
}
