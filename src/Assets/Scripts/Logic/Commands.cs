using UnityEngine;


using DriftwoodIsland.Data;
using DriftwoodIsland.Data.Collection;

namespace DriftwoodIsland.Logic
{
	public static class Commands
	{
		public static Base Origin{
			get;
			set;
		}
	}
}
