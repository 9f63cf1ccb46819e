// Stands in for the Unity engine (part: UnityEngine.EventSystems.UIBehaviour, the base of the UI components).
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnRectTransformDimensionsChange() { }
		protected virtual void OnDidApplyAnimationProperties() { }

		public virtual bool IsActive() => isActiveAndEnabled;

		public bool IsDestroyed() => this == null;
	}
}
