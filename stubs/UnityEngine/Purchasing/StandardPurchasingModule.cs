// Stand-in for UnityEngine.Purchasing.StandardPurchasingModule (the store is not available here).
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The default store module; here it stands for the billing stand-in.
    /// </summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule s_Instance;

        StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            if (s_Instance == null)
            {
                s_Instance = new StandardPurchasingModule();
            }
            return s_Instance;
        }
    }
}
