/*
 * Keeps one persistent controller that queues and starts Naninovel scripts. ReqestAdv stores a
 * script name, PlayNext starts it and clears the queue, and StartAdv records the name as current
 * and asks the engine's script player to preload and play it. It also holds a battle character
 * name set through SetBattleChara.
 */
using UnityEngine;
using Naninovel;

public class AdvController : MonoBehaviour
{
    public static AdvController Instance { get; private set; }
    /// <summary>
    /// The first instance becomes the shared Instance and survives scene loads; any later copy
    /// destroys its own GameObject, so only one queue exists.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            currentScriptName = null;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void ReqestAdv(string scriptName)
    {
        nextScriptname = scriptName;
    }

    public void PlayNext()
    {
        // Does nothing when no script is queued; clearing the name after starting keeps a second
        // call from replaying it.
        if(nextScriptname is not null)
        {
            StartAdv(nextScriptname);
            nextScriptname = null;
        }
    }

    public async void StartAdv(string scriptName)
    {
        currentScriptName = scriptName;
        var playerService = Engine.GetService<IScriptPlayer>();
        if (playerService is null)
            throw new System.InvalidOperationException($"Failed to play a script via `{gameObject.name}` game object: player service is not available. Make sure the engine is initialized.");

        await playerService.PreloadAndPlayAsync(scriptName);
    }

    //どのキャラのアドベンチャーかを選択(カスタムコマンドから呼ばれる)
    public void SetBattleChara(string charaName)
    {
        battleCharaName = charaName;
    }

    public string nextScriptname; //次のアドベンチャー
    public string currentScriptName; //現在のアドベンチャー
    public string battleCharaName; //戦闘するキャラ(Aoi,Mairoなど)
}
