// Stand-in for DeltaDNA.Settings (DeltaDNA analytics SDK; the real SDK is not available here).
namespace DeltaDNA
{
    public class Settings
    {
        public bool DebugMode { get; set; }
    }
}
