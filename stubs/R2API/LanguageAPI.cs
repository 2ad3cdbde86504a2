// Stand-in for R2API's LanguageAPI: adds token texts to RoR2.Language.
using RoR2;

namespace R2API
{
    public static class LanguageAPI
    {
        public static void Add(string key, string value)
        {
            if (key != null)
            {
                Language.SetString(key, value ?? "");
            }
        }
    }
}
