/*
 * Marker at the end of a move path. It shows the run or walk sprite and, when showShield is true,
 * a cover shield, asking BattleController to show the "cover" hint each time the shield is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveIndicator : MonoBehaviour
{
    public Sprite moveSprite;
    public Sprite runSprite;
    public Image moveImage;
    public GameObject shieldIcon;

    void Awake()
    {
        moveImage.sprite = moveSprite;
    }

    public void Init(bool run, bool showShield)
    {
        moveImage.sprite = run ? runSprite : moveSprite;
        shieldIcon.SetActive(showShield);
        if (showShield)
        {
            BattleController.ShowHint("cover");
        }
    }
}
