// Stands in for the Unity engine (part: the references a scene would have set: blank placeholders for null serialized fields).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
	// When a component is added, each field the engine would serialize whose type is an engine object and whose value is
	// null gets a blank placeholder of that type:
	// - a component type: a new child GameObject named after the field, carrying that component (filled in turn);
	//   Transform/RectTransform: that child's transform; GameObject: a new empty child; a Selectable (Button, Toggle ...)
	//   comes with the Image that it targets, as the editor makes one;
	// - a field whose name says prefab or template: the same, but as an asset (not live, no callbacks until instantiated);
	// - a ScriptableObject: a new instance (filled in turn); Sprite, Texture, Material, TextAsset ...: a blank one named after the field;
	// - a field whose type is being filled higher in the same chain reuses that instance; below Engine.PlaceholderDepth nothing is made;
	// - abstract types: the stand-in's default concrete type if it has one (Graphic: Image, Texture: Texture2D, LayoutGroup: VerticalLayoutGroup), else left null;
	// - a UnityEvent or a [Serializable] class that is null gets a new instance (as the engine's loading makes one), whose own
	//   such fields are filled the same way;
	// - a null array or list gets an empty one (a scene or prefab never holds null there); filled ones stay as they are;
	// - a [HideInInspector] reference gets nothing: it is set at run time, not in a scene.
	internal static class Placeholders
	{
		private static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>
		{
			{ typeof(UI.Graphic), typeof(UI.Image) },
			{ typeof(UI.MaskableGraphic), typeof(UI.Image) },
			{ typeof(Texture), typeof(Texture2D) },
			{ typeof(UI.LayoutGroup), typeof(UI.VerticalLayoutGroup) },
		};

		internal static void Fill(Object target, List<Object> chain)
		{
			chain = chain == null ? new List<Object>() : new List<Object>(chain);
			chain.Add(target);
			if (chain.Count > Engine.PlaceholderDepth) return;
			foreach (FieldInfo f in Serialization.Fields(target.GetType()))
			{
				Type type = f.FieldType;
				if (!typeof(Object).IsAssignableFrom(type))
				{
					if (f.DeclaringType.Assembly != Serialization.StandInAssembly) FillValue(target, f, 0);
					continue;
				}
				if (f.DeclaringType.Assembly == Serialization.StandInAssembly && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
				if (f.IsDefined(typeof(HideInInspector), true)) continue;
				if (!Object.IsDead((Object)f.GetValue(target))) continue;
				Object value = Make(target, f, type, chain);
				if (value != null) f.SetValue(target, value);
			}
		}

		// A null UnityEvent or [Serializable] class field gets a new instance (its own such fields too, to the engine's depth).
		private static void FillValue(object target, FieldInfo f, int depth)
		{
			Type type = f.FieldType;
			bool isEvent = typeof(Events.UnityEventBase).IsAssignableFrom(type);
			if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (f.GetValue(target) == null) f.SetValue(target, type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
				return;
			}
			if (depth > 7 || type.IsValueType || type.IsAbstract || type == typeof(string) || type.IsArray) return;
			if (!isEvent && (type.IsGenericType || type.Assembly == Serialization.StandInAssembly)) return;
			if (f.GetValue(target) != null) return;
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor == null) return;
			object value = Lifecycle.Invoke(ctor, null, null);
			if (value == null) return;
			f.SetValue(target, value);
			foreach (FieldInfo inner in Serialization.Fields(type))
				if (!typeof(Object).IsAssignableFrom(inner.FieldType)) FillValue(value, inner, depth + 1);
		}

		private static Object Make(Object owner, FieldInfo field, Type type, List<Object> chain)
		{
			for (int i = chain.Count - 1; i >= 0; i--)
				if (type.IsInstanceOfType(chain[i])) return chain[i];
			if (type.IsAbstract && !concrete.TryGetValue(type, out type)) return null;
			string name = field.Name;
			bool asset = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;

			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				Transform parent = (owner as Component)?.transform;
				GameObject go;
				if (asset || parent == null) go = Engine.CreateAsset(name);
				else
				{
					go = new GameObject(name, true) { isAsset = false };
					go.rectTransform.parentTransform = parent;
					parent.children.Add(go.rectTransform);
					go.sceneHandle = parent.root.owner.sceneHandle;
				}
				if (type == typeof(GameObject)) return go;
				if (typeof(Transform).IsAssignableFrom(type)) return go.rectTransform;
				if (!typeof(UI.Selectable).IsAssignableFrom(type)) return Lifecycle.AddComponent(go, type, chain);
				UI.Graphic target = (UI.Graphic)Lifecycle.AddComponent(go, typeof(UI.Image), chain);
				UI.Selectable selectable = (UI.Selectable)Lifecycle.AddComponent(go, type, chain);
				selectable.targetGraphic = target;
				return selectable;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = name;
				Fill(so, chain);
				return so;
			}
			try
			{
				Object blank = (Object)Activator.CreateInstance(type, true);
				blank.name = name;
				return blank;
			}
			catch (MissingMethodException)
			{
				return null;
			}
		}
	}
}
