/*
 * A modal dialog with a title, a message and either a Close button or OK and Cancel buttons.
 * ShowDialog instantiates the prefab from Resources, finds the DialogBox among its children and
 * opens it. It can also replace the button captions, disabling their LocalisedText so the custom
 * caption stays. Each button reports a DialogResult to the callback and then plays the DialogClose
 * animation. OnDisable destroys the parent object of this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : MonoBehaviour {

	public Text title;
	public Text message;

	public Button closeButton;
	public Button okButton;
	public Button cancelButton;

	private DialogResultDelegate onDialogResult;

	protected Animator animator;

	public static void ShowDialog(string title, string message, DialogType type=DialogType.Close, DialogResultDelegate callback=null, string okMsg=null, string cancelMsg=null) {
		GameObject dialogObj = (GameObject)Instantiate(Resources.Load("DialogBox"));
		DialogBox dialog = dialogObj.GetComponentInChildren<DialogBox>();
		dialog.Open (title, message, type, callback);
		if(!string.IsNullOrEmpty(okMsg)) {
			Text t = dialog.okButton.GetComponentInChildren<Text>();
			t.text = okMsg;
			LocalisedText lt = dialog.okButton.GetComponentInChildren<LocalisedText>();
			lt.enabled = false;
		}
		if(!string.IsNullOrEmpty(cancelMsg)) {
			Text t = dialog.cancelButton.GetComponentInChildren<Text>();
			t.text = cancelMsg;
			LocalisedText lt = dialog.cancelButton.GetComponentInChildren<LocalisedText>();
			lt.enabled = false;
		}
	}

	private void Awake() {
		animator = GetComponent<Animator>();
	}

	public void Open(string title, string message, DialogType type=DialogType.Close, DialogResultDelegate callback=null) {
		this.title.text = title;
		this.message.text = message;

		onDialogResult = callback;
		// Close hides OK and Cancel, and OkCancel hides Close; any other type leaves the buttons
		// as they are in the prefab.
		switch (type) {
			case DialogType.Close: {
				okButton.gameObject.SetActive(false);
				cancelButton.gameObject.SetActive(false);
				break;
			}
			case DialogType.OkCancel: {
				closeButton.gameObject.SetActive(false);
				break;
			}
		}
	}

	private void Start() {
	}

	private void Update() {
	}

	public virtual void Close() {
		if(onDialogResult!=null) {
			onDialogResult(DialogResult.None);
		}
		// The callback runs before the close animation starts, so it sees the dialog still open.
		animator.Play("DialogClose");
	}

	public void OK() {
		if(onDialogResult!=null) {
			onDialogResult(DialogResult.Ok);
		}
		animator.Play("DialogClose");
	}

	public void Cancel() {
		if(onDialogResult!=null) {
			onDialogResult(DialogResult.Cancel);
		}
		animator.Play("DialogClose");
	}

	public virtual void OnDisable() {
		Destroy(transform.parent.gameObject);		
	}
}
