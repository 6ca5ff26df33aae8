/*
 * Shows a username dialog: the outer panel fades in on creation, OpenDialog fades in the input box
 * and stores a close callback, and Confirm stores a trimmed, non-empty name as the player id and
 * saves. Disabling it destroys the whole instantiated prefab.
 */
using UnityEngine;

using UnityEngine.UI;

public class LoginDialog : MonoBehaviour {

    private System.Action onCloseDialog;

    public InputField textInput;
    public FadeAnim boxAnim;

    private FadeAnim anim;

    public static LoginDialog Show()
    {
        GameObject uiPanel = Instantiate((GameObject)Resources.Load("LoginDialog"));
        // The component sits below the prefab root, which OnDisable destroys.
        return uiPanel.GetComponentInChildren<LoginDialog>();
    }

    void Awake()
    {
        anim = GetComponent<FadeAnim>();
        anim.Show();
    }

    public void OpenDialog(System.Action callback)
    {
        boxAnim.Show();
        onCloseDialog = callback;
    }

    public void CloseDialog()
    {
        if (onCloseDialog != null)
        {
            onCloseDialog();
        }
        boxAnim.Hide();
    }

    public void Close()
    {
        anim.Hide();
    }

    public void Confirm()
    {
        // Input is ignored until the box has fully faded in.
        if (boxAnim.GetComponent<CanvasGroup>().alpha == 1)
        {
            string username = textInput.text.Trim();

            if (string.IsNullOrEmpty(username))
            {
                DialogBox.ShowDialog("Error", "Please enter a username", DialogType.Close, null, null);
            }
            else
            {
                PlayerData playerData = GameController.GetPlayerData();
                playerData.id = username;
                GameController.Instance.Save();
            }

            CloseDialog();
        }
    }

    public void OnDisable()
    {
        Destroy(transform.parent.gameObject);
    }
}
