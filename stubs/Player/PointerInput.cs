// Part of the player (the start): the pointer events that Unity's EventSystem sends for a tap or a drag, sent to
// the objects at hierarchy paths instead of the objects under a finger. As the EventSystem does, each event goes to
// the first object from the target up its parents that has an active and enabled handler for it, and there to every
// such handler. Positions are the objects' screen points (through the first camera, as the game maps them back).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlayerStandIn
{
	internal static class PointerInput
	{
		private const int DragSteps = 5;

		/// <summary>A tap: pointer down, pointer up and click (Button.onClick and Toggle come through the click).</summary>
		internal static string Click(GameObject target)
		{
			PointerEventData data = NewData(target, ScreenPoint(target));
			GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
			GameObject clickHandler = HandlerOf<IPointerClickHandler>(target);
			if (pressed == null) pressed = clickHandler;
			if (pressed == null) return "nothing on " + HierarchyPath.Of(target) + " takes a tap";
			string result = "clicked " + HierarchyPath.Of(pressed);
			Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
			if (clickHandler != null && clickHandler == pressed) Execute<IPointerClickHandler>(clickHandler, h => h.OnPointerClick(data));
			return result;
		}

		/// <summary>A drag from one object onto another: pointer down on from, begin-drag and drags moving to the
		/// target's position (one frame each, run by frame), then pointer up, drop on the target and end-drag.</summary>
		internal static string Drag(GameObject from, GameObject to, Action frame)
		{
			Vector2 start = ScreenPoint(from);
			Vector2 end = ScreenPoint(to);
			PointerEventData data = NewData(from, start);
			GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(from, h => h.OnPointerDown(data));
			GameObject dragged = HandlerOf<IDragHandler>(from);
			data.pointerDrag = dragged;
			if (pressed == null && dragged == null) return "nothing on " + HierarchyPath.Of(from) + " takes a drag";
			string result = "dragged " + HierarchyPath.Of(dragged ?? pressed) + " to " + HierarchyPath.Of(to);
			frame();

			if (dragged != null) Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
			data.pointerEnter = to;
			data.pointerCurrentRaycast = new RaycastResult { gameObject = to };
			Vector2 previous = start;
			for (int i = 1; i <= DragSteps; i++)
			{
				Vector2 p = Vector2.Lerp(start, end, i / (float)DragSteps);
				data.position = p;
				data.delta = p - previous;
				previous = p;
				if (dragged != null && dragged.activeInHierarchy) Execute<IDragHandler>(dragged, h => h.OnDrag(data));
				frame();
			}

			data.delta = Vector2.zero;
			if (pressed != null) Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
			GameObject dropped = to.activeInHierarchy ? ExecuteHierarchy<IDropHandler>(to, h => h.OnDrop(data)) : null;
			if (dragged != null) Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
			return result + (dropped != null ? " (dropped on " + dropped.name + ")" : string.Empty);
		}

		private static PointerEventData NewData(GameObject target, Vector2 position)
		{
			return new PointerEventData(EventSystem.current)
			{
				position = position,
				button = PointerEventData.InputButton.Left,
				clickCount = 1,
				pointerEnter = target,
				pointerCurrentRaycast = new RaycastResult { gameObject = target },
				pressEventCamera = FirstCamera(),
			};
		}

		private static Camera FirstCamera()
		{
			Camera[] cameras = Camera.allCameras;
			return cameras.Length > 0 ? cameras[0] : null;
		}

		/// <summary>The object's position as a screen point.</summary>
		internal static Vector2 ScreenPoint(GameObject go)
		{
			Camera camera = FirstCamera();
			Vector3 world = go.transform.position;
			return camera != null ? (Vector2)camera.WorldToScreenPoint(world) : (Vector2)world;
		}

		private static List<T> Handlers<T>(GameObject go) where T : class
		{
			List<T> result = new List<T>();
			if (go == null || !go.activeInHierarchy) return result;
			List<Component> components = new List<Component>();
			go.GetComponents(components);
			foreach (Component c in components)
				if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) result.Add(handler);
			return result;
		}

		/// <summary>The first object from go up its parents with a handler of T.</summary>
		private static GameObject HandlerOf<T>(GameObject go) where T : class
		{
			for (Transform t = go.transform; t != null; t = t.parent)
				if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
			return null;
		}

		private static void Execute<T>(GameObject go, Action<T> send) where T : class
		{
			foreach (T handler in Handlers<T>(go))
			{
				try
				{
					send(handler);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		private static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> send) where T : class
		{
			GameObject handler = HandlerOf<T>(go);
			if (handler != null) Execute(handler, send);
			return handler;
		}
	}
}
