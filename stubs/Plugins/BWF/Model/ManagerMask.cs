// Stand-in for Crosstales.BWF.Model.ManagerMask (bad word filter plugin; the real plugin is not available here).
using System;

namespace Crosstales.BWF.Model
{
    /// <summary>
    /// Which checks to run.
    /// </summary>
    [Flags]
    public enum ManagerMask
    {
        None = 0,
        BadWord = 1,
        Domain = 2,
        Capitalization = 4,
        Punctuation = 8,
        All = BadWord | Domain | Capitalization | Punctuation
    }
}
