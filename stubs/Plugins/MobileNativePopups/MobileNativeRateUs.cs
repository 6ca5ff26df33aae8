// Stand-in for MobileNativeRateUs (native "rate this app" pop-up plugin; the real plugin is not available here). Shows the dialog in the log.
using System;

/// <summary>
/// The rate dialog's texts and store links; Start shows them in the log, and OnComplete is never raised.
/// </summary>
public class MobileNativeRateUs
{
    public string title;
    public string message;
    public string yes;
    public string later;
    public string no;
    public string url;
    public string appleId;

    public Action<MNDialogResult> OnComplete = delegate { };

    public MobileNativeRateUs(string title, string message, string yes, string later, string no)
    {
        this.title = title;
        this.message = message;
        this.yes = yes;
        this.later = later;
        this.no = no;
    }

    public void SetAndroidAppUrl(string url)
    {
        this.url = url;
    }

    public void SetAppleId(string appleId)
    {
        this.appleId = appleId;
    }

    public void Start()
    {
        UnityEngine.Debug.Log("rate dialog: " + title + " " + message + " [" + yes + "] [" + later + "] [" + no + "]");
    }
}
