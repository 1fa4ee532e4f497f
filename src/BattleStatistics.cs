/// <summary>
/// 戦闘統計データ
/// プレイヤーと敵の戦闘中の記録を管理
/// </summary>
public class BattleStatistics
{
    // プレイヤー統計
    public int playerDealtDamage;      // プレイヤーが与えたダメージ
    /// <summary>
    /// Running totals that the Record methods add to; only Reset sets them back to zero.
    /// </summary>
    public int playerReceivedDamage;   // プレイヤーが受けたダメージ
    public int playerMaxCombo;         // プレイヤーの最大コンボ
    public int playerSkillsUsed;       // プレイヤーが使用したスキル数

    // 敵統計
    public int enemyDealtDamage;       // 敵が与えたダメージ
    public int enemyReceivedDamage;    // 敵が受けたダメージ
    public int enemyMaxCombo;          // 敵の最大コンボ
    public int enemySkillsUsed;        // 敵が使用したスキル数

    // 戦闘全体統計
    public int totalRounds;            // 総ラウンド数
    public float battleTime;           // 戦闘時間（秒）
    public bool playerWon;             // プレイヤー勝利

    /// <summary>
    /// プレイヤーがダメージを与えた時の記録
    /// </summary>
    public void RecordPlayerDamageDealt(int damage)
    {
        playerDealtDamage += damage;
    }

    /// <summary>
    /// プレイヤーがダメージを受けた時の記録
    /// </summary>
    public void RecordPlayerDamageReceived(int damage)
    {
        playerReceivedDamage += damage;
    }

    /// <summary>
    /// プレイヤーのコンボを更新
    /// </summary>
    public void UpdatePlayerCombo(int combo)
    {
        // Keeps the highest value seen rather than the latest, so a combo that restarts at 1 does
        // not lower it; 3, 7, 2 leaves 7.
        if (combo > playerMaxCombo)
        {
            playerMaxCombo = combo;
        }
    }

    /// <summary>
    /// プレイヤーのスキル使用を記録
    /// </summary>
    public void RecordPlayerSkillUsed()
    {
        playerSkillsUsed++;
    }

    /// <summary>
    /// 敵がダメージを与えた時の記録
    /// </summary>
    public void RecordEnemyDamageDealt(int damage)
    {
        enemyDealtDamage += damage;
    }

    /// <summary>
    /// 敵がダメージを受けた時の記録
    /// </summary>
    public void RecordEnemyDamageReceived(int damage)
    {
        enemyReceivedDamage += damage;
    }

    /// <summary>
    /// 敵のコンボを更新
    /// </summary>
    public void UpdateEnemyCombo(int combo)
    {
        // The same high-water mark as the player combo.
        if (combo > enemyMaxCombo)
        {
            enemyMaxCombo = combo;
        }
    }

    /// <summary>
    /// 敵のスキル使用を記録
    /// </summary>
    public void RecordEnemySkillUsed()
    {
        enemySkillsUsed++;
    }

    /// <summary>
    /// ラウンド進行を記録
    /// </summary>
    public void IncrementRound()
    {
        totalRounds++;
    }

    /// <summary>
    /// 戦闘時間を更新
    /// </summary>
    public void UpdateBattleTime(float time)
    {
        // Overwrites instead of adding, so the value passed is the total elapsed time.
        battleTime = time;
    }

    /// <summary>
    /// 統計データをリセット
    /// </summary>
    public void Reset()
    {
        // Clears every counter and the win flag so the same instance starts the next battle from
        // zero.
        playerDealtDamage = 0;
        playerReceivedDamage = 0;
        playerMaxCombo = 0;
        playerSkillsUsed = 0;

        enemyDealtDamage = 0;
        enemyReceivedDamage = 0;
        enemyMaxCombo = 0;
        enemySkillsUsed = 0;

        totalRounds = 0;
        battleTime = 0f;
        playerWon = false;
    }

    /// <summary>
    /// 戦闘ランクを計算（受けダメージと最大コンボに応じて）
    /// </summary>
    public string CalculateRank()
    {
        // Any loss is C regardless of damage or combo; the checks below run top-down and the first
        // match wins.
        if (!playerWon) return "C";

        // ダメージを受けていないなら最高ランク
        if (playerReceivedDamage == 0 && playerMaxCombo >= 10) return "SS";
        // A win without taking damage but with a max combo under 10 is S.
        if (playerReceivedDamage == 0) return "S";

        // 受けダメージとコンボのバランスで判定
        if (playerReceivedDamage <= 200 && playerMaxCombo >= 7) return "S";
        // Example: 300 damage received with a max combo of 6 fails the S rule because it is over
        // 200, passes this one and gives A; 300 with combo 4 falls through to B.
        if (playerReceivedDamage <= 400 && playerMaxCombo >= 5) return "A";
        return "B";
    }

    /// <summary>
    /// デバッグ用：統計情報を文字列で取得
    /// </summary>
    public string GetDebugString()
    {
        // Calls CalculateRank, so the rank shown follows the current playerWon value.
        return $"=== Battle Statistics ===\n" +
               $"Player: Dealt={playerDealtDamage} Received={playerReceivedDamage} MaxCombo={playerMaxCombo} Skills={playerSkillsUsed}\n" +
               $"Enemy:  Dealt={enemyDealtDamage} Received={enemyReceivedDamage} MaxCombo={enemyMaxCombo} Skills={enemySkillsUsed}\n" +
               $"Rounds={totalRounds} Time={battleTime:F2}s Won={playerWon}\n" +
               $"Rank: {CalculateRank()}";
    }
}
