/*
 * Lists five reel states numbered 0 to 4 in declaration order, undef last, each described by its
 * own name.
 */
using System.ComponentModel;

namespace SyraTro.Data.Query
{
    enum CurrReelStatus
    {        
        [Description("inProduction")]
        inProduction,
        [Description("waitForComplete")]
        waitForComplete,
        [Description("completed")]
        completed,
        [Description("availableViaDataserver")]
        availableViaDataserver,
        [Description("undef")]
        undef
    }
}
