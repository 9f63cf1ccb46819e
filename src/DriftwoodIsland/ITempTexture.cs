using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// A view that shows a snapshot taken for it (see EffectsView.Snapshot): the texture it holds,
	/// the rect the snapshot is fitted to, and whether it is shown.
	/// </summary>
	public interface ITempTexture
	{
		RenderTexture Texture { get; set; }

		RectTransform rectTransform { get; }

		bool Visibility { get; set; }
	}
}
