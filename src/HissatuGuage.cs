/*
 * Displays the special-move gauge: the bar fill comes from value divided by maxValue, the bar
 * sprite is chosen by the stock count, and a stock number with a flame appears when at least one
 * stock is held.
 */
using UnityEngine;

public class HissatuGuage : MonoBehaviour
{
    //=========================================================
    // Inspector 設定用変数
    //=========================================================

    [SerializeField]
    private int maxValue = 100;          // ゲージ最大値
    [SerializeField]
    private UnityEngine.UI.Image ｆireImage;   // 炎エフェクト表示
    [SerializeField]
    private ImageChange guageImage;      // ゲージバー画像
    [SerializeField]
    private ImageChange numberImage;     // ストック数字表示

    //=========================================================
    // Unityライフサイクルメソッド
    //=========================================================

    // ゲーム開始時の初期化
    private void Awake()
    {
        // Awake starts the display empty: no fill, no number and no flame.
        SetGuage(0, 0);
    }

    // 初期化 (未実装)
    void Start()
    {

    }

    // フレーム更新 (未実装)
    void Update()
    {

    }

    //=========================================================
    // メイン機能
    //=========================================================

    // ゲージ更新
    public void SetGuage(int value, int hissatuNum)
    {
        SetNumber(hissatuNum);

        // At three stocks the bar shows sprite 2 and is full, whatever the value.
        if (hissatuNum == 3)
        {
            guageImage.SetSprite(2);  // 3ストック時は特殊表示
            guageImage.image.fillAmount = 1f;
            return;
        }

        // 通常時の表示
        guageImage.SetSprite(hissatuNum);
        // The float cast avoids integer division. Example: value 40 with maxValue 100 gives a fill
        // of 0.4.
        float fillAmount = (float)value / maxValue;
        guageImage.image.fillAmount = fillAmount;
    }

    // ストック数字・炎エフェクト更新
    public void SetNumber(int num)
    {
        if (num >= 1)
        {
            ｆireImage.enabled = true;
            numberImage.Enabled(true);
            // Example: one stock shows sprite 0 of the number image.
            numberImage.SetSprite(num - 1);  // 画像配列インデックスは0始まり
        }
        else
        {
            ｆireImage.enabled = false;
            numberImage.Enabled(false);
        }
    }
}
