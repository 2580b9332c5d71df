/*
 * Runs the character shop list, where each "AutoProd_<index>" child has a buy button, cost, icon,
 * name/level and damage text. Init waits for the prefab pool, then caches each child's parts in
 * dictionaries keyed by child name. It also copies App.charaNum into a local snapshot and computes
 * each character's damage. Setting isInited lets Update refresh costs, button states and
 * visibility every frame. An "OnBuy" message charges the cost and raises App.charaNum, and the
 * next UpdateUI sees the difference from the snapshot and refreshes that row.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using SylaRiaFramework;

public class PartyView : MonoBehaviour, IRecieverMessage
{
	// 各キャラの獲得数記憶用
	private int[] charaNum;
	
	private Dictionary<string, GameObject> AutoProd;
	// value
	private Dictionary<string,Text> uiTexts;
	// buy
	private Dictionary<string, Button> uiButtons;
	private Dictionary<string, Image> uiBt_Chara;
	private Dictionary<string, Text> uiText_Title;
	private Dictionary<string, Text> uiText_Dps;
	
	private UtilPrefabPool upp;


	private bool isInited = false;

	// Use this for initialization
	void Start ()
	{
		upp = GetComponent<UtilPrefabPool>();
		StartCoroutine(Init());
	}
	
	IEnumerator Init()
	{
		while(true){
			// Children are looked up only after the pool reports an active instance; until then
			// the loop yields one frame at a time.
			if(upp.activeCnt > 0)break;
			yield return null;
		}
		 AutoProd = new Dictionary<string, GameObject>();
		 // value
		 uiTexts = new Dictionary<string, Text>();
		  // buy
		 uiButtons = new Dictionary<string, Button>();
		uiBt_Chara = new Dictionary<string, Image>();
		uiText_Title = new Dictionary<string, Text>();
		uiText_Dps = new Dictionary<string, Text>();
		foreach (Transform child in transform)
		{
			// Children without "AutoProd_" in their name are skipped.
			if(child.gameObject.name.IndexOf("AutoProd_") == -1){continue;}
			AutoProd.Add(child.gameObject.name,child.gameObject);
			child.gameObject.SetActive(true);
			child.FindDeep("Text_Label").GetComponent<Text>().enabled = true;
			
			uiTexts.Add(child.gameObject.name, child.FindDeep("Text_Cost").GetComponent<Text>());
			GameObject Bt_Buy = child.FindDeep("Bt_Buy");
			Bt_Buy.GetComponent<Image>().enabled = true;
			uiButtons.Add(child.gameObject.name, Bt_Buy.GetComponent<Button>());
			uiBt_Chara.Add(child.gameObject.name, child.FindDeep("Bt_Chara").GetComponent<Image>());
			uiText_Title.Add(child.gameObject.name, child.FindDeep("Text_Title").GetComponent<Text>());
			uiText_Dps.Add(child.gameObject.name, child.FindDeep("Text_Dps").GetComponent<Text>());
		}

		// This snapshot is how UpdateUI detects purchases: a row's texts and damage are recomputed
		// only when App.charaNum differs from it.
		charaNum = new int[App.charaNum.Length];
		for(int n=0;n<charaNum.Length;n++){
			charaNum[n] = App.charaNum[n];
			UpdateCharaNum(n);
		}
		UpdateUI();
		isInited = true;
	}
	
	private void UpdateUI()
	{
		double valuecost;
		double prec;
		// The loop expects AutoProd_0 through AutoProd_(count−1) to exist, and App.chara to have
		// at least that many rows. Column 2 holds the base price.
		for(int num = 0;num < AutoProd.Count ;num++){
			valuecost = 0;
			prec = 0;
			double.TryParse(App.chara[num][2],out valuecost);
			double.TryParse(App.chara[num][3],out prec);
			valuecost = Calc.CostChara( valuecost, App.charaNum[num], num );
			 
			// Buying is possible only when coins cover the cost. An unowned character's row stays
			// hidden while coins are below a tenth of its cost, so a cost of 1000 appears at 100
			// coins.
			if(App.prod < valuecost){
				uiButtons["AutoProd_" + num].interactable = false;
			}else{
				uiButtons["AutoProd_" + num].interactable = true;
			}
			
			// 生産レベルが1以上
			if(App.charaNum[num] >= 1){
				AutoProd["AutoProd_" + num].SetActive(true);
			// 今のCOINが必要コインの10%以下
			}else if(App.prod < valuecost / 10){
				AutoProd["AutoProd_" + num].SetActive(false);
			}else{
				AutoProd["AutoProd_" + num].SetActive(true);
			}

			// チャラ獲得状況の更新
			if(charaNum[num] != App.charaNum[num]){
				charaNum[num] = App.charaNum[num];
				UpdateCharaNum(num);
			}

			if(!uiTexts["AutoProd_" + num].enabled){
				uiTexts["AutoProd_" + num].enabled = true;
			}
			uiTexts["AutoProd_" + num].text = App.FormatUnit(valuecost) + App.GetLang("prod_unit");
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if(!isInited){return;}
		UpdateUI();
	}
	
	// キャラの獲得状況を反映させる
	private void UpdateCharaNum(int n)
	{
		App.isUpdatedCharaSpeed = false;
		// Index 0 sets tap power from its level. Other characters get damage recomputed only when
		// owned, so unowned ones keep their previous charaSpeed.
		if(n == 0){
			App.touchPower = Calc.GetTapDamage(App.charaNum[0]);
			
		}else if(charaNum[n] > 0){
			double price = 0;
			double.TryParse(App.chara[n][2], out price);
			App.charaSpeed[n] = Calc.GetCharaDamage( n, charaNum[n],price);
			
			App.isUpdatedCharaSpeed = false;
		}
		
		int evoNum = App.JudgeCharaEvo(n);

		// The icon path uses the 1-based character number and the evolution stage, so n=2 at stage
		// 1 gives "Image/chara_icon/i03_1".
		uiBt_Chara["AutoProd_" + n].sprite = Resources.Load<Sprite>(string.Format("Image/chara_icon/i{0:D2}_{1}",n + 1,evoNum));
		uiBt_Chara["AutoProd_" + n].color = new Color(1, 1, 1, 1);
		
		// Column 7 holds pipe-separated names, one per evolution stage, and the 1-based evoNum
		// picks the name.
		string[] charaNames = App.chara[n][7].Split("|"[0]);
		long num = App.charaNum[n];

		uiText_Title["AutoProd_" + n].text = charaNames[evoNum - 1] + " lv." +num + string.Empty;
		
		if(n == 0){
			uiText_Dps["AutoProd_" + n].text = App.FormatDoubleUnit(App.touchPower) + " Tap Damage";
		}else{
			uiText_Dps["AutoProd_" + n].text = App.FormatDoubleUnit(App.charaSpeed[n]) + " DPS";
		}
	}

	public void OnRecieve(string callFuncName, GameObject sender, string param)
	{
		UnityEngine.Debug.Log("OnRecieve :" + callFuncName);
		if(callFuncName == "OnBuy"){
			SoundManager.instance.Play("se/ok.wav", false, false);
			// On the first purchase, or at tutorial step 2, the step becomes 3 and Canvas is told
			// to close arrow "Img_Arrow_3".
			if(!PlayerPrefs.HasKey("tutorial_first_partyview") || PlayerPrefs.GetInt("tutorial_first_partyview") == 2)
			{
				PlayerPrefs.SetInt("tutorial_first_partyview", 3);
				ExecuteEvents.Execute<IRecieverMessage>(
					GameObject.Find("Canvas"), 
					null,
					(recieveTarget, y) => recieveTarget.OnRecieve("OnTutorialArrowViewClose", gameObject, "Img_Arrow_3"));
			}

			// The character index is the second underscore-separated part of the button's
			// grandparent name, "AutoProd_<n>".
			string[] splitd = sender.transform.parent.parent.name.Split("_"[0]);

			int num = 0;
			int.TryParse(splitd[1],out num);
			long thiscom = App.charaNum[num];
			string[] item = App.chara[num];
			
			int chara_max =int.MaxValue;
			int.TryParse(item[6],out chara_max);
			// Column 6 caps the level, and -1 means no cap. A value that fails to parse leaves
			// chara_max at 0, which blocks buying.
			if(chara_max == -1)
				chara_max = int.MaxValue;

			// Counts of -2 or -1 are priced as 0.
			if(thiscom >= -2 && thiscom < chara_max){
				if(thiscom < 0){thiscom = 0;}
				double price = 0d;
				double prec = 0d;
				double.TryParse(item[2],out price);
				double.TryParse(item[3],out prec);
				price =Calc.CostChara( price, thiscom, num );
				if(CostCheck(item, price, 11)){
					App.charaNum[num] += 1;
					double speed = 0f;
					double.TryParse(App.chara[num][2],out speed);
					App.charaSpeed[num] = Calc.GetCharaDamage( num, App.charaNum[num],speed);
					App.isUpdatedCharaSpeed = false;
					
					//レビュー
					ReviewManager.instance.CheckPoint_CharaBuy(num, App.charaNum[num]);
				}
			}
		}
	}
	
	// コスト足りてるかチェック
	private bool CostCheck(string[] item,double cost, int getIndex)
	{
		// Floors are compared, so fractions don't block a purchase: 99.7 coins against a cost of
		// 99.2 gives 99 ≥ 99.
		if(System.Math.Floor(App.prod) >= System.Math.Floor(cost)){
			App.SubProd(-cost);
		}else{
			Debug.Log("購入できませんでした." + App.prod + "/" + cost);
			return false;
		}
		
		return true;	
	}
	
}
