using System.Collections;
using UnityEngine;
using Naninovel;

public class AdvSceneController : MonoBehaviour
{
    void Awake()
    {
        
    }

    IEnumerator Start()
    {
        // Naninovel may still be starting up when the scene loads: wait for it, so that the queued
        // script is played and not lost.
        while (!Engine.Initialized) yield return null;
        // スクリプト再生中でなければ次のアドベンチャーを再生。
        bool isPlaying = Engine.Initialized && Engine.GetService<IScriptPlayer>()?.Playing == true;
        if(!isPlaying) AdvController.Instance.PlayNext();
    }

    void Update()
    {
        
    }
}
