// Stand-in for RoR2's Language: token to display text (filled by LanguageAPI.Add).
using System.Collections.Generic;

namespace RoR2
{
    public class Language
    {
        private static readonly Dictionary<string, string> _strings = new Dictionary<string, string>();

        // The text for the token, or the token itself when it has none (as the game shows missing tokens).
        public static string GetString(string token)
        {
            if (token == null)
            {
                return "";
            }
            return _strings.TryGetValue(token, out string text) ? text : token;
        }

        // Stand-in only: what LanguageAPI.Add stores.
        internal static void SetString(string token, string text)
        {
            _strings[token] = text;
        }
    }
}
