/*
 * Switches a tab image among three sprites: setSprite when selected, onSprite while hovered and
 * not selected, and offSprite otherwise. Hover events are ignored while selected, and
 * SetSelected(false) shows offSprite even if the pointer is still over the tab.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveLoadPageTab : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler
{
    [SerializeField]
    private Image tabImage;

    [SerializeField]
    private Button button;

    [Header("スプライト3状態")]
    [SerializeField]
    private Sprite offSprite;

    [SerializeField]
    private Sprite onSprite;

    [SerializeField]
    private Sprite setSprite;

    private bool isSelected;

    public Button Button => button;

    public void SetSelected(bool selected)
    {
        isSelected = selected;
        tabImage.sprite = selected ? setSprite : offSprite;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isSelected)
        {
            return;
        }

        tabImage.sprite = onSprite;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (isSelected)
        {
            return;
        }

        tabImage.sprite = offSprite;
    }
}
