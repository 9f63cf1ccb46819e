/*
 * Keeps one achievement's progress (its id, its counter and whether its reward was claimed) in
 * private fields that Unity can serialize. Properties expose them, and protobuf writes the
 * properties as members 1 to 3; GameData.Achievements holds a list of these.
 */
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An achievement's saved progress.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class AchievementInfo
	{
		[SerializeField]
		private string id;

		[SerializeField]
		private float counter;

		[SerializeField]
		private bool rewardClaimed;

		[ProtoMember(1)]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}

		[ProtoMember(2)]
		public float Counter
		{
			get { return counter; }
			set { counter = value; }
		}

		[ProtoMember(3)]
		public bool RewardClaimed
		{
			get { return rewardClaimed; }
			set { rewardClaimed = value; }
		}
	}
}
