// Stand-in for RoR2's ChildLocator (global namespace, as in the game): named transforms of a model.
using System;
using UnityEngine;

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    [SerializeField]
    private NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

    public int FindChildIndex(string childName)
    {
        for (int i = 0; transformPairs != null && i < transformPairs.Length; i++)
        {
            if (transformPairs[i].name == childName)
            {
                return i;
            }
        }
        return -1;
    }

    public Transform FindChild(int childIndex)
    {
        return transformPairs != null && childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
    }

    public Transform FindChild(string childName)
    {
        return FindChild(FindChildIndex(childName));
    }
}
