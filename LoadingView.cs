/*
 * Displays download progress as nine heart images, filled in proportion to the downloader's
 * progress, plus a remaining/total counter. Start caches Img_Heart_1 to Img_Heart_9 by name, and
 * Update refreshes both displays every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using SylaRiaFramework;


public class LoadingView : MonoBehaviour
{
	// 言語テキスト
	private Text Text_Mes;
	
	private Text Text_Progress;
	
	private Image[] Img_Heart;
	
	// Use this for initialization
	void Start ()
	{
		Text_Mes = transform.FindDeep("Text_Mes").GetComponent<Text>();
		// プログレステキスト
		Text_Progress = transform.FindDeep("Text_Progress").GetComponent<Text>();
		Text_Progress.text = string.Empty;
		
		Img_Heart = new Image[9];
		for(int n = 0; n < Img_Heart.Length ; n++){
			Img_Heart[n] = transform.FindDeep("Img_Heart_" + (n+1)).GetComponent<Image>();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		Text_Mes.text = App.GetLang("download_annotation");
		for(int n = 0; n < Img_Heart.Length ; n++){
			// Heart n shows when n ≤ floor(progress × 9). At progress 0.5 the limit is 4, so five
			// hearts show, and the first heart shows even at 0.
			if(n <= (int)(ZipDownloader.instance.progress * Img_Heart.Length)){
				Img_Heart[n].enabled = true;
			}else{
				Img_Heart[n].enabled = false;
			}
		}
		
		// ダウンロード状況
		if(ZipDownloader.instance.downloadProgressMax - ZipDownloader.instance.downloadProgress <= 0){
			Text_Progress.text = "1/1";
		}else{
			Text_Progress.text = (ZipDownloader.instance.downloadProgressMax - ZipDownloader.instance.downloadProgress) + "/" + ZipDownloader.instance.downloadProgressMax;
		}
	}
}
