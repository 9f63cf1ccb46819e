namespace DriftwoodIsland
{
	/// <summary>
	/// A bar that tracks how far the player is towards a goal (e.g. the essence a character costs).
	/// </summary>
	public class TrackerStatView : StatView
	{
		private float track;

		public void UpdateTrack(float progress)
		{
			this.track = progress;
			this.Refresh();
		}

		public override void Refresh()
		{
			base.Refresh();
			this.SetBarProgress(this.fullImage, this.track);
		}
	}
}
