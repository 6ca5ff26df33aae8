// Stand-in for MNDialogResult (native pop-up plugin; the real plugin is not available here).
public enum MNDialogResult
{
    RATED,
    REMIND,
    DECLINED
}
