// The host's part: builds in code the objects the game's scene holds, with the components and
// fields that the scripts read, as the engine does when it loads the scene. Not a scene file.
using System;
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;

public static class Scene
{
    /// <summary>Creates the managers and the Canvas with the seven screens; returns the Canvas.</summary>
    public static GameObject Load()
    {
        GameObject canvas = new GameObject("Canvas");
        GameObject dialog = Add<Text>(canvas, "Dlg_ServerError").gameObject;
        dialog.SetActive(false);

        Manager<ServerManager>().errorDialog = dialog;
        Manager<ZipDownloader>();
        Manager<AudioSource>().gameObject.AddComponent<SoundManager>();
        Manager<ReviewManager>();
        Manager<AdManager>();
        Manager<AD_AdMob>();
        Manager<AD_AMoAdManager>();
        Manager<AD_Chartboost>();
        Manager<AD_NoahManager>();
        Manager<AD_IGAWorks>();
        Manager<CARewardManager>().Obj_BackApp = Add<Image>(canvas, "Obj_BackApp").gameObject.AddComponent<Button>().gameObject;
        Manager<DownloadManager>();
        Manager<TapjoyLib>();
        Manager<InAppBillingManager>();
        Manager<SNSManager>();
        // As the game boots: the managers read the server's binds before the screens start.
        for (int frame = 0; frame < 100 && !ServerManager.instance.isServerInited; frame++) {
            Engine.Step(0.1f);
        }

        canvas.AddComponent<TutorialArrowView>();
        Add<Image>(canvas, "Img_Arrow_3");

        GameObject main = Child(canvas, "MainView");
        GameObject enemy = Add<Image>(main, "Img_Enemy").gameObject;
        foreach (string anim in new[] { "Normal", "Damage", "Destroy" }) {
            enemy.AddComponent<UtilAnimation>().animName = anim;
        }
        Add<Image>(main, "Bt_Bg");
        foreach (string name in new[] { "Text_Stage", "Text_Floor", "Text_Coin", "Text_TapDamage", "Text_Dps", "Text_HP" }) {
            Add<Text>(main, name);
        }
        Add<Image>(main, "Img_Gage");
        Add<Text>(Child(main, "Root_5"), "Text_Timer");
        main.AddComponent<MainView>();

        // One row a character, copied from this prefab by the pool.
        GameObject row = new GameObject("AutoProd");
        row.SetActive(false);
        Add<Text>(row, "Text_Label");
        Add<Text>(row, "Text_Cost");
        Add<Image>(Child(row, "Root_Buy"), "Bt_Buy").gameObject.AddComponent<Button>();
        Add<Image>(row, "Bt_Chara");
        Add<Text>(row, "Text_Title");
        Add<Text>(row, "Text_Dps");
        GameObject party = Child(canvas, "PartyView");
        UtilPrefabPool pool = party.AddComponent<UtilPrefabPool>();
        pool.prefab = row;
        pool.count = App.chara.Length;
        party.AddComponent<PartyView>();

        GameObject[] walls = Popup(canvas, "FreeView", "Bt_Wall_", 4);
        FreeView freeView = walls[0].transform.parent.gameObject.AddComponent<FreeView>();
        freeView.Free1 = walls[0];
        freeView.Free2 = walls[1];
        freeView.Free3 = walls[2];
        freeView.Free4 = walls[3];

        GameObject[] items = Popup(canvas, "IABView", "Bt_Item_", 3);
        IABView iabView = items[0].transform.parent.gameObject.AddComponent<IABView>();
        iabView.Buy1 = items[0];
        iabView.Buy2 = items[1];
        iabView.Buy3 = items[2];

        GameObject loading = Child(canvas, "LoadingView");
        Add<Text>(loading, "Text_Mes");
        Add<Text>(loading, "Text_Progress");
        for (int n = 1; n <= 9; n++) {
            Add<Image>(loading, "Img_Heart_" + n);
        }
        loading.AddComponent<LoadingView>();

        GameObject share = Child(canvas, "ShareView");
        share.AddComponent<ShareView>().uiText = Add<Text>(share, "Text_Detail");

        GameObject stage = Child(canvas, "StageSelect");
        foreach (string name in new[] { "Bt_1_Stage", "Bt_2_Stage", "Bt_3_Stage" }) {
            Add<Image>(stage, name).gameObject.AddComponent<Button>();
        }
        stage.AddComponent<StageSelect>();
        return canvas;
    }

    /// <summary>A tap on an active object and sender: OnRecieve to the object's IRecieverMessage, else SendMessage(callFuncName).</summary>
    public static void Tap(params string[] words)
    {
        GameObject target = GameObject.Find(words[0]);
        GameObject sender = target;
        if (target != null && words.Length > 2) {
            foreach (string name in words[2].Split('/')) {
                sender = sender?.FindDeep(name);
            }
        }
        if (target == null || words.Length < 2 || sender == null || !sender.activeInHierarchy) {
            Console.WriteLine("no such object or call: " + string.Join(" ", words));
            return;
        }
        IRecieverMessage[] receivers = target.GetComponents<IRecieverMessage>();
        try {
            foreach (IRecieverMessage receiver in receivers) {
                receiver.OnRecieve(words[1], sender, string.Empty);
            }
        } catch (Exception e) {
            // As the engine does, a handler's exception is logged and the game goes on.
            Debug.LogError(e);
        }
        if (receivers.Length == 0) {
            target.SendMessage(words[1]);
        }
    }

    private static T Manager<T>() where T : Component, new()
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static T Add<T>(GameObject parent, string name) where T : Component, new()
    {
        return Child(parent, name).AddComponent<T>();
    }

    // A popup with "Text_Title" and count buttons (Image, Button, a child "Text") named prefix + slot.
    private static GameObject[] Popup(GameObject canvas, string name, string prefix, int count)
    {
        GameObject popup = Child(canvas, name);
        Add<Text>(popup, "Text_Title");
        GameObject[] slots = new GameObject[count];
        for (int i = 0; i < count; i++) {
            slots[i] = Add<Image>(popup, prefix + (i + 1)).gameObject;
            slots[i].AddComponent<Button>();
            Add<Text>(slots[i], "Text");
        }
        return slots;
    }
}
