/*
 * Draws the main battle screen: stage and floor labels, coins, tap damage, DPS, the enemy HP gauge
 * and the boss timer, all read from App fields every frame. The enemy sprite is driven by
 * UtilAnimation components on Img_Enemy, keyed by animName. Update picks which animation runs from
 * App.isClearAnim and App.isTouchClock. OnUpdateEnemy, triggered by an "OnUpdateEnemy" message,
 * rebuilds their frame commands, position, scale and the background for the current enemy. Both
 * rely on references cached in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

using SylaRiaFramework;

public class MainView : MonoBehaviour, IRecieverMessage
{
	// 敵画像
	private GameObject Img_Enemy;
	private GameObject Bt_Bg;
	
	private Dictionary<string, UtilAnimation> Img_Enemy_Anim;
	
	private Text uiText_Stage;
	private Text uiText_Floor;
	private Text uiText_Coin;
	private Text uiText_TapDamage;
	private Text uiText_Dps;
	private Image uiImg_Gage;
	private Text uiText_HP;
	// 討伐時間ゲージ
	private Image uiImg_BossTimer;
	private Text uiText_BossTimer;
	private GameObject Root5;

	public void OnRecieve(string callFuncName, GameObject sender, string param)
	{
		UnityEngine.Debug.Log("OnRecieve :" + callFuncName);
		if(callFuncName == "OnUpdateEnemy"){
			OnUpdateEnemy();
		}
	}

	// Use this for initialization
	void Start ()
	{
		Img_Enemy = transform.FindDeep("Img_Enemy").gameObject;
		Bt_Bg = transform.FindDeep("Bt_Bg").gameObject;
		
		UtilAnimation[] tmpAnims = Img_Enemy.GetComponents<UtilAnimation>();
		Img_Enemy_Anim = new Dictionary<string, UtilAnimation>();
		foreach(UtilAnimation anim in tmpAnims){
			// Dictionary.Add throws if two components share an animName. The keys "Normal",
			// "Damage" and "Destroy" must exist, because Update and OnUpdateEnemy index them
			// directly.
			Img_Enemy_Anim.Add(anim.animName,anim);
		}
		
		uiText_Stage = transform.FindDeep("Text_Stage").GetComponent<Text>();
		uiText_Floor = transform.FindDeep("Text_Floor").GetComponent<Text>();
		uiText_Coin = transform.FindDeep("Text_Coin").GetComponent<Text>();
		uiText_TapDamage = transform.FindDeep("Text_TapDamage").GetComponent<Text>();
		uiText_Dps = transform.FindDeep("Text_Dps").GetComponent<Text>();
		uiImg_Gage = transform.FindDeep("Img_Gage").GetComponent<Image>();
		uiText_HP = transform.FindDeep("Text_HP").GetComponent<Text>();
		Root5 = transform.FindDeep("Root_5").gameObject;
		uiText_BossTimer = Root5.transform.FindDeep("Text_Timer").GetComponent<Text>();
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The clear animation takes precedence over a tap. isTouchClock is reset after Damage
		// starts, so each tap triggers it once.
		if(App.isClearAnim){
			Img_Enemy_Anim["Normal"].isAnimating = false;
			Img_Enemy_Anim["Damage"].isAnimating = false;
			Img_Enemy_Anim["Destroy"].isAnimating = true;
		}else if(App.isTouchClock){
			Img_Enemy_Anim["Normal"].isAnimating = false;
			Img_Enemy_Anim["Damage"].isAnimating = true;
			Img_Enemy_Anim["Destroy"].isAnimating = false;
			App.isTouchClock = false;
		}
		
		// step
		uiText_Stage.text = "Stage " + (App.loopcnt + 1);	
		// The floor counter appears only at or beyond the last stage loop. The total floor count
		// is the row count of stagedata minus one.
		if((App.loopcnt + 1) >= App.stageMax){
			uiText_Floor.text = string.Empty + App.stage + "/" + (App.stagedata.GetLength(0) - 1) + "F";
		}else{
			uiText_Floor.text = string.Empty;
		}
		// got coin
		uiText_Coin.text 	= App.GetLang("prod_name") + ":" + System.Environment.NewLine + 
								App.FormatDoubleUnit(App.prod) + App.GetLang("prod_unit");
		// tapdamage
		uiText_TapDamage.text = 	"TAP:" + System.Environment.NewLine + 
									App.FormatDoubleUnit(App.touchPower);
		// dps
		if(App.boostTimer > 0f){
			uiText_Dps.text = "DPS: " + App.prodBoostSpeed + "倍中" + System.Environment.NewLine +
								App.FormatDoubleUnit(App.prodSpeed);
		}else{
			uiText_Dps.text = 	"DPS:" + System.Environment.NewLine + 
								App.FormatDoubleUnit(App.prodSpeed);
		}
			
		// gage
		if(App.EnemyMAXHP < 1){
			uiImg_Gage.fillAmount = 1;
		}else if(App.enemyHP < 1){
			uiImg_Gage.fillAmount = 0;
		}else{
			float fillAmount = (float)(App.enemyHP / App.EnemyMAXHP);
			fillAmount = Mathf.Clamp01(fillAmount);
			uiImg_Gage.fillAmount = fillAmount;
		}
		
		// HP
		uiText_HP.text = string.Empty +	App.FormatDoubleUnit(App.enemyHP) + "/" +
												App.FormatDoubleUnit(App.EnemyMAXHP);
		
		// The boss timer panel shows when enemyEvo ≥ 1, with App.friendHP displayed to one
		// decimal.
		if(App.enemyEvo >= 1){
			Root5.SetActive(true);
			// 討伐時間（TTK）
			uiText_BossTimer.text = string.Empty + App.friendHP.ToString("0.0") + " Sec";
		}else{
			Root5.SetActive(false);
		}
	}
	
	private void OnUpdateEnemy()
	{
		App.isTouchClock = false;
		// エネミー画像
		int stageno = App.loopcnt % (App.stagedata.GetLength(0) - 1) + 1;
		string bossName = "Image/boss/chara"+stageno +"/"+stageno+
			"chara"+App.enemyID;
			
		Img_Enemy.transform.localPosition= new Vector3(App.enemyX,App.enemyY,0);
		string[] DefNormalAnim = {
			"interval,0.05",
			"sprite," + bossName + "_1_1",
		};
		// The damage sequence ends with a change command naming Normal.
		string[] DefDamageAnim = {
			"interval,0.01",
			"sprite," + bossName + "_2_1",
			"sprite," + bossName + "_2_2",
			"sprite," + bossName + "_2_3",
			"change,Normal",
		};
		// The destroy sequence repeats its last frame many times at 0.1 s each, so the final
		// sprite stays on screen.
		string[] DefDestroyAnim = {
			"interval,0.1",
			"sprite," + bossName + "_3_1",
			"sprite," + bossName + "_3_2",
			"sprite," + bossName + "_3_3",		
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",		
			"sprite," + bossName + "_3_3",
			"sprite," + bossName + "_3_3",		
			"sprite," + bossName + "_3_3",
		};		
		Img_Enemy_Anim["Normal"].command = DefNormalAnim;
		Img_Enemy_Anim["Damage"].command = DefDamageAnim;
		Img_Enemy_Anim["Destroy"].command = DefDestroyAnim;

		Img_Enemy_Anim["Normal"].isAnimating = true;
		Img_Enemy_Anim["Damage"].isAnimating = false;
		Img_Enemy_Anim["Destroy"].isAnimating = false;
		
		Img_Enemy.transform.localScale = new Vector3(App.enemySize,App.enemySize,1.0f);		
		
		// 背景
		Image wallpaper = Bt_Bg.GetComponent<Image>();
		// Stage 1 is loaded from Resources; other stages use a two-digit file name through
		// Util.GetSprite, so 3 gives "stage/Stage03.png".
		if(stageno==1)
			wallpaper.sprite = Resources.Load<Sprite>("Image/stage/Stage01");
		else
			wallpaper.sprite = Util.GetSprite((string.Format("stage/Stage{0:D2}.png",stageno)),Util.center);
	}	
}
