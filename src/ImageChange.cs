using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ImageChange : MonoBehaviour
{
    //=========================================================
    // Inspector設定用変数 (Header属性でグループ化)
    //=========================================================

    [Header("スプライト設定")]
    [SerializeField]
    private List<Sprite> itemSpriteList;  // 切り替え可能な画像リスト

    [Header("Image参照")]
    public Image image;                  // 制御対象のImageコンポーネント

    //=========================================================
    // 内部状態変数
    //=========================================================

    [Header("変化制御")]
    private bool change;            // 変化状態フラグ
    private float changeTime;       // 経過時間
    private float changeTimeMax = 0.5f;  // 最大変化時間 (秒)

    //=========================================================
    // Unityライフサイクルメソッド
    //=========================================================

    // 初期化 (Imageコンポーネント取得)
    public virtual void Awake()
    {
        // Overrides any Image assigned in the inspector with the one on this GameObject.
        image = gameObject.GetComponent<Image>();
    }

    // 初期化
    private void Start()
    {
        change = false;
    }

    // フレーム更新 (一定時間経過で元に戻す)
    private void Update()
    {
        if (change)
        {
            changeTime += Time.deltaTime;
            // After a timed change, the sprite returns to index 0 once 0.5 seconds have passed.
            if (changeTime >= changeTimeMax)
            {
                change = false;
                changeTime = 0;
                SetSprite(0);  // デフォルト画像に戻す
            }
        }
    }

    // インデックス指定で画像変更
    public void SetSprite(int index)
    {
        // Indices out of range are only logged, so the current sprite stays in place.
        if (index < 0 || index >= itemSpriteList.Count)
        {
            Debug.Log("Set Sprite Over Flow!! : " + index.ToString());
            return;
        }
        // Clears the timed-change flag, so a later SetSprite call ends a pending revert;
        // ChangeFace sets the flag after calling this.
        change = false;
        image.sprite = itemSpriteList[index];
    }

    // 文字列名指定で画像変更
    public void SetSprite(string name)
    {
        // When no sprite has this name, Find returns null and the image is left with no sprite.
        image.sprite = itemSpriteList.Find(a => a.name == name);
    }

    // ランダム画像変更
    public void SetSpriteRandom()
    {
        // The upper bound of the int Range is exclusive, so every index it returns is valid while
        // the list is not empty.
        int number = Random.Range(0, itemSpriteList.Count);
        SetSprite(number);
    }

    // ボタン操作可能設定 (未実装)
    public void SetIntaractable(bool flag)
    {
    }

    // ボタン状態取得 (未実装)
    public bool GetIntaractable()
    {
        return false;
    }

    // 表示/非表示切り替え
    public void Enabled(bool flag)
    {
        image.enabled = flag;
    }

    // 回転設定 (Z軸のみ)
    public void SetRotate(float z)
    {
        gameObject.transform.eulerAngles = new Vector3(0, 0, z);
    }

    // スケール設定
    public void SetScale(float x, float y)
    {
        gameObject.transform.localScale = new Vector3(x, y, 1f);
    }

    // Image表示の有効/無効切り替え
    public void SetEnabled(bool flag)
    {
        image.enabled = flag;
    }

    // フェイス画像変更 (時間制御付き)
    public void ChangeFace(int faceIndex, bool changeTimeSet = true)
    {
        // With changeTimeSet the face reverts to sprite 0 after the delay; without it the new face
        // stays. The sprite is set first, since SetSprite clears the flag.
        SetSprite(faceIndex);
        if (changeTimeSet)
        {
            change = true;
            changeTime = 0;
        }
        else
        {
            change = false;
        }
    }
}
