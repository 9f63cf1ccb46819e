/*
 * A UnityEvent with one T argument, marked Serializable for Unity's serializer.
 */
using System;
using UnityEngine.Events;

namespace DriftwoodIsland.Data
{
	[Serializable]
	public class GroupChangeEvent<T> : UnityEvent<T>
	{
	}
}
