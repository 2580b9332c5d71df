/*
 * Shows up to three purchase buttons, labelled from the pipe-separated server value
 * "iab_button_name", and turns a tap into a purchase request. Start reads the value once; if it is
 * empty, every button stays hidden. OnRecieve takes the slot number from the third
 * underscore-separated part of the sender's name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using SylaRiaFramework;

public class IABView : MonoBehaviour, IRecieverMessage
{
	public GameObject Buy1;
	public GameObject Buy2;
	public GameObject Buy3;

	private Text uiText_Title;

	private string[] buttonNames;
	private string iab_button_name;

	public void OnRecieve(string callFuncName, GameObject sender, string param)
	{
		if(callFuncName == "Wall"){
			string[] splitd = sender.name.Split("_"[0]);
			if(splitd.Length < 3){
				return;
			}
			
			int topid = 0;
			int.TryParse(splitd[2],out topid);
			
			// Slot numbers in names are 1-based and the billing index is 0-based, so slot 1 buys
			// index 0. A number that fails to parse leaves topid at 0 and passes -1.
			InAppBillingManager.instance.OnBuy(topid -1);
		}
	}

	// Use this for initialization
	void Start ()
	{
		uiText_Title = transform.FindDeep("Text_Title").GetComponent<Text>();
		uiText_Title.text = App.GetLang("iab_popup_detail");

		Buy1.SetActive(false);
		Buy2.SetActive(false);
		Buy3.SetActive(false);
		
		iab_button_name = Server.GetBind("iab_button_name");
		if(iab_button_name == string.Empty){
			return;
		}
		buttonNames = iab_button_name.Split(new string[] { "|" }, System.StringSplitOptions.RemoveEmptyEntries);

		//バナーを表示する
		int buttonCount = buttonNames.Length;
		// Label i goes on button i. More than three names leaves all buttons hidden.
		if( buttonCount == 1 ){
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = buttonNames[0];
			Buy2.SetActive(false);
			Buy3.SetActive(false);
		}else if(buttonCount == 2){
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = buttonNames[0];
			Buy2.SetActive(true);
			Buy2.FindDeep("Text").GetComponent<Text>().text = buttonNames[1];
			Buy3.SetActive(false);
		}else if(buttonCount == 3){
			Buy1.SetActive(true);
			Buy1.FindDeep("Text").GetComponent<Text>().text = buttonNames[0];
			Buy2.SetActive(true);
			Buy2.FindDeep("Text").GetComponent<Text>().text = buttonNames[1];
			Buy3.SetActive(true);
			Buy3.FindDeep("Text").GetComponent<Text>().text = buttonNames[2];
		}
	}
}
