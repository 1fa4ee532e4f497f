/*
 * Passes animation clip events on to a battle character: the character registers itself here, and
 * the clip's damage-end event is forwarded to it, or logged as a warning when none is registered.
 */
using UnityEngine;

/// <summary>
/// アニメーションクリップからのイベントを受け取るクラス
/// アニメーションイベントはGameObjectにAnimationEventReceiverコンポーネントがあれば
/// どのGameObjectからでも呼び出せる
/// </summary>
public class AnimationEventReceiver : MonoBehaviour
{
    private BattleCharacterBase registeredCharacter;

    /// <summary>
    /// BattleCharacterBaseから登録を受ける
    /// </summary>
    public void RegisterCharacter(BattleCharacterBase character)
    {
        // A later registration replaces the earlier one, so only the most recent character
        // receives events.
        registeredCharacter = character;
        Debug.Log($"[AnimationEventReceiver] {gameObject.name} - キャラクター登録: {character?.gameObject.name}");
    }

    /// <summary>
    /// アニメーションクリップからのイベント
    /// ダメージアニメーション終了時にクリップが呼び出す
    /// </summary>
    public void OnDamageAnimationEnd()
    {
        Debug.Log($"[AnimationEventReceiver] {gameObject.name} - ダメージアニメーション終了イベント受信");
        if(registeredCharacter!=null)
        {
            registeredCharacter.OnDamageAnimationEnd();
        }
        else
        {
            Debug.LogWarning($"[AnimationEventReceiver] {gameObject.name} - キャラクターが登録されていません");
        }
    }
}
