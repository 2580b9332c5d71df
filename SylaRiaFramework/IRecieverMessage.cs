/*
 * One callback that event-system dispatch calls with a call name, sender and string parameter.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SylaRiaFramework
{
	/// <summary>
	/// 画面・マネージャー間のメッセージ受信（ボタン押下、ExecuteEvents など）
	/// </summary>
	public interface IRecieverMessage : IEventSystemHandler
	{
		void OnRecieve(string callFuncName, GameObject sender, string param);
	}
}
