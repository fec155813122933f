/*
 * Runs the pairing screen. Enabling it resets both controller slots to "searching" and restarts a
 * 115-second countdown; after 2 seconds it starts polling HomeManager once a second for left and
 * right pairing. UpdateState marks each side as registered or searching, and when both are paired
 * it sets success, which turns off Update's checks. Until then, Update treats the attempt as
 * failed if pairing stops, the countdown runs out or SteamVR is not running. StartShow and EndShow
 * only toggle the object, which drives OnEnable and OnDisable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Operators;
using TMPro;

public class PairingView : MonoBehaviour
{
    /// <summary>
    /// Seconds allowed for pairing before the screen treats the attempt as failed.
    /// </summary>
    const float END_PAIR_TIME = 115.0f;

    [SerializeField]
    private GameObject pairingControllerDescription;

    [SerializeField]
    private GameObject pairedControllerDescription;

    [SerializeField]
    private GameObject leftControllerSearchImage;

    [SerializeField]
    private GameObject rightControllerSearchImage;

    [SerializeField]
    private GameObject leftControllerImage;

    [SerializeField]
    private GameObject rightControllerImage;

    [SerializeField]
    private TextMeshProUGUI leftControllerText;

    [SerializeField]
    private TextMeshProUGUI rightControllerText;

    [SerializeField]
    private Button returnButton;

    private float end_pair_time = END_PAIR_TIME; //ペアリング終了時間

    /// <summary>
    /// Once set, isFailed freezes the countdown and blocks the first two failure paths from running
    /// again. isSuccessed turns off all of Update's checks.
    /// </summary>
    private bool isFailed;//ペアリング失敗

    private bool isSuccessed;//ペアリング成功

    //コントローラ状態チェック
    private IDisposable ctrlStateCheckDisposable = null;

    private void Awake() {
    }

    private void OnEnable() {
        //ボタンにイベントを入れ込む
        returnButton.onClick.AddListener(() => {
             HomeManager.Instance.ClosePairingView();
            HomeManager.Instance.OnReturnHomeMainTab();
        });



        pairingControllerDescription.SetActive(true);
        pairedControllerDescription.SetActive(false);

        leftControllerSearchImage.SetActive(true);
        rightControllerSearchImage.SetActive(true);
        leftControllerImage.SetActive(false);
        rightControllerImage.SetActive(false);
        leftControllerText.text = "検索中...";
        rightControllerText.text = "検索中...";

        // The timer and flags are reset here because the same component is reused each time the
        // screen is shown.
        end_pair_time = END_PAIR_TIME;
        isFailed = false;
        isSuccessed = false;

        //コントローラ状態チェック
        ctrlStateCheckDisposable = Observable.Interval(TimeSpan.FromMilliseconds(1000))  //1000ms毎に状態を確認する
            .DelaySubscription(TimeSpan.FromSeconds(2))
            .TakeUntilDisable(this)  //このオブジェクトが有効になっている間のみ
            .Subscribe(_ => {
                UpdateState(HomeManager.Instance.L_pair, HomeManager.Instance.R_pair);
            }).AddTo(this);


    }

    private void OnDisable() {
        returnButton.onClick.RemoveAllListeners();

        //コントローラ状態チェック
        ctrlStateCheckDisposable?.Dispose();
        // Disposing here stops the polling at once; TakeUntilDisable would also end it when the
        // object is disabled.
        ctrlStateCheckDisposable = null;
    }


    // 接続スキャン状態を更新
    public void UpdateState(bool pairL, bool pairR) {
        //ペアリング画面が有効になっているときのみチェック
        if (this.gameObject.activeSelf) {
            Debug.Log($"{this.gameObject.name} {pairL}, {pairR}");
            //接続スキャン結果で表示変更
            if (pairL) {
                leftControllerSearchImage.SetActive(false);
                leftControllerImage.SetActive(true);

                leftControllerText.text = "登録済み";
            }
            else {
                leftControllerSearchImage.SetActive(true);
                leftControllerImage.SetActive(false);

                leftControllerText.text = "検索中...";
            }

            if (pairR) {
                rightControllerSearchImage.SetActive(false);
                rightControllerImage.SetActive(true);

                rightControllerText.text = "登録済み";
            }
            else {
                rightControllerSearchImage.SetActive(true);
                rightControllerImage.SetActive(false);

                rightControllerText.text = "検索中...";
            }

            // Both sides paired: marks success and switches to the completed description, clearing
            // the per-side labels set just above.
            if (pairL && pairR) {
                isSuccessed = true;

                pairingControllerDescription.SetActive(false);
                pairedControllerDescription.SetActive(true);

                leftControllerSearchImage.SetActive(false);
                rightControllerSearchImage.SetActive(false);

                leftControllerImage.SetActive(true);
                rightControllerImage.SetActive(true);

                leftControllerText.text = string.Empty;
                rightControllerText.text = string.Empty;
            }
        }





    }

    // Update is called once per frame
    void Update() {
        Debug.Log($"fua {end_pair_time}");
        if (!isSuccessed) {
            if (!isFailed) {
                // For example, at 60 fps deltaTime is about 0.0167 seconds, so the 115 seconds
                // last roughly 6900 frames.
                end_pair_time -= Time.deltaTime;
            }


            // The checks run in order and each sets isFailed, so only the first failure in a frame
            // closes the view and opens the failure popup.
            if (!HomeManager.Instance.IsPairing && !isFailed) {
                isFailed = true;
                HomeManager.Instance.ClosePairingView();
                PopupManager.Instance.OnConnectFailureFadePanelOpen();
            }

            if (end_pair_time <= 0 && !isFailed) {
                isFailed = true;
                HomeManager.Instance.OnClickedReturnButton();
                HomeManager.Instance.ClosePairingView();
                PopupManager.Instance.OnConnectFailureFadePanelOpen();
            }

            // When SteamVR is not running, the return button's handler is called, which closes the
            // view and returns to the home main tab, the same path as a manual return.
            if (!SystemManager.Instance.IsSteamVRBoot) {
                isFailed = true;
                returnButton.onClick.Invoke();
            }
        }
    }

    public void StartShow() {
        gameObject.SetActive(true);
    }

    public void EndShow() {
        gameObject.SetActive(false);
    }
}
