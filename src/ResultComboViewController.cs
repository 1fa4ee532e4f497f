/*
 * Fills a result row's texts from either a combo result or a title result, writing each field only
 * if its reference is assigned. For a title, the count text and the object beside it are hidden,
 * so only the name and score show.
 */
using UnityEngine;
using TMPro;

public class ResultComboViewController : MonoBehaviour
{

    [SerializeField] private TextMeshProUGUI comboName;
    [SerializeField] private GameObject coountX;
    [SerializeField] private TextMeshProUGUI count;
    [SerializeField] private TextMeshProUGUI score;

    public void SetData(ComboResult result)
    {
        if (comboName != null)
        {
            comboName.text = result.comboData.comboName;
        }
        if (count != null)
        {
            count.text = result.completionCount.ToString();
        }
        if (score != null)
        {
            score.text = result.TotalScore.ToString();
        }
    }
    
    /// <summary>
    /// Nothing in SetData reactivates what this hides, so a row used for a title keeps its count
    /// hidden.
    /// </summary>
    public void SetTitleData(TitleResult result)
    {
        if (comboName != null)
        {
            comboName.text = result.TitleName;
        }
        if (coountX != null)
        {
            coountX.SetActive(false);
        }
        if (count != null)
        {
            count.gameObject.SetActive(false);
        }
        if (score != null)
        {
            score.text = result.Score.ToString();
        }
    }
}
