/*
 * Shows an item's localised name and info lines in a panel, and passes the item's index back
 * through a callback when Use is pressed. Show stores the index and callback, rebuilds one text
 * object per info line, resets the scrollbar and runs the fade's Show only if the panel isn't
 * fully visible. Use and Close both go through Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class PouchInfoPanel : MonoBehaviour {

    public Text title;
    public Button useButton;
    public Button closeButton;

    public GameObject textPrefab;
    public GameObject lineGroup;

    public Scrollbar scroll;

    private CanvasGroup canvas;
    private FadeAnim fade;

    private int index;
    private UnityAction<int> callback;

    private List<GameObject> lines;

    /// <summary>
    /// The panel starts invisible and click-through, and the list must exist before ClearText runs.
    /// </summary>
    void Awake() {
        canvas = GetComponent<CanvasGroup>();
        canvas.alpha = 0.0f;
        canvas.blocksRaycasts = false;

        fade = GetComponent<FadeAnim>();
        lines = new List<GameObject>();
    }

    void Start() {
        useButton.onClick.AddListener(UseItem);
        closeButton.onClick.AddListener(Close);
    }

    public void Show(int index, ItemData item, UnityAction<int> callback) {
        this.index = index;
        this.callback = callback;

        title.text = Localisation.GetString("t.item.name." + item.name);

        // Destroys the last item's lines so repeated Show calls don't stack text.
        ClearText();

        foreach(string line in item.info) {
            GameObject txt = Instantiate(textPrefab);
            txt.SetActive(true);

            Text txtText = txt.GetComponent<Text>();
            txtText.text = Localisation.GetString(line);
            // Passing false keeps the prefab's local layout rather than its world position.
            txtText.transform.SetParent(lineGroup.transform, false);

            lines.Add(txt);
        }

        // Resets the scroll position for each new item.
        scroll.value = 1.0f;

        if (canvas.alpha != 1.0f) {
            fade.Show();
        }
    }

    void ClearText() {
        foreach(GameObject line in lines) {
            Destroy(line);
        }
        lines.Clear();
    }

    public void Hide() {
        if(canvas.alpha != 0.0f) {
            fade.Hide();
        }
    }

    public void UseItem() {
        // The callback may be null, and the panel still hides either way.
        if(callback != null) {
            callback(index);
        }
        Hide();
    }

    public void Close() {
        Hide();
    }
}
