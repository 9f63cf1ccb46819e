/*
 * Builds TextMesh Pro sprite assets at run time from the sprites in listText and looks them up by
 * the hash of a sprite name. Awake stores the component in the static instance. The first
 * GetSpriteAsset call after that builds a dictionary on demand: sprites are grouped by texture,
 * each texture becomes one sprite asset, and every name hash maps to the asset that holds it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace DriftwoodIsland
{
	public class Icons : MonoBehaviour
	{
		public static Icons instance;

		[SerializeField]
		private List<Sprite> list;
		[SerializeField]
		private List<Sprite> listText;

		/// <summary>
		/// Count of distinct textures found by the last build; it stays 0 until a build has run.
		/// </summary>
		private int numOfAtlases;

		/// <summary>
		/// Keyed by TMP_TextUtilities.GetSimpleHashCode of a sprite name. It stays null until the
		/// first build, which is how GetSpriteAsset knows it has to build.
		/// </summary>
		private Dictionary<int, TMP_SpriteAsset> spriteAssets;

		public List<Sprite> List
		{
			get
			{
				return list;
			}

			set
			{
				list = value;
			}
		}

		public List<Sprite> ListText
		{
			get
			{
				return listText;
			}

			set
			{
				listText = value;
			}
		}

		public int NumOfAtlases
		{
			get { return numOfAtlases; }
		}

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Returns null when no component has run Awake yet, or when no built sprite has that name
		/// hash.
		/// </summary>
		public static TMP_SpriteAsset GetSpriteAsset(int hashCode)
		{
			if (instance == null)
			{
				return null;
			}

			if (instance.spriteAssets == null)
			{
				instance.CreateTextMeshProSpriteAssets();
			}

			TMP_SpriteAsset asset = null;

			instance.spriteAssets.TryGetValue(hashCode, out asset);

			return asset;
		}

		public void ClearAtlases()
		{
		}

		/// <summary>
		/// Calling this again discards the previous map and creates new sprite assets and
		/// materials.
		/// </summary>
		public void CreateTextMeshProSpriteAssets()
		{
			this.spriteAssets = new Dictionary<int, TMP_SpriteAsset>();

			var atlasToSprites = new Dictionary<Texture, List<Sprite>>();

			// Sprites that share a texture end up in one list, so each distinct texture later
			// becomes one sprite asset with its own material; a sprite listed twice is kept once.
			foreach (var sprite in listText)
			{
				List<Sprite> spriteList = null;

				// Group sprites by their atlas texture
				if (!atlasToSprites.TryGetValue(sprite.texture, out spriteList))
				{
					spriteList = new List<Sprite>();

					atlasToSprites.Add(sprite.texture, spriteList);
				}

				// Check if the sprite is already added
				if (!spriteList.Contains(sprite))
				{
					spriteList.Add(sprite);
				}
			}

			this.numOfAtlases = atlasToSprites.Count;

			foreach (var atlas in atlasToSprites)
			{
				var spriteInformationList = new List<TMP_Sprite>();

				for (int i = 0; i < atlas.Value.Count; i++)
				{
					Sprite sprite = atlas.Value[i];

					var spriteInfo = new TMP_Sprite();
					// The id is the index within the texture's group, not within listText, so ids
					// restart at 0 for every texture.
					spriteInfo.id = i;
					spriteInfo.name = sprite.name;
					spriteInfo.hashCode = TMP_TextUtilities.GetSimpleHashCode(spriteInfo.name);

					Rect rect = sprite.textureRect;

					spriteInfo.x = rect.x;
					spriteInfo.y = rect.y;
					spriteInfo.width = rect.width;
					spriteInfo.height = rect.height;
					// With the pivot at the top-left, a 32 by 32 sprite gets xOffset 0, yOffset 32
					// and xAdvance 33, which leaves one pixel of spacing after it.
					spriteInfo.pivot = new Vector2(0, rect.height);
					spriteInfo.sprite = sprite;

					spriteInfo.xAdvance = rect.width + 1;
					spriteInfo.scale = 1.0f;
					spriteInfo.xOffset = spriteInfo.pivot.x;
					spriteInfo.yOffset = spriteInfo.pivot.y;

					spriteInformationList.Add(spriteInfo);
				}

				// atlas loop
				TMP_SpriteAsset spriteAsset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();

				spriteAsset.hashCode = TMP_TextUtilities.GetSimpleHashCode(spriteAsset.name);

				spriteAsset.spriteSheet = atlas.Key;
				spriteAsset.spriteInfoList = spriteInformationList;
				// Create Material
				Shader shader = Shader.Find("Driftwood/Font/Default");
				Material material = new Material(shader);
				material.SetTexture(ShaderUtilities.ID_MainTex, spriteAsset.spriteSheet);
				spriteAsset.material = material;
				material.hideFlags = HideFlags.HideInHierarchy;


				
                // When a name hash is already mapped, the earlier sprite asset keeps it and the
                // later sprite is only logged.
                for (int s = 0; s < spriteInformationList.Count; s++)
                {
                    if (spriteAssets.ContainsKey(spriteInformationList[s].hashCode))
                    {
                        Debug.Log("Duplicate ICON name: " + spriteInformationList[s].name);
                        continue;
                    }
                    spriteAssets.Add(spriteInformationList[s].hashCode, spriteAsset);
                }
			}

		}
	}
}
