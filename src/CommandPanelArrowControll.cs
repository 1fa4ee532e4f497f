/*
 * Holds the row of arrow images for one command panel. Arrows are created from a prefab under this
 * object in the order they are added, so an arrow's list index is its position in the input
 * sequence. SetHit and ResetAllAllow recolour them by that index.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommandPanelArrowControll : MonoBehaviour
{
    //=========================================================
    // 内部状態変数
    //=========================================================

    [Header("矢印設定")]
    [SerializeField]
    private GameObject allow;  // 矢印オブジェクトのプレハブ

    [Header("管理リスト")]
    private List<ArrowController> allowList = new List<ArrowController>();

    //=========================================================
    // Unityライフサイクルメソッド
    //=========================================================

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

    // 矢印追加
    public void AddArrow(int direction)
    {
        GameObject arrow = Instantiate(allow, this.gameObject.transform);
        // The direction value is used directly as the sprite index.
        arrow.GetComponent<ImageChange>().SetSprite(direction);
        allowList.Add(arrow.GetComponent<ArrowController>());
    }

    // 指定インデックスの矢印をヒット色にする
    public void SetHit(int index)
    {
        // An index past the last arrow is ignored, such as one for a defence command that has no
        // arrows.
        if (index >= allowList.Count)
        {
            return;
        }
        allowList[index].SetHitColor();
    }

    // 全矢印をリセット (オリジナルの色に戻す)
    public void ResetAllAllow()
    {
        foreach (ArrowController allowController in allowList)
        {
            // Every arrow returns to its original colour.
            allowController.SetOrgColor();
        }
    }
}
