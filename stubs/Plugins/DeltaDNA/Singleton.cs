// Stand-in for DeltaDNA.Singleton<T> (DeltaDNA analytics SDK; the real SDK is not available here).
namespace DeltaDNA
{
    /// <summary>
    /// One instance per run, made on first use.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new T();
                }
                return instance;
            }
        }
    }
}
