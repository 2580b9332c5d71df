/*
 * Fills its object at start with count named copies of one prefab and counts the active ones.
 */
using UnityEngine;

namespace SylaRiaFramework
{
	/// <summary>
	/// 起動時に prefab を count 個、子として作る（名前は prefab名_番号）
	/// </summary>
	public class UtilPrefabPool : MonoBehaviour
	{
		public GameObject prefab;
		public int count;

		/// <summary> アクティブな子の数 </summary>
		public int activeCnt
		{
			get {
				int n = 0;
				foreach(Transform child in transform){
					if(child.gameObject.activeSelf){
						n++;
					}
				}
				return n;
			}
		}

		void Start()
		{
			for(int i = 0; i < count; i++){
				GameObject obj = Instantiate(prefab, transform);
				obj.name = prefab.name + "_" + i;
				// Copies keep the prefab's active state, so an inactive prefab needs this.
				obj.SetActive(true);
			}
		}
	}
}
