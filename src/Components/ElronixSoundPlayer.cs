/*
 * Plays prefixed Wwise sound events, either on the owning object, as a random pick from a list, or
 * at a world position through a short-lived emitter object.
 */
using RoR2;
using UnityEngine;

namespace DordaRio.Components
{
    public sealed class ElronixSoundPlayer : MonoBehaviour
    {
        public void Play(string clipName, float volume = 0.85f, float maxDistance = 26f,
                float pitchMin = 0.94f, float pitchMax = 1.06f)
        {
            // A null or empty name plays nothing.
            if (string.IsNullOrEmpty(clipName)) return;
            // Event names are prefixed, so "Slash" posts "Play_Elronix_Slash".
            Util.PlaySound("Play_Elronix_" + clipName, gameObject);
        }

        public void PlayRandom(string[] clipNames, float volume = 0.85f, float maxDistance = 26f,
                float pitchMin = 0.94f, float pitchMax = 1.06f)
        {
            if (clipNames == null || clipNames.Length == 0) return;
            // The integer overload of Random.Range excludes its upper bound, so any index from 0
            // to Length-1 can be chosen.
            Play(clipNames[Random.Range(0, clipNames.Length)], volume, maxDistance, pitchMin, pitchMax);
        }

        public static void PlayAtPosition(string clipName, Vector3 pos, float volume = 0.9f,
                float maxDistance = 42f, float pitchMin = 0.94f, float pitchMax = 1.06f)
        {
            if (string.IsNullOrEmpty(clipName)) return;
            // A temporary GameObject placed at the position acts as the sound emitter. It is
            // destroyed after 3.5 s.
            GameObject go = new GameObject("ElronixWwisePos_" + clipName);
            go.transform.position = pos;
            Util.PlaySound("Play_Elronix_" + clipName, go);
            Object.Destroy(go, 3.5f);
        }
    }
}
