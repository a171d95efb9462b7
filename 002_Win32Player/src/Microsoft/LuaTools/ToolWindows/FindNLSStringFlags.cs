using System;

namespace Microsoft.LuaTools.ToolWindows {
    /// <summary>
    /// The dwFindNLSStringFlags of kernel32 FindNLSStringEx, with their Win32 values.
    /// </summary>
    [Flags]
    public enum FindNLSStringFlags {
        NORM_IGNORECASE = 0x00000001,
        NORM_IGNORENONSPACE = 0x00000002,
        FIND_FROMSTART = 0x00400000
    }
}
