/*
 * Plays a frame-by-frame Image animation from text commands, advancing only when a countdown runs
 * out; instances on one object hand off to each other by animName.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SylaRiaFramework
{
	/// <summary>
	/// Image のコマ送りアニメーション。command は1行に1つ:
	/// "interval,秒" コマの秒数 / "sprite,Resourcesのパス" 1コマ表示 / "change,animName" 同じオブジェクトの別アニメーションへ
	/// <para>最後まで行くと先頭に戻る</para>
	/// </summary>
	public class UtilAnimation : MonoBehaviour
	{
		public string animName;
		public string[] command = new string[0];

		private bool _isAnimating = false;
		private int index = 0;
		private float interval = 0;
		private float timer = 0;

		/// <summary> true にすると先頭から再生 </summary>
		public bool isAnimating
		{
			get { return _isAnimating; }
			set {
				// Only an off-to-on switch rewinds, so setting true while playing keeps the
				// current frame.
				if(value && !_isAnimating){
					index = 0;
					timer = 0;
				}
				_isAnimating = value;
			}
		}

		void Update()
		{
			if(!_isAnimating){
				return;
			}
			timer -= Time.deltaTime;
			if(timer > 0){
				return;
			}
			// 次のコマまでコマンドを進める（1周まで）
			for(int n = 0; n < command.Length; n++){
				if(index >= command.Length){
					index = 0;
				}
				string[] cmd = command[index++].Split(',');
				switch(cmd[0]){
				case "interval":
					// A failed parse sets interval to 0; the value carries over to later sprites
					// and loops until the next interval command.
					float.TryParse(cmd[1], out interval);
					break;
				case "sprite":
					GetComponent<Image>().sprite = Resources.Load<Sprite>(cmd[1]);
					timer = interval;
					return;
				case "change":
					// Stopping first means a change to this instance's own name restarts it from
					// the top.
					isAnimating = false;
					foreach(UtilAnimation anim in GetComponents<UtilAnimation>()){
						if(anim.animName == cmd[1]){
							anim.isAnimating = true;
						}
					}
					return;
				}
			}
		}
	}
}
