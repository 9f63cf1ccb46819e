/*
 * A goal display that behaves the same as GardenGoalItem and adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using VelmeRel.Game.Utils;

namespace VelmeRel.Game.GardenWinter
{
	public class GardenGoalPointItem : GardenGoalItem
	{
	}
}
