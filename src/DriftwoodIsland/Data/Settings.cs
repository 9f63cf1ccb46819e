/*
 * Two maps of named values, one of strings and one of ints, saved with protobuf-net under tags 1
 * and 2.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Named values kept with the save game.
	/// </summary>
	[ProtoContract(AsReferenceDefault = true)]
	public class Settings
	{
		/// <summary>
		/// Both maps start empty, so a new Settings has no null map until a setter puts one in.
		/// </summary>
		[SerializeField]
		private Dictionary<string, string> strings = new Dictionary<string, string>();

		[SerializeField]
		private Dictionary<string, int> ints = new Dictionary<string, int>();

		[ProtoMember(1)]
		public Dictionary<string, string> Strings
		{
			get { return strings; }
			set { strings = value; }
		}

		[ProtoMember(2)]
		public Dictionary<string, int> Ints
		{
			get { return ints; }
			set { ints = value; }
		}
	}
}
