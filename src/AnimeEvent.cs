using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Relays animation events to inspector-wired actions; AnimeEnd and AnimeCheck are the names clips
/// call.
/// </summary>
public class AnimeEvent : MonoBehaviour
{
    public UnityEvent AnimeEndAction;
    public UnityEvent AnimeCheckAction;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void AnimeEnd()
    {
        AnimeEndAction?.Invoke();
    }

    public void AnimeCheck()
    {
        AnimeCheckAction?.Invoke();
    }
}
