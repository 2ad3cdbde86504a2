/*
 * Plain data holders for a skinned model: bones with a parent index, local transform, bind pose
 * and relative path; submeshes as index arrays tagged with a material; sampled pose clips holding
 * per-frame position, rotation and scale arrays; and built meshes paired with a material tag.
 */
using UnityEngine;

namespace DordaRio.Assets
{
    public sealed class ElronixBoneDef
    {
        public string Name;
        public int    ParentIndex;
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;
        public Vector3 LocalScale;
        public Matrix4x4 BindPose;
        public string RelativePath;
    }

    public sealed class ElronixSubmeshDef
    {
        public string Name;
        public string MaterialTag;
        public int[]  Indices;
    }

    public sealed class ElronixPoseClip
    {
        public string       Name;
        public float        Duration;
        public bool         Loop;
        public int          FrameCount;
        public int          BoneCount;
        public Vector3[]    Pos;
        public Quaternion[] Rot;
        public Vector3[]    Scale;
    }

    public sealed class ElronixMeshPart
    {
        public string MaterialTag;
        public Mesh   Mesh;
    }
}
