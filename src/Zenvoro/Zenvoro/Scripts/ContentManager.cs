/*
 * Combinable project event flags with values 2, 4 and 8; None is zero.
 */
using System;

namespace Zenvoro
{
    [Flags]
    public enum ProjectEventType {
        None = 0,
        Reset =  (1 << 1),
        PreBuild = (1 << 2),
        PostBuild = (1 << 3)
    }
}
