/*
 * Shows previous, current and next stage buttons around App.loopcnt, refreshing their icons and
 * enablement every frame. Bt_Stage stores them as Bt_2 (previous), Bt_1 (current) and Bt_3 (next).
 * In Update, the sBt_2 variables read index 0 and the sBt_1 variables read index 1.
 */
using UnityEngine;
using UnityEngine.UI;

using SylaRiaFramework;

public class StageSelect : MonoBehaviour {

    GameObject[] Bt_Stage;

    // Use this for initialization
    void Start() {
        // The array is sized by child count, so the object needs at least three children; only the
        // first three slots are filled.
        Bt_Stage = new GameObject[this.transform.childCount];
        Bt_Stage[0] = this.transform.FindDeep("Bt_2_Stage").gameObject;
        Bt_Stage[1] = this.transform.FindDeep("Bt_1_Stage").gameObject;
        Bt_Stage[2] = this.transform.FindDeep("Bt_3_Stage").gameObject;
    }

    // Update is called once per frame
    void Update() {
        Image sBt_1_Image = Bt_Stage[1].GetComponent<Image>();
        Image sBt_2_Image = Bt_Stage[0].GetComponent<Image>();
        Image sBt_3_Image = Bt_Stage[2].GetComponent<Image>();
        Button sBt_1_Button = Bt_Stage[1].GetComponent<Button>();
        Button sBt_2_Button = Bt_Stage[0].GetComponent<Button>();
        Button sBt_3_Button = Bt_Stage[2].GetComponent<Button>();

        int loopcnt = App.loopcnt + 1;
        int loopcnt_2 = loopcnt - 1;
        int loopcnt_3 = loopcnt + 1;
        // Each frame resets all three buttons to opaque, then hides unavailable ones with zero
        // alpha and disables them.
        sBt_2_Image.color = new Color(1, 1, 1, 1);
        sBt_1_Image.color = new Color(1, 1, 1, 1);
        sBt_3_Image.color = new Color(1, 1, 1, 1);
        // Icons cycle every ten stages, so loopcnt 12 shows stage3_1.
        sBt_1_Image.sprite = Resources.Load<Sprite>("Image/stage_icon/stage" + (App.loopcnt % 10 + 1) + "_" + 1);

        // loopcnt_2 equals App.loopcnt, so the previous button hides only at the first stage
        // (loopcnt 0).
        if (loopcnt_2 < 1) {
            sBt_2_Image.color = new Color(1, 1, 1, 0);
            sBt_2_Button.interactable = false;
        } else {
            sBt_2_Image.sprite = Resources.Load<Sprite>("Image/stage_icon/stage" + ((App.loopcnt - 1) % 10 + 1) + "_" + 1);
            sBt_2_Button.interactable = true;
        }
        // The next button hides when loopcnt+2 exceeds stageMax. With stageMax 5, loopcnt 3 still
        // shows it and loopcnt 4 hides it.
        if (loopcnt_3 > App.stageMax) {
            sBt_3_Image.color = new Color(1, 1, 1, 0);
            sBt_3_Button.interactable = false;
        } else {
            sBt_3_Image.sprite = Resources.Load<Sprite>("Image/stage_icon/stage" + ((App.loopcnt + 1) % 10 + 1) + "_" + 1);
            sBt_3_Button.interactable = true;
        }

    }
}
