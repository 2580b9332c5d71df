/*
 * Holds the game's shared static state and the character and stage tables, read from
 * Resources/Data the first time App is touched, and formats large numbers in four-digit Japanese
 * units. Static initializers run in textual order, so chara is loaded before charaNum and
 * charaSpeed are sized to one slot per character row. GetLang keeps one dictionary and rebuilds it
 * when User.languageFile changes. Calc reads chara.csv cells by column number to price characters
 * and compute their damage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SylaRiaFramework
{
	/// <summary>
	/// ゲームの状態とデータ。値は新しいゲームの初期値で、バトル側が更新する
	/// </summary>
	public static class App
	{
		// データ（Resources/Data）
		// chara.csv: 0 id / 1 key / 2 基本価格 / 3 価格の成長率 / 4 ダメージ率 / 5 進化レベル（|区切り） / 6 最大レベル（-1:なし） / 7 進化ごとの名前（|区切り）
		public static string[][] chara = LoadCsv("Data/chara").Skip(1).ToArray();
		// stage.csv: 0行目は見出し
		public static string[,] stagedata = ToTable(LoadCsv("Data/stage"));

		// ステージ
		public static int loopcnt = 0;
		public static int stageMax = 1;
		public static int stage = 1;

		// コイン・攻撃
		public static double prod = 0;
		public static double touchPower = 0;
		public static double prodSpeed = 0;
		public static float boostTimer = 0;
		public static int prodBoostSpeed = 1;

		// 敵
		public static int enemyID = 1;
		public static double EnemyMAXHP = 0;
		public static double enemyHP = 0;
		public static int enemyEvo = 0;
		public static float friendHP = 0;
		public static float enemyX = 0;
		public static float enemyY = 0;
		public static float enemySize = 1;
		public static bool isClearAnim = false;
		public static bool isTouchClock = false;

		// キャラ
		public static int[] charaNum = new int[chara.Length];
		public static double[] charaSpeed = new double[chara.Length];
		public static bool isUpdatedCharaSpeed = false;

		// 言語
		private static string langFile;
		private static Dictionary<string, string> lang;

		// 単位（4桁ごと）
		private static readonly string[] units = { "", "万", "億", "兆", "京", "垓", "秭", "穣" };

		// Resources のテキストの空でない行
		private static IEnumerable<string> LoadLines(string path)
		{
			// Empty lines are dropped before the trailing carriage return is trimmed, so CRLF
			// files read like LF ones.
			return Resources.Load<TextAsset>(path).text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(line => line.TrimEnd('\r'));
		}

		private static string[][] LoadCsv(string path)
		{
			return LoadLines(path).Select(line => line.Split(',')).ToArray();
		}

		private static string[,] ToTable(string[][] rows)
		{
			// Width comes from row 0, the header; a shorter row leaves its last cells null, and no
			// row may have more cells than the header.
			string[,] table = new string[rows.Length, rows[0].Length];
			for(int r = 0; r < rows.Length; r++){
				for(int c = 0; c < rows[r].Length; c++){
					table[r, c] = rows[r][c];
				}
			}
			return table;
		}

		/// <summary>
		/// 言語ファイル（Resources/Lang/言語.txt、1行に key=text）の文字列。なければ string.Empty
		/// </summary>
		public static string GetLang(string key)
		{
			// langFile starts null, so the first call always loads.
			if(langFile != User.languageFile){
				langFile = User.languageFile;
				// Split limit 2 keeps any further '=' inside the text; each line needs an '=', and
				// keys must be unique for ToDictionary.
				lang = LoadLines("Lang/" + langFile)
					.Select(line => line.Split(new char[] { '=' }, 2))
					.ToDictionary(p => p[0], p => p[1]);
			}
			string text;
			return lang.TryGetValue(key, out text) ? text : string.Empty;
		}

		/// <summary>
		/// キャラnの進化段階（1から）。レベルが進化レベルに届くごとに1つ上がる
		/// </summary>
		public static int JudgeCharaEvo(int n)
		{
			int evo = 1;
			// Each entry counts on its own and non-numbers are skipped: with "10|25|50" and level
			// 30, two entries pass, giving stage 3.
			foreach(string level in chara[n][5].Split('|')){
				int lv;
				if(int.TryParse(level, out lv) && charaNum[n] >= lv){
					evo++;
				}
			}
			return evo;
		}

		/// <summary>
		/// コインを増減する（支払いは負の値）
		/// </summary>
		public static void SubProd(double value)
		{
			prod += value;
		}

		private static int UnitIndex(double value)
		{
			int u = 0;
			// Climbs while value reaches the next power of 10000, capped at the last unit: 123456
			// reaches 10000 but not 100000000, giving 1 (万); values below 10000 give 0.
			while(u < units.Length - 1 && value >= Math.Pow(10000, u + 1)){
				u++;
			}
			return u;
		}

		/// <summary>
		/// 上の単位1つで書く。例: 123456 → 12万
		/// </summary>
		public static string FormatUnit(double value)
		{
			int u = UnitIndex(value);
			return Math.Floor(value / Math.Pow(10000, u)) + units[u];
		}

		/// <summary>
		/// 上の単位2つで書く。例: 123456789 → 1億2345万
		/// </summary>
		public static string FormatDoubleUnit(double value)
		{
			int u = UnitIndex(value);
			if(u == 0){
				return FormatUnit(value);
			}
			double upper = Math.Floor(value / Math.Pow(10000, u));
			// For 123456789, u is 2 and upper is 1; the remainder 23456789 over 10000 floors to
			// 2345, giving "1億2345万". Digits below that unit are dropped, and a zero lower part is
			// left out.
			double lower = Math.Floor((value - upper * Math.Pow(10000, u)) / Math.Pow(10000, u - 1));
			return upper + units[u] + (lower > 0 ? lower + units[u - 1] : string.Empty);
		}
	}

	/// <summary>
	/// コストとダメージの計算（chara.csv の列から）
	/// </summary>
	public static class Calc
	{
		private static double Column(int index, int column)
		{
			double value = 0;
			double.TryParse(App.chara[index][column], out value);
			return value;
		}

		/// <summary>
		/// 購入コスト: 基本価格 × 成長率^レベル
		/// </summary>
		public static double CostChara(double basePrice, long level, int index)
		{
			// Only the growth rate comes from column 3; the base price is the caller's. Base 10,
			// rate 1.07, level 10: 10 × 1.967 = 19.67, floored to 19.
			return Math.Floor(basePrice * Math.Pow(Column(index, 3), level));
		}

		/// <summary>
		/// DPS: 価格 × ダメージ率 × レベル
		/// </summary>
		public static double GetCharaDamage(int index, int level, double price)
		{
			return price * Column(index, 4) * level;
		}

		/// <summary>
		/// タップダメージ: キャラ0のダメージ（レベル0で1段目）
		/// </summary>
		public static double GetTapDamage(int level)
		{
			// Row 0 one level up, priced at its column 2 base price, so level 0 yields price ×
			// damage rate × 1.
			return GetCharaDamage(0, level + 1, Column(0, 2));
		}
	}
}
