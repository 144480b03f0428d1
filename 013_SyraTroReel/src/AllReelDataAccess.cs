using System.Collections.Generic;

namespace SyraTro.Reel
{
    /// <summary>
    /// Reel data keyed by string, which ReelIds returns as reel IDs.
    /// </summary>
    public class AllReelDataAccess : Dictionary<string, ReelDefData>
    {
        // Holds all relevant data concerning Reels.
        public AllReelDataAccess()
        {
        }
    }
}
