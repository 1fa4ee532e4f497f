/*
 * Shows the directions the player has entered as a fixed pool of arrow images, filled in order.
 * ListReset hides them all and rewinds the index, and each AddInputAllow shows the next arrow.
 * PlayVibration starts the Animator's "Vibration" state.
 */
using Naninovel;
using System.Collections.Generic;
using UnityEngine;

public class CommandInputController : MonoBehaviour
{
    [SerializeField] private List<ImageChange> AllowImageChangeList;
    [SerializeField] private Animator animator;
    private int nowInputIndex;
    void Start()
    {
        ListReset();
        nowInputIndex = 0;
    }
    void Update()
    {

    }
    public void ListReset()
    {
        foreach (ImageChange image in AllowImageChangeList)
        {
            image.gameObject.SetActive(false);
        }
        nowInputIndex = 0;
    }
    public void AddInputAllow(Direction direction)
    {
        if (nowInputIndex < AllowImageChangeList.Count)
        {
            // The direction's enum value is used directly as the sprite index passed to
            // ImageChange.
            AllowImageChangeList[nowInputIndex].SetSprite((int)direction);
            AllowImageChangeList[nowInputIndex].gameObject.SetActive(true);
            nowInputIndex++;
        }
        else
        {
            // Inputs beyond the pool size are dropped, and the index stays at Count until
            // ListReset is called.
            Debug.LogWarning("入力表示可能な矢印の数を超えています。現在のインデックス: " + nowInputIndex);
        }
    }

    public void PlayVibration()
    {
        if (animator != null)
        {
            animator.Play("Vibration");
        }
    }

}
