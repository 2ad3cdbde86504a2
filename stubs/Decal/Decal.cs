// Stand-in for ThreeEyedGames' Decal component: its settings held, nothing projected.
using UnityEngine;

namespace ThreeEyedGames
{
    public class Decal : MonoBehaviour
    {
        public enum DecalRenderMode
        {
            Deferred = 0,
        }

        public DecalRenderMode RenderMode = DecalRenderMode.Deferred;
        public Material Material;
        public bool DrawAlbedo = true;
        public bool DrawNormalAndGloss = true;
        public float Fade = 1f;
    }
}
