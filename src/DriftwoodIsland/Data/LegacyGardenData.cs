using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The garden's progress as old save games kept it, before the garden saved itself as json.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class LegacyGardenData
	{
		[SerializeField]
		private int levelId;

		[ProtoMember(1)]
		public int LevelId
		{
			get { return levelId; }
			set { levelId = value; }
		}
	}
}
