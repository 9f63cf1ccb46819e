namespace DriftwoodIsland.Tutorial
{
	/// <summary>
	/// What a tutorial step lets the player do with the object named by its action id.
	/// </summary>
	public enum TutorialAction
	{
		/// <summary>
		/// With NONE, the base CanSelect, CanOpen and CanDeploy checks all refuse.
		/// </summary>
		NONE,
		SELECT,
		OPEN,
		DEPLOY
	}
}
