/*
 * Four scene components: a zip downloader that waits for the server binds, then fetches and
 * unpacks the listed zips one after another; a sound player; a one-time review prompt; and a
 * tutorial arrow hider. Each manager stores itself in its static instance in Awake, so others can
 * reach it only after that Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;

namespace SylaRiaFramework
{
	/// <summary>
	/// サーバーの bind "download_zip"（|区切り）の zip を落として persistentDataPath に展開する
	/// </summary>
	public class ZipDownloader : MonoBehaviour
	{
		public static ZipDownloader instance = null;

		/// <summary> 全体の進み具合（0～1、ダウンロード中のものを含む） </summary>
		public float progress = 0;
		/// <summary> 終わった zip の数 </summary>
		public int downloadProgress = 0;
		/// <summary> zip の数 </summary>
		public int downloadProgressMax = 0;

		void Awake()
		{
			instance = this;
		}

		IEnumerator Start()
		{
			while(!ServerManager.instance.isServerInited){
				yield return null;
			}
			// An empty bind gives zero zips; the loop is skipped and progress set to 1 without
			// dividing by zero.
			string[] zips = Server.GetBind("download_zip").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
			downloadProgressMax = zips.Length;
			foreach(string zip in zips){
				using(WWW www = new WWW(Server.APP_ROOT + "/" + zip)){
					while(!www.isDone){
						// One zip done of four, with the current one half loaded: (1 + 0.5) / 4 =
						// 0.375.
						progress = (downloadProgress + www.progress) / downloadProgressMax;
						yield return null;
					}
					if(www.error != null){
						Debug.LogError("Failed Download " + zip + ":" + www.error);
						ServerManager.instance.ServerErrorDialog();
						// Later zips are not fetched and progress stays below 1.
						yield break;
					}
					using(ZipArchive archive = new ZipArchive(new MemoryStream(www.bytes))){
						archive.ExtractToDirectory(Application.persistentDataPath, true);
					}
				}
				downloadProgress++;
				progress = (float)downloadProgress / downloadProgressMax;
			}
			progress = 1;
		}
	}

	/// <summary>
	/// 効果音・BGM（Resources の AudioClip を AudioSource で鳴らす）
	/// </summary>
	public class SoundManager : MonoBehaviour
	{
		public static SoundManager instance = null;

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// file: Resources からのパス（拡張子つき）/ flag: 呼び出し側の指定（ここでは使わない）
		/// </summary>
		public void Play(string file, bool loop, bool flag)
		{
			AudioSource source = GetComponent<AudioSource>();
			// Resources.Load takes paths without an extension, so "Sound/hit.wav" loads
			// "Sound/hit".
			source.clip = Resources.Load<AudioClip>(Path.ChangeExtension(file, null));
			source.loop = loop;
			source.Play();
		}
	}

	/// <summary>
	/// レビュー依頼。bind "review_checkpoint"（キャラ番号-レベル を|区切り）の購入で一度だけ review_url を開く
	/// </summary>
	public class ReviewManager : MonoBehaviour
	{
		public static ReviewManager instance = null;

		void Awake()
		{
			instance = this;
		}

		public void CheckPoint_CharaBuy(int index, int level)
		{
			if(PlayerPrefs.HasKey("review_asked")){
				return;
			}
			// Matches whole "index-level" entries: character 2 bought at level 10 matches "2-10".
			if(Array.IndexOf(Server.GetBind("review_checkpoint").Split('|'), index + "-" + level) < 0){
				return;
			}
			// Stored before the URL opens, so the prompt is never repeated.
			PlayerPrefs.SetInt("review_asked", 1);
			Application.OpenURL(Server.GetBind("review_url"));
		}
	}

	/// <summary>
	/// チュートリアルの矢印。"OnTutorialArrowViewClose" で param の名前の子を閉じる
	/// </summary>
	public class TutorialArrowView : MonoBehaviour, IRecieverMessage
	{
		public void OnRecieve(string callFuncName, GameObject sender, string param)
		{
			if(callFuncName == "OnTutorialArrowViewClose"){
				GameObject arrow = transform.FindDeep(param);
				if(arrow != null){
					arrow.SetActive(false);
				}
			}
		}
	}
}
