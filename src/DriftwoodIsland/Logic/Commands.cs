/*
 * Exposes one static, settable Base reference shared across all callers.
 */
using UnityEngine;


using DriftwoodIsland.Data;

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
