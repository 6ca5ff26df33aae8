/*
 * Shows a floating combat-result label above a world position. Each ShowInfo or ShowAttackInfo
 * call goes through Setup, which resets alpha and rise, restarts a fade-out and an upward drift,
 * and turns off every child of group. The caller then enables only the icon and texts that result
 * needs. While group is active, Update re-projects the world point, plus offset and the drift so
 * far, to the screen each frame. Start must have run before the first Setup, because Setup relies
 * on the cached canvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class InfoDisplay : MonoBehaviour
{
    public GameObject group;
    public Image hitIcon;
    public Image parryIcon;
    public Image deflectIcon;
    public Image stunIcon;
    public Text damageText;
    public Text criticalText;
    public Text resultText;
    public float moveSpeed = 1;
    public float fadeSpeed = 1;
    public Vector3 position;
    public float offset;

    /// <summary>
    /// Extra height in world units above offset. It grows while StartMove runs and is set back to
    /// zero by each Setup.
    /// </summary>
    private float moveAmount = 0;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Handles are kept so the next Setup can stop the previous fade and drift. Without this, two
    /// coroutines would drive alpha and moveAmount at the same time.
    /// </summary>
    private Coroutine fade = null;
    private Coroutine move = null;

    void Start()
    {
        // Hide the GameObject.
        if (group != null)
        {
            group.SetActive(false);
        }

        // Find the canvas group.
        canvasGroup = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        // If visible, update the position.
        if (group.activeSelf)
        {
            UpdatePosition();
        }
    }

    void UpdatePosition()
    {
        // Add the offset and move amount, then convert world space position to canvas and move the text.
        Vector3 anchor = position;
        // Example: position.y 1, offset 2 and moveAmount 0.5 give an anchor height of 3.5.
        anchor.y += offset + moveAmount;
        Vector3 point = Camera.main.WorldToScreenPoint(anchor);
        transform.position = new Vector3(point.x, point.y, point.z);
    }

    public void Hide()
    {
        // Hide the GameObject.
        if (group != null)
        {
            group.SetActive(false);
        }
    }

    void Setup(Vector3 position)
    {
        // Position the text initially over the character.
        this.position = position;
        UpdatePosition();

        // Reset the move amount.
        moveAmount = 0;

        // Set the alpha.
        canvasGroup.alpha = 1;

        // Update the position to the correct place.
        Update();

        // Cancel running Coroutines.
        CancelCoroutine(fade);
        // CancelCoroutine skips null handles, so on the first Setup, when nothing has been started
        // yet, these calls do nothing.
        CancelCoroutine(move);

        // Start fading out.
        fade = StartCoroutine(Fade.FadeCanvasGroup(canvasGroup, 0, 1 * fadeSpeed));

        // Start moving up.
        move = StartCoroutine(StartMove(1.25f));

        // Switch off the icons first.
        for (int i = 0; i < group.transform.childCount; i++)
        {
            // Every child is switched off, text objects included, so labels from the previous
            // result do not linger. ShowInfo and ShowAttackInfo re-enable only what applies.
            GameObject child = group.transform.GetChild(i).gameObject;
            child.SetActive(false);
        }
    }

    /// <summary>
    /// Plain-text variant that shows only resultText with the given string.
    /// </summary>
    public void ShowInfo(string info, Vector3 position)
    {
        Setup(position);
        resultText.text = info;
        resultText.gameObject.SetActive(true);
        group.SetActive(true);
    }

    /// <summary>
    /// With a null info, nothing inside the switch runs, so the group is shown with all of its
    /// children off.
    /// </summary>
    public void ShowAttackInfo(Player player, ActionInfo info, Vector3 position)
    {
        Setup(position);

        GameObject icon = null;

        if (info != null)
        {
            switch (info.attackResult)
            {
                case AttackResult.Miss:
                    {
                        resultText.text = Localisation.GetString("t.battle.hitinfo.miss");
                        resultText.gameObject.SetActive(true);
                        break;
                    }
                case AttackResult.Hit:
                    {
                        // A parried hit swaps the hit icon for the parry icon. Damage is shown
                        // either way.
                        icon = info.parried ? parryIcon.gameObject : hitIcon.gameObject;
                        damageText.text = info.damage.ToString();
                        damageText.gameObject.SetActive(true);
                        // The critical label is shown only when the hit was critical.
                        criticalText.gameObject.SetActive(info.critical);

                        break;
                    }
                case AttackResult.Deflected:
                    {
                        icon = deflectIcon.gameObject;
                        // A deflected attack always shows 0, whatever info.damage holds.
                        damageText.text = "0";
                        damageText.gameObject.SetActive(true);
                        break;
                    }
                case AttackResult.Stunned:
                    {
                        icon = stunIcon.gameObject;
                        damageText.text = info.damage.ToString();
                        damageText.gameObject.SetActive(true);
                        criticalText.gameObject.SetActive(info.critical);
                        break;
                    }
                case AttackResult.OutOfAction:
                    {
                        // Unlike the other cases, this enables the hit icon directly instead of
                        // assigning icon.
                        hitIcon.gameObject.SetActive(true);
                        damageText.text = info.damage.ToString();
                        damageText.gameObject.SetActive(true);

                        Debug.Log(info.injury);

                        // In normal playback the local player sees only the generic out-of-action
                        // text. Everyone else sees the injury outcome.
                        if (player.IsLocal && BattleController.playbackMode == PlaybackMode.Normal)
                        {
                            // If the local human player, show a generic out of action.
                            resultText.text = Localisation.GetString("t.battle.hitinfo.outofaction");
                            resultText.gameObject.SetActive(true);
                        }
                        else
                        {
                            // An injury value other than these three leaves resultText switched
                            // off.
                            switch (info.injury)
                            {
                                case (BaseResult.Recovered):
                                    {
                                        resultText.text = Localisation.GetString("t.battle.hitinfo.outofaction");
                                        resultText.gameObject.SetActive(true);
                                        break;
                                    }
                                case (BaseResult.Injured):
                                    {
                                        resultText.text = Localisation.GetString("t.battle.hitinfo.injured");
                                        resultText.gameObject.SetActive(true);
                                        break;
                                    }
                                case (BaseResult.Dead):
                                    {
                                        resultText.text = Localisation.GetString("t.battle.hitinfo.dead");
                                        resultText.gameObject.SetActive(true);
                                        break;
                                    }
                            }
                        }

                        break;
                    }
            }
        }

        // Switch on the icon after.
        if (icon != null)
        {
            // The icon is switched on only here, after the child sweep in Setup, which would
            // otherwise have turned it off again.
            icon.SetActive(true);
        }

        // The group is activated last, which is also what makes Update start tracking the
        // position.
        group.SetActive(true);
    }

    /// <summary>
    /// Adds moveSpeed times frame time to moveAmount every frame until duration seconds have
    /// passed. Example: moveSpeed 1 over the 1.25 s passed in by Setup gives a total rise of about
    /// 1.25 units.
    /// </summary>
    private IEnumerator StartMove(float duration)
    {
        float time = 0;
        while (time < duration)
        {
            moveAmount += moveSpeed * Time.deltaTime;
            time += Time.deltaTime;
            yield return null;
        }
    }

    private void CancelCoroutine(Coroutine routine)
    {
        if (routine != null)
        {
            StopCoroutine(routine);
        }
    }
}
