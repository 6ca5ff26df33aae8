/*
 * Copies an announcement's title and text into the two labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsItem : MonoBehaviour
{
    public Text contentLabel;

    public Text titleLabel;

    public void Init(AnnounceData data)
    {
        titleLabel.text = data.title;
        contentLabel.text = data.text;
    }
}
