/*
 * Shows one controller's pairing and connection state. Awake looks up the charge label and
 * controller image, then resets the view to a dimmed, blank look. After that, each UpdateState
 * call switches the models, battery label and status text to one of three states. Awake must run
 * before any UpdateState call, because both depend on the components it looks up.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ControllerView : MonoBehaviour
{
    // 色相手動変更
    Color colorActivate = Color.white;
    /// <summary>
    /// White at 38% opacity, used to dim the controller image and, on reset, the status text.
    /// </summary>
    Color colorDeActivate = new Color(1, 1, 1, 0.38f);

    Color textcolorActivate = new Color(0, 0, 0, 0.7f);
    Color textcolorDeActivate = new Color(0, 0, 0, 0.38f);

    [SerializeField]
    private GameObject controllerModel;

    [SerializeField]
    private GameObject controllerReadyModel;

    [SerializeField]
    private TMPro.TextMeshProUGUI stateText;

    [SerializeField]
    private GameObject chargeObj;

    [SerializeField]
    private Image controllerImage;

    [SerializeField]
    private TextMeshProUGUI chargeText;

    private void Awake() {
        // Replaces the inspector values with components found at runtime, so chargeObj must carry
        // a TextMeshProUGUI on itself or a child, and controllerModel must carry an Image.
        chargeText = chargeObj.transform.GetComponentInChildren<TextMeshProUGUI>();
        controllerImage = controllerModel.transform.GetComponent<Image>();
        ResetState();
    }

    public void ResetState() {

        // テキストと色を初期化
        stateText.color = colorDeActivate;
        controllerImage.color = colorDeActivate;

        // オブジェクト非表示設定切り替え
        controllerModel.SetActive(true);
        controllerReadyModel.SetActive(false);

        chargeObj.SetActive(false);
        chargeText.text = string.Empty;

        stateText.text = string.Empty;
    }

    // 接続スキャン状態を更新
    public void UpdateState(int pair_battery, bool pair, bool connect) {
        // 接続スキャン結果で表示変更
        if (pair) {
            // Paired and connected: the image goes to full opacity, the battery level shows as a
            // percentage (80 gives "80%") and the status text is hidden. Paired but not connected:
            // the ready model replaces the main model, and the image color is left as it was.
            if (connect) {
                // 切り替わるスタイルを読み込み
                controllerImage.color = colorActivate;

                controllerModel.SetActive(true);
                controllerReadyModel.SetActive(false);

                chargeText.text = pair_battery.ToString() + "%";
                chargeObj.SetActive(true);

                stateText.color = textcolorActivate;
                stateText.text = string.Empty;
                stateText.enabled = false;
            } else {
                controllerModel.SetActive(false);
                controllerReadyModel.SetActive(true);

                chargeText.text = string.Empty;
                chargeObj.SetActive(false);

                stateText.color = textcolorDeActivate;
                stateText.text = "未接続";
                stateText.enabled = true;
            }

        } else if (!connect) {
            controllerImage.color = colorDeActivate;
            // 切り替わるスタイルを読み込み
            controllerModel.SetActive(true);
            controllerReadyModel.SetActive(false);

            chargeText.text = string.Empty;
            chargeObj.SetActive(false);

            stateText.color = textcolorDeActivate;
            stateText.text = "未登録";
            stateText.enabled = true;
        } else {
            BuildAdapter.Log.Info("存在しないケースです");
        }


    }
}
