/*
 * Shows up to four free-offer buttons, with the count taken from the pipe-separated server value
 * "wall_order", and sends a tapped button to its offer-wall or reward-video provider. Start hides
 * all four buttons. Update re-reads and re-splits the value every frame, so wallOrders stays unset
 * until a non-empty value arrives. OnRecieve maps the tapped button's slot number onto that array.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using SylaRiaFramework;

public class FreeView : MonoBehaviour, IRecieverMessage
{
	public GameObject Free1;
	public GameObject Free2;
	public GameObject Free3;
	public GameObject Free4;

	private Text uiText_Title;

	private string[] wallOrders;
	private string wall_order;

	public void OnRecieve(string callFuncName, GameObject sender, string param)
	{
		if(callFuncName == "Wall"){
			// The name is split on underscores, and its third piece is the 1-based slot number. In
			// a name of the form A_B_2, the 2 selects wallOrders[1].
			string[] splitd = sender.name.Split("_"[0]);
			if(splitd.Length < 3){
				return;
			}
			
			int topid = 0;
			int.TryParse(splitd[2],out topid);
			
			// This check only rejects slot numbers larger than the number of entries.
			if(wallOrders.Length < topid){
				return;
			}
			
			// Each known provider first deactivates the interstitial and then opens its own
			// screen. Unknown entries do nothing.
			switch(wallOrders[topid -1]){
			case "ca":
				AdManager.ins.DeactiveInterstitial();
				CARewardManager.instance.OnOpen();
				break;
			case "tapjoy":
				AdManager.ins.DeactiveInterstitial();
				TapjoyLib.instance.GetShowOffers();
				break;
			case "noah":
				AdManager.ins.DeactiveInterstitial();
				AD_NoahManager.instance.OpenWall();
				break;
			case "chartboost":
				AdManager.ins.DeactiveInterstitial();
				AdManager.ins.ShowRewardVideo();
				break;
			}
		}
	}

	// Use this for initialization
	void Start ()
	{
		uiText_Title = transform.FindDeep("Text_Title").GetComponent<Text>();
		uiText_Title.text = App.GetLang("free_popup_detail");

		Free1.SetActive(false);
		Free2.SetActive(false);
		Free3.SetActive(false);
		Free4.SetActive(false);
		
	}

	// Update is called once per frame
	void Update ()
	{
		wall_order = Server.GetBind("wall_order");
		if(wall_order == string.Empty){
			return;
		}
		if(AD_NoahManager.instance.IsOpenWallCheck() == false){
			// Removing the substring leaves an empty segment. The RemoveEmptyEntries split then
			// discards it, so one fewer button is shown.
			wall_order = wall_order.Replace("noah", string.Empty);
		}
		wallOrders = wall_order.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);

		//バナーを表示する
		int wallCount = wallOrders.Length;
		// Counts outside 1–4 leave the buttons as they were. Only a lone first button gets its
		// label set to "Free".
		if( wallCount == 1 ){
			Free1.SetActive(true);
			Free2.SetActive(false);
			Free3.SetActive(false);
			Free4.SetActive(false);
		
			Free1.FindDeep("Text").GetComponent<Text>().text = "Free";
			
		}else if(wallCount == 2){
			Free1.SetActive(true);
			Free2.SetActive(true);
			Free3.SetActive(false);
			Free4.SetActive(false);
		}else if(wallCount == 3){
			Free1.SetActive(true);
			Free2.SetActive(true);
			Free3.SetActive(true);
			Free4.SetActive(false);
		}else if(wallCount == 4){
			Free1.SetActive(true);
			Free2.SetActive(true);
			Free3.SetActive(true);
			Free4.SetActive(true);
		}
	
	}
}
