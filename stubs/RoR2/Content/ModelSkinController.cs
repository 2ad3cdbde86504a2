// Stand-in for RoR2's ModelSkinController: the skins of a model, applied to it by index.
using System;
using UnityEngine;

namespace RoR2
{
    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();

        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length)
            {
                return;
            }
            skins[skinIndex].Apply(gameObject);
        }
    }
}
