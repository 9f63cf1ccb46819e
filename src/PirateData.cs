/*
 * Serializable save record of pirate event progress: flags, challenge order and index, and saved
 * data for each challenge part.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PirateData
{
	public double timestamp;

	public bool isCompleted;
	public bool isRewarded;
	public bool seenIntro;
	public bool seenOutro;

	public int challengeIndex;
	public List<ChallengeType> challenges;

	public CaptainPartData captain;
	public GrindPartData grind;
	public FightPartData fight;
	public BetPartData bet;
	public List<int> flags;
}
