/*
 * Fetches bind.json once at start, flattens its top-level object into Server.binds and then sets
 * isServerInited, which ZipDownloader polls; any failure opens the error dialog and leaves the
 * flag false. ChipAPI reports in a coroutine and calls back only on success.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SylaRiaFramework
{
	/// <summary>
	/// ゲームサーバーとの通信。起動時に bind.json を読み、isServerInited を立てる
	/// </summary>
	public class ServerManager : MonoBehaviour
	{
		public static ServerManager instance = null;

		/// <summary> シーンのエラーダイアログ（Text つき） </summary>
		public GameObject errorDialog;

		public bool isServerInited = false;

		void Awake()
		{
			instance = this;
		}

		IEnumerator Start()
		{
			using(WWW www = new WWW(Server.APP_ROOT + "/bind.json")){
				yield return www;
				// Valid JSON that is not an object also becomes null and counts as a failure.
				Hashtable hash = www.error == null ? NewJSON.JsonDecode(www.text) as Hashtable : null;
				if(hash == null){
					Debug.LogError("Failed bind.json:" + www.error);
					ServerErrorDialog();
					yield break;
				}
				// 数値は文字列にして持つ
				Dictionary<string, string> binds = new Dictionary<string, string>();
				foreach(DictionaryEntry e in hash){
					// Invariant culture keeps 1.5 as "1.5" in any locale; true becomes "True" and
					// null an empty string.
					binds[(string)e.Key] = Convert.ToString(e.Value, CultureInfo.InvariantCulture);
				}
				// Swapped in whole before the flag is raised, so waiters never see a half-filled
				// table.
				Server.binds = binds;
				isServerInited = true;
			}
		}

		/// <summary>
		/// エラーダイアログを開く。開いている間は何もしない
		/// </summary>
		public void ServerErrorDialog()
		{
			if(errorDialog.activeSelf){
				return;
			}
			errorDialog.SetActive(true);
			errorDialog.GetComponent<Text>().text = App.GetLang("server_error");
		}

		/// <summary>
		/// チップ達成をサーバーに送る。成功時は応答の本文を callback に渡す
		/// </summary>
		public void ChipAPI(string type, int value, Action<string> callback)
		{
			StartCoroutine(IChipAPI(type, value, callback));
		}

		private IEnumerator IChipAPI(string type, int value, Action<string> callback)
		{
			string url = Server.APP_ROOT + "/chip?type=" + Uri.EscapeDataString(type) + "&value=" + value +
				"&user=" + Uri.EscapeDataString(SystemInfo.deviceUniqueIdentifier);
			using(WWW www = new WWW(url)){
				yield return www;
				if(www.error != null){
					Debug.LogError("Failed ChipAPI " + type + ":" + www.error);
				}else{
					callback(www.text);
				}
			}
		}
	}
}
