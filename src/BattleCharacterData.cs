/*
 * Holds one combatant's Inspector-edited settings in a serializable plain class: sprites, sound
 * and BGM names, stock count, max HP, and references to a CharacterSkillSet and a ComboDataList
 * asset. It has no logic of its own. BattleCharacterDataList stores these in an array and finds
 * them by characterId or characterName.
 */
using UnityEngine;

/// <summary>
/// 戦闘キャラクターデータ
/// Inspector上で画像を直接ドラッグ&ドロップで設定可能
/// </summary>
[System.Serializable]
public class BattleCharacterData
{
    /// <summary>
    /// Key for BattleCharacterDataList.GetCharacterById, which returns the first match, so with
    /// duplicate IDs the later entries can't be reached.
    /// </summary>
    [Tooltip("キャラクターID（Naninovel変数と対応）")]
    public int characterId;
    
    [Header("キャラクター画像")]
    [Tooltip("通常状態の画像")]
    public Sprite normalSprite;
    
    [Tooltip("ダメージ状態の画像")]
    public Sprite damageSprite;

    [Tooltip("低HP時の通常状態画像")]
    public Sprite lowHpNormalSprite;

    [Tooltip("低HP時のダメージ状態画像")]
    public Sprite lowHpDamageSprite;

    [Tooltip("中HP時の通常状態画像（3段階モード用）")]
    public Sprite middleHpNormalSprite;

    [Tooltip("中HP時のダメージ状態画像（3段階モード用）")]
    public Sprite middleHpDamageSprite;

    [Tooltip("HP画像切替を3段階（通常/中/低）で行うか。false=従来の2段階")]
    public bool useThreeStageHpSprite;

    [Header("名前画像")]
    [Tooltip("キャラクター名表示用の画像")]
    public Sprite nameSprite;

    [Header("顔アイコン")]
    [Tooltip("キャラクター顔アイコン表示用の画像")]
    public Sprite faceIconSprite;

    [Tooltip("根性ストック数（主に敵用）")]
    public int konjouStock;

    [Header("スキル設定")]
    [Tooltip("使用可能スキルセット")]
    public CharacterSkillSet skillSet;

    [Header("コンボ設定")]
    [Tooltip("キャラクター別コンボデータリスト")]
    public ComboDataList comboDataList;

    [Header("効果音")]
    [Tooltip("通常攻撃時の効果音名（Naninovel Audio の登録名、例: Punch）")]
    public string normalAttackSfx;

    [Tooltip("必殺技使用時の効果音名（Naninovel Audio の登録名、例: Punch）")]
    public string specialAttackSfx;

    [Header("BGM")]
    [Tooltip("戦闘時に再生するBGM名（NaninovelのAudioリソース名）。空欄なら再生しない")]
    public string bgmName;

    /// <summary>
    /// Also the key for GetCharacterByName, which compares it exactly and case-sensitively, so
    /// renaming a character breaks lookups by name.
    /// </summary>
    [Header("基本情報")]
    // Inspectorでの識別用（必須ではない）
    [Tooltip("キャラクター名（Inspector表示用）")]
    public string characterName = "キャラクター名";
    
    [Header("ステータス")]
    [Tooltip("最大HP")]
    public int maxHP = 100;
}
