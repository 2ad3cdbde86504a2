// Stand-in for R2API's SoundAPI: Wwise sound banks are only recorded.
namespace R2API
{
    public static class SoundAPI
    {
        public static class SoundBanks
        {
            private static uint _count;

            // Returns the bank's id (the count of banks added so far).
            public static uint Add(string path)
            {
                return ++_count;
            }
        }
    }
}
