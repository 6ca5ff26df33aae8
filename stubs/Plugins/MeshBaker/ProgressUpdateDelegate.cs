// Stand-in for DigitalOpus.MB.Core.ProgressUpdateDelegate (Mesh Baker plugin; the real plugin is not available here).
namespace DigitalOpus.MB.Core
{
    public delegate void ProgressUpdateDelegate(string msg, float progress);
}
