/*
 * Sets the share popup text on Start. On "OnTwitter" or "OnFacebook" it posts the server share
 * text for the user's language, the share URL and the image at persistentDataPath/Img/src.png.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using SylaRiaFramework;

public class ShareView : MonoBehaviour, IRecieverMessage
{
	public Text uiText;

	public void OnRecieve(string callFuncName, GameObject sender, string param)
	{
		UnityEngine.Debug.Log("OnRecieve :" + callFuncName);
		
        if(callFuncName == "OnTwitter"){
			// The text key is suffixed with User.languageFile, so each language needs its own
			// "share_text_" binding.
			SNSManager.instance.PostToTwitter(Server.GetBind("share_text_"+User.languageFile),Server.GetBind("share_url"),Application.persistentDataPath+"/Img/src.png");
        }
        if(callFuncName == "OnFacebook"){
			SNSManager.instance.PostToFacebook(Server.GetBind("share_text_"+User.languageFile),Server.GetBind("share_url"),Application.persistentDataPath+"/Img/src.png");
		}
	}

	// Use this for initialization
	void Start ()
	{
		uiText.text = App.GetLang("share_popup_detail");
	}
}
