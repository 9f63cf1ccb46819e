/*
 * Container view restricted to Explore models, adding nothing of its own.
 */
using DriftwoodIsland;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExploreContent<T> : ContainerView<T> where T : Explore {
}
