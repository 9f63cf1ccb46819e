// Stands in for the Unity engine (part: Material, Shader: their values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public Shader() { }

		private Shader(string name) { this.name = name; }

		/// <summary>
		/// Unknown names give a new shader here, where Unity gives null.
		/// </summary>
		public static Shader Find(string name) => new Shader(name);

		public static int PropertyToID(string name) => Animator.StringToHash(name);
	}

	public class Material : Object
	{
		[SerializeField] private Shader m_Shader;
		[SerializeField] private Dictionary<string, object> values = new Dictionary<string, object>();
		[SerializeField] private HashSet<string> keywords = new HashSet<string>();

		public Material() { }

		public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : string.Empty; }

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			name = source.name;
			values = new Dictionary<string, object>(source.values);
			keywords = new HashSet<string>(source.keywords);
		}

		public Shader shader { get => m_Shader; set => m_Shader = value; }

		public void SetTexture(string name, Texture value) => values[name] = value;
		/// <summary>
		/// A name and its ID reach different entries here, where in Unity they address one
		/// property.
		/// </summary>
		public void SetTexture(int nameID, Texture value) => values[nameID.ToString()] = value;
		public void SetFloat(string name, float value) => values[name] = value;
		public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
		public void SetVector(string name, Vector4 value) => values[name] = value;
		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public bool SetPass(int pass) => true;
	}
}
