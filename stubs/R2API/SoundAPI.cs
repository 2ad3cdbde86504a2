// Stand-in for R2API's SoundAPI: Wwise sound banks are only recorded.
using System.Collections.Generic;

namespace R2API
{
    public static class SoundAPI
    {
        public static class SoundBanks
        {
            // Stand-in only: the bank paths added, in order.
            public static readonly List<string> Paths = new List<string>();

            // Returns the bank's id (its 1-based place in Paths).
            public static uint Add(string path)
            {
                Paths.Add(path);
                return (uint)Paths.Count;
            }
        }
    }
}
