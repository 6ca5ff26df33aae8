/*
 * Runs a circular action menu. Callers queue buttons with AddButton or AddItemButton into
 * newButtons. Show then slides the current buttons to the centre, destroys them, swaps in the
 * queued ones sorted by action, and slides each out to its slot in turn. Hide slides everything
 * in, destroys it and deactivates the Skip and Cancel buttons. The animating flag stays set for
 * the whole of either routine, and the menu's and buttons' click handlers ignore input while it is
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadialMenu : MonoBehaviour
{
    public GameObject group;

    public GameObject skipButtonPrefab;

    public GameObject cancelButtonPrefab;

    public GameObject characterDisplayPrefab;

    public RadialButton buttonPrefab;

    public RadialItemButton itemButtonPrefab;

    /// <summary>
    /// Number of evenly spaced slots when fixedSegment is true; otherwise the slot count equals the
    /// number of buttons shown.
    /// </summary>
    public float segmentCount = 8f;

    public bool fixedSegment = true;

    /// <summary>
    /// Turns the whole layout by this many slots; a positive value moves the first slot clockwise.
    /// </summary>
    public int buttonOffset;

    public float radius = 100f;

    /// <summary>
    /// Set from code, not the Inspector; OnCancel and OnSkip run these only while no animation is
    /// running.
    /// </summary>
    [NonSerialized]
    public UnityEngine.Events.UnityAction cancelAction;

    [NonSerialized]
    public UnityEngine.Events.UnityAction skipAction;

    /// <summary>
    /// Buttons now laid out on the circle.
    /// </summary>
    private List<RadialButton> buttons = new List<RadialButton>();

    /// <summary>
    /// Buttons added since the last Show; they wait here until ShowRoutine moves them into buttons.
    /// </summary>
    private List<RadialButton> newButtons = new List<RadialButton>();

    /// <summary>
    /// Skip and Cancel objects indexed by (int)RadialButtons; the array is created in Start, so
    /// ButtonSetActive needs Start to have run.
    /// </summary>
    private GameObject[] mainButtons;

    private bool animating;

    public bool Animating => animating;

    public CharacterDisplay GetCharacterDisplay()
    {
        return GetComponentInChildren<CharacterDisplay>();
    }

    private void Start()
    {
        mainButtons = new GameObject[2];
        // Both are created hidden; callers show them with ButtonSetActive.
        SetupButton(RadialButtons.Skip, skipButtonPrefab, OnSkip);
        SetupButton(RadialButtons.Cancel, cancelButtonPrefab, OnCancel);
        GameObject display = UnityEngine.Object.Instantiate(characterDisplayPrefab);
        display.transform.SetParent(transform, false);
    }

    private void SetupButton(RadialButtons type, GameObject prefab, UnityEngine.Events.UnityAction call)
    {
        GameObject button = UnityEngine.Object.Instantiate(prefab);
        button.transform.SetParent(transform, false);
        button.SetActive(false);
        button.GetComponent<Button>().onClick.AddListener(call);
        mainButtons[(int)type] = button;
    }

    private void OnCancel()
    {
        if (!animating && cancelAction != null)
        {
            cancelAction();
        }
    }

    private void OnSkip()
    {
        if (!animating && skipAction != null)
        {
            skipAction();
        }
    }

    public void ButtonSetActive(RadialButtons type, bool value)
    {
        if (mainButtons[(int)type])
        {
            mainButtons[(int)type].SetActive(value);
        }
    }

    /// <summary>
    /// Both lists are searched so a flash reaches a button whether or not Show has moved it yet;
    /// each button needs an Animator with a Flash trigger.
    /// </summary>
    public void ButtonFlash(RadialActions type)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i].Action == type)
            {
                Animator animator = buttons[i].GetComponent<Animator>();
                animator.SetTrigger("Flash");
            }
        }
        for (int j = 0; j < newButtons.Count; j++)
        {
            if (newButtons[j].Action == type)
            {
                Animator animator = newButtons[j].GetComponent<Animator>();
                animator.SetTrigger("Flash");
            }
        }
    }

    /// <summary>
    /// The transform parameter shadows the component's own transform.
    /// </summary>
    private IEnumerator SlideRoutine(Transform transform, Vector3 start, Vector3 end, float duration)
    {
        for (float t = 0f; t < 1f; t += Time.deltaTime / duration)
        {
            float x = Mathf.Lerp(start.x, end.x, t);
            float y = Mathf.Lerp(start.y, end.y, t);
            float z = Mathf.Lerp(start.z, end.z, t);
            // The button may be destroyed mid-slide, and Unity's bool test on a destroyed object
            // ends the slide quietly.
            if (!transform)
            {
                yield break;
            }
            transform.localPosition = new Vector3(x, y, z);
            yield return null;
        }
        // The loop ends with t just under 1, so end is set exactly.
        if (transform)
        {
            transform.localPosition = end;
        }
    }

    private IEnumerator ShowButtons()
    {
        // With fixedSegment on and segmentCount 8, slots are 45 degrees apart; buttonOffset 1 then
        // gives an offset of -45 degrees.
        float slice = fixedSegment ? segmentCount : buttons.Count;
        float offset = -(6.28318548f / slice) * buttonOffset;
        for (int i = 0; i < buttons.Count; i++)
        {
            Transform child = buttons[i].transform;
            RectTransform rect = child.GetComponent<RectTransform>();
            // theta 0 gives (0, 1), straight up, and x = -sin makes rising i go counterclockwise.
            // E.g. slice 8, offset 0, i 2: theta is a quarter turn and the position is (-1, 0),
            // left of centre.
            float theta = offset + 6.28318548f / slice * i;
            float xPos = -Mathf.Sin(theta);
            float yPos = Mathf.Cos(theta);
            // The radius shrinks by half the button width to keep the button inside radius.
            // Yielding the nested slide sends buttons out one after another, 0.1 s each.
            yield return SlideRoutine(child, child.localPosition, new Vector3(xPos, yPos, 0f) * (radius - rect.sizeDelta.x * 0.5f), 0.1f);
        }
    }

    /// <summary>
    /// All slides start at once, then it waits 0.1 s per button; with 5 buttons that is 0.5 s, and
    /// with none there is no wait.
    /// </summary>
    private IEnumerator HideButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            Transform child = buttons[i].transform;
            StartCoroutine(SlideRoutine(child, child.localPosition, Vector3.zero, 0.1f));
        }
        yield return new WaitForSeconds(buttons.Count * 0.1f);
    }

    public void AddButton(RadialActions action, UnityEngine.Events.UnityAction callback)
    {
        // Only queued; it shows on the circle after the next Show.
        RadialButton radialButton = UnityEngine.Object.Instantiate(buttonPrefab);
        radialButton.Init(this, action, callback);
        newButtons.Add(radialButton);
        radialButton.transform.SetParent(group.transform, false);
    }

    public void AddItemButton(int index, Sprite img, UnityEngine.Events.UnityAction<int> callback)
    {
        RadialItemButton radialItemButton = UnityEngine.Object.Instantiate(itemButtonPrefab);
        radialItemButton.Init(this, index, img, callback);
        newButtons.Add(radialItemButton);
        radialItemButton.transform.SetParent(group.transform, false);
    }

    public void Show()
    {
        StartCoroutine(ShowRoutine());
    }

    public void Hide()
    {
        StartCoroutine(HideRoutine());
    }

    private IEnumerator HideRoutine()
    {
        animating = true;
        // newButtons is left alone, so buttons queued before a Hide still appear at the next Show.
        yield return HideButtons();
        for (int i = 0; i < buttons.Count; i++)
        {
            UnityEngine.Object.Destroy(buttons[i].gameObject);
        }
        buttons.Clear();
        for (int j = 0; j < mainButtons.Length; j++)
        {
            ButtonSetActive((RadialButtons)j, value: false);
        }
        animating = false;
    }

    private IEnumerator ShowRoutine()
    {
        animating = true;
        // Clearing the old set first means a second Show replaces the buttons rather than adding
        // to them.
        yield return HideButtons();
        for (int i = 0; i < buttons.Count; i++)
        {
            UnityEngine.Object.Destroy(buttons[i].gameObject);
        }
        buttons.Clear();
        buttons.AddRange(newButtons);
        // The lowest RadialActions value takes slot 0. List.Sort is unstable, so equal actions,
        // such as several Pouch buttons, can come out in any order.
        buttons.Sort((RadialButton a, RadialButton b) => a.Action.CompareTo(b.Action));
        newButtons.Clear();
        yield return ShowButtons();
        animating = false;
    }

    public void EnableButton(RadialActions type, bool value)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            if (buttons[i].Action == type)
            {
                buttons[i].Enable(value);
            }
        }
        for (int j = 0; j < newButtons.Count; j++)
        {
            if (newButtons[j].Action == type)
            {
                newButtons[j].Enable(value);
            }
        }
    }

    public void EnableButtons(bool value)
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].Enable(value);
        }
        for (int j = 0; j < newButtons.Count; j++)
        {
            newButtons[j].Enable(value);
        }
    }
}
