// Stand-in for Assets.SimpleAndroidNotifications.NotificationIcon (Android notifications plugin; the real plugin is not available here).
namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon
    {
        Bell,
        Clock,
        Event,
        Heart,
        Message,
        Star
    }
}
