using UnityEngine;
using Naninovel;

public class AdvSceneController : MonoBehaviour
{
    void Awake()
    {
        
    }

    void Start()
    {
        // スクリプト再生中でなければ次のアドベンチャーを再生。
        bool isPlaying = Engine.Initialized && Engine.GetService<IScriptPlayer>()?.Playing == true;
        if(!isPlaying) AdvController.Instance.PlayNext();
    }

    void Update()
    {
        
    }
}
