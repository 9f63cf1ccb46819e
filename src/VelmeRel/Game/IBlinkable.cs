using UnityEngine;

namespace VelmeRel.Game
{
	/// <summary>
	/// A target that garden particles fly to, and that blinks when one arrives.
	/// </summary>
	public interface IBlinkable
	{
		RectTransform BlinkTarget { get; }

		/// <summary>
		/// GardenParticle calls this once on arrival and then drops its reference.
		/// </summary>
		void Blink();
	}
}
