/*
 * Fills the five icon images of one command panel from a PlayerCommand, using the command's type,
 * attack and defence values directly as sprite indices. ImageChange logs and ignores any index
 * outside its sprite list.
 */
using UnityEngine;

public class CommandIconControl : MonoBehaviour
{
    //=========================================================
    // Inspector設定用変数 (Header属性でグループ化)
    //=========================================================

    [Header("アイコン表示")]
    [SerializeField]
    private ImageChange iconType;      // コマンドタイプアイコン
    [SerializeField]
    private ImageChange iconAtk;       // 攻撃属性アイコン
    [SerializeField]
    private ImageChange iconDef;       // 守備属性アイコン
    [SerializeField]
    private ImageChange iconAtkNum;    // 攻撃数字表示
    [SerializeField]
    private ImageChange iconDefNum;    // 守備数字表示

    //=========================================================
    // Unityライフサイクルメソッド
    //=========================================================

    // 初期化
    void Start()
    {
    }

    // アイコンの初期化・更新
    public void Init(PlayerCommand command)
    {
        // The enum value is cast to an int index, so the sprite list order must follow the order
        // of the enum. Attack and defence each drive two images: the attribute icon and the number
        // icon.
        iconType.SetSprite((int)command.type);    
        iconAtk.SetSprite(command.attack);
        iconDef.SetSprite(command.defence);
        iconAtkNum.SetSprite(command.attack);
        iconDefNum.SetSprite(command.defence);
    }
}
