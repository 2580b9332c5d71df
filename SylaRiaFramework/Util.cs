/*
 * Helpers for loading sprites from files unpacked under persistentDataPath and for finding objects
 * by name anywhere below a transform.
 */
using UnityEngine;

namespace SylaRiaFramework
{
	/// <summary>
	/// 汎用処理
	/// </summary>
	public static class Util
	{
		// 中心のピボット
		public static Vector2 center = new Vector2(0.5f, 0.5f);

		/// <summary>
		/// persistentDataPath 以下の画像ファイルからスプライトを作る。ファイルがなければ null
		/// </summary>
		public static Sprite GetSprite(string path, Vector2 pivot)
		{
			string file = Application.persistentDataPath + "/" + path;
			if(!System.IO.File.Exists(file)){
				return null;
			}
			// The 16×16 size is a placeholder; LoadImage resizes the texture to the image's own
			// size.
			Texture2D tex = new Texture2D(16, 16, TextureFormat.ATC_RGBA8, false);
			tex.LoadImage(System.IO.File.ReadAllBytes(file));
			tex.filterMode = FilterMode.Trilinear;
			// One pixel per unit, so the sprite's size in units equals its size in pixels.
			Sprite sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), pivot, 1, 1, SpriteMeshType.Tight);
			sprite.name = path;
			return sprite;
		}

		/// <summary>
		/// 子孫（非アクティブを含む）から名前で探す。なければ null
		/// </summary>
		public static GameObject FindDeep(this Transform self, string name)
		{
			// Depth-first: a child is checked before its own descendants, and those before later
			// siblings.
			foreach(Transform child in self){
				if(child.name == name){
					return child.gameObject;
				}
				GameObject found = child.FindDeep(name);
				if(found != null){
					return found;
				}
			}
			return null;
		}

		public static GameObject FindDeep(this GameObject self, string name)
		{
			return self.transform.FindDeep(name);
		}
	}
}
