// Stands in for the Unity engine (part: Animator, Animation, StateMachineBehaviour, ParticleSystem, audio:
// they keep their parameters and play state; no animation, particle or sound runs).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }
		public float length { get; internal set; }
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

		public float speed { get; set; } = 1f;

		// Initialised while it is active and enabled.
		public bool isInitialized => isActiveAndEnabled;

		public static int StringToHash(string name)
		{
			// A stable hash of the name (the engine's own is a CRC of it).
			unchecked
			{
				int h = (int)2166136261;
				foreach (char c in name ?? string.Empty) h = (h ^ c) * 16777619;
				return h;
			}
		}

		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public void SetBool(int id, bool value) => parameters[id] = value;
		public void SetTrigger(string name) => SetTrigger(StringToHash(name));
		public void SetTrigger(int id) => parameters[id] = true;

		private int state;

		public void Play(string stateName) => state = StringToHash(stateName);
		public void Play(int stateNameHash, int layer, float normalizedTime) => state = stateNameHash;
		public void StopPlayback() { }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class Animation : Behaviour
	{
		public bool isPlaying { get; private set; }

		public bool Play() { isPlaying = true; return true; }
		public bool Play(PlayMode mode) => Play();
		/// <summary>
		/// The name is ignored and true returned, where Unity's Play returns false when there is no
		/// clip of that name.
		/// </summary>
		public bool Play(string animation) => Play();
		public void Stop() => isPlaying = false;
	}

	public class ParticleSystem : Component
	{
		private bool looping = true;
		private float duration = 5f;
		private bool emitting = true;
		private Gradient colorGradient;

		/// <summary>
		/// Stays true from Play to Stop even with loop off, where Unity's non-looping system stops
		/// once its duration has passed and its particles have died.
		/// </summary>
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		public void Stop(bool withChildren) => isPlaying = false;
		public void Clear() { }

		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

		// The modules write through to their particle system, as the engine's do.
		public struct MainModule
		{
			private readonly ParticleSystem system;

			internal MainModule(ParticleSystem system) { this.system = system; }

			public float duration => system.duration;
			public bool loop { get => system.looping; set => system.looping = value; }
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled { get => system.emitting; set => system.emitting = value; }
		}

		public struct ColorOverLifetimeModule
		{
			private readonly ParticleSystem system;

			internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }

			public MinMaxGradient color { get => new MinMaxGradient(system.colorGradient); set => system.colorGradient = value.gradient; }
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }

			public Gradient gradient { get; set; }

			public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
		}
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;

		public AudioClip clip { get => m_Clip; set => m_Clip = value; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		/// <summary>
		/// Stays true until Stop even for a non-looping clip, where Unity's turns false once the
		/// clip has played to its end.
		/// </summary>
		public bool isPlaying { get; private set; }

		public void Play() => isPlaying = clip != null;
		public void Stop() => isPlaying = false;
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
