/*
 * Parses JSON with System.Text.Json and copies it into Hashtable, ArrayList, double, string and
 * bool values before the JsonDocument is disposed, after which its elements can no longer be read.
 */
using System.Collections;
using System.Linq;
using System.Text.Json;

namespace SylaRiaFramework
{
	/// <summary>
	/// JSONの読み込み。オブジェクトは Hashtable、配列は ArrayList、数値は double
	/// </summary>
	public static class NewJSON
	{
		/// <summary>
		/// JSONでなければ null
		/// </summary>
		public static object JsonDecode(string json)
		{
			try{
				using(JsonDocument doc = JsonDocument.Parse(json)){
					return ToObject(doc.RootElement);
				}
			}catch(JsonException){
				return null;
			}
		}

		private static object ToObject(JsonElement e)
		{
			switch(e.ValueKind){
			case JsonValueKind.Object:
				Hashtable hash = new Hashtable();
				foreach(JsonProperty p in e.EnumerateObject()){
					hash[p.Name] = ToObject(p.Value);
				}
				return hash;
			case JsonValueKind.Array:
				return new ArrayList(e.EnumerateArray().Select(ToObject).ToList());
			case JsonValueKind.Number:
				// Every number becomes a double, so integers beyond 2^53 lose precision.
				return e.GetDouble();
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				// JSON null ends up here too.
				return null;
			}
		}
	}
}
