using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland
{
	/// <summary>
	/// Sits on a text and keeps which language's font it is set in: the current language by default,
	/// or the one asked for (e.g. "en" for numbers). When the language changes, the text goes back to
	/// the new language's font and <see cref="callback"/> lets its owner set it again.
	/// </summary>
	public class FontReplace : MonoBehaviour
	{
		public UnityAction callback;

		[SerializeField]
		private string code;

		public void Replace(string CODE = null)
		{
			this.code = string.IsNullOrEmpty(CODE) ? Localization.currentCode : CODE;
		}

		private void OnEnable()
		{
			Localization.OnUpdate.AddListener(this.OnLanguageChanged);
		}

		private void OnDisable()
		{
			Localization.OnUpdate.RemoveListener(this.OnLanguageChanged);
		}

		private void OnLanguageChanged()
		{
			this.Replace();
			if (this.callback != null)
			{
				this.callback();
			}
		}
	}
}
