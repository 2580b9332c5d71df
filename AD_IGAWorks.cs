/*
 * Keeps one persistent component that starts the IgaworksUnityAOS plugin, reports a
 * first-time-experience event once setup is done, and ends or restarts the plugin session as the
 * app pauses and resumes. Awake lets only the first instance survive across scene loads. Start
 * performs the plugin setup and then raises inited. Event calls and pause handling check inited,
 * so anything arriving before Start has finished is dropped.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
// @brief IGAWorks
//-----------------------------------------------------------------------------
public class AD_IGAWorks : MonoBehaviour
{
    /// <summary>
    ///    init状態のinited
    /// </summary>
    public bool inited = false;

    private string appkeyIOS = "YOUR_IOS_APP_KEY";
    private string seckeyIOS = "YOUR_IOS_SECRET_KEY";

    private string objectName = "AD_IGAWorks";

    /// <summary>
    /// シングルトン
    /// </summary>
    public static AD_IGAWorks instance = null;

    /// <summary>
    /// First Time Experience
    /// </summary>
    /// <returns>The time experience.</returns>
    public void FirstTimeExperience(string key)
    {
        // Calls made before Start has initialised the plugin are logged in red and dropped, not
        // forwarded.
        if (!inited)
        {
            Debug.Log("<color=#FF0000>AD_IGAWorksが初期化される前に呼び出している.</color>");
            return;
        }

        Debug.Log("IGA FirstTimeExperience:" + key);
        // The same key is reported both as a first-time-experience event and as a retention event.
        IgaworksUnityAOS.IgaworksUnityPluginAOS.Adbrix.firstTimeExperience(key);
        IgaworksUnityAOS.IgaworksUnityPluginAOS.Adbrix.retention(key);
    }


    /// <summary>
    /// システム終了しています。
    /// </summary>
    public void EndSession()
    {
        IgaworksUnityAOS.IgaworksUnityPluginAOS.Common.endSession();
    }

    /// <summary>
    /// システムが起動します
    /// </summary>
    public void StartSession()
    {
        IgaworksUnityAOS.IgaworksUnityPluginAOS.Common.startSession();
    }






    // Use this for initialization
    void Awake()
    {

        // シングルトン。
        // シーン遷移しても破棄しない
        if (instance == null)
        {
            // The first instance becomes the shared one and outlives scene changes; any later copy
            // destroys its own GameObject and returns before being renamed.
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }

        this.gameObject.name = objectName;
    }

    void Start()
    {
        // The plugin is initialised before the application and session are started, and inited is
        // raised only after all three calls, so pause events received earlier are ignored.
        IgaworksUnityAOS.IgaworksUnityPluginAOS.InitPlugin();
        IgaworksUnityAOS.IgaworksUnityPluginAOS.Common.startApplication();
        IgaworksUnityAOS.IgaworksUnityPluginAOS.Common.startSession();

        inited = true;

        // Installイベントの処理
        FirstTimeExperience("FirstTimeExperience");
    }


    // アプリの中断・再開に合わせてセッションを終了・開始する
    void OnApplicationPause(bool pauseStatus)
    {
        if (!inited)
        {
            return;
        }

        Debug.Log("OnApplicationPause > pauseStatus : " + pauseStatus);

        // A pause ends the current session and a resume opens a new one.
        if (pauseStatus)
        {
            IgaworksUnityAOS.IgaworksUnityPluginAOS.Common.endSession();
        }
        else
        {
            IgaworksUnityAOS.IgaworksUnityPluginAOS.Common.startSession();
        }
    }
}
