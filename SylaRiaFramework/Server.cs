using System;
using System.Collections.Generic;

namespace SylaRiaFramework
{
	/// <summary>
	/// ゲームサーバーの接続先と、サーバーから受け取った設定値（bind）
	/// </summary>
	public static class Server
	{
		/// <summary> ゲームサーバーのURL。環境変数 APP_ROOT で変更できる </summary>
		public static string APP_ROOT = Environment.GetEnvironmentVariable("APP_ROOT") ?? "http://localhost:8080";

		/// <summary> ServerManager が bind.json から詰める </summary>
		internal static Dictionary<string, string> binds = new Dictionary<string, string>();

		/// <summary>
		/// key の設定値。サーバーが送っていなければ string.Empty
		/// <para>index: 呼び出し側は 0 を渡す。1つのkeyに値は1つ</para>
		/// </summary>
		public static string GetBind(string key, int index = 0)
		{
			string value;
			return binds.TryGetValue(key, out value) ? value : string.Empty;
		}
	}

	/// <summary>
	/// ゲームで使う言語
	/// </summary>
	public static class User
	{
		/// <summary> bindのkeyと言語ファイル（Resources/Lang）の名前 </summary>
		public static string languageFile = "jp";
	}
}
