// Stand-in for Unity's Mesh, BoneWeight and Bounds (UnityEngine): holds the geometry, computes normals and bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
    }

    /// <summary>
    /// Only center and size are held, as plain fields. Unity's Bounds also offers extents, min,
    /// max, Contains and Encapsulate.
    /// </summary>
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private BoneWeight[] _boneWeights = new BoneWeight[0];
        private Matrix4x4[] _bindposes = new Matrix4x4[0];
        /// <summary>
        /// The list always holds exactly one submesh here, because there is no SetTriangles or
        /// subMeshCount as in Unity.
        /// </summary>
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; set; }

        public int vertexCount => _vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = Copy(value);
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            set => _normals = Copy(value);
        }

        public Vector2[] uv
        {
            get => (Vector2[])_uv.Clone();
            set => _uv = Copy(value);
        }

        public BoneWeight[] boneWeights
        {
            get => (BoneWeight[])_boneWeights.Clone();
            set => _boneWeights = Copy(value);
        }

        public Matrix4x4[] bindposes
        {
            get => (Matrix4x4[])_bindposes.Clone();
            set => _bindposes = Copy(value);
        }

        // All submeshes' triangles in order; setting it leaves one submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] sub in _subMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                // For index counts that are not a multiple of 3, or indices outside the vertex
                // range, this stub throws ArgumentException. Unity instead logs an error and does
                // not apply the triangles.
                CheckIndices(value);
                _subMeshes = new List<int[]> { Copy(value) };
            }
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _boneWeights = new BoneWeight[0];
            _subMeshes = new List<int[]> { new int[0] };
            bounds = default;
        }

        // Each vertex gets the normalized sum of the (area-weighted) normals of the triangles using it.
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = _vertices[tris[i]], b = _vertices[tris[i + 1]], c = _vertices[tris[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                sums[tris[i]] += n;
                sums[tris[i + 1]] += n;
                sums[tris[i + 2]] += n;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            _normals = sums;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        private void CheckIndices(int[] indices)
        {
            if (indices != null && indices.Length % 3 != 0)
            {
                throw new ArgumentException("Mesh.triangles: the number of indices must be a multiple of 3.");
            }
            foreach (int index in indices ?? new int[0])
            {
                if (index < 0 || index >= _vertices.Length)
                {
                    throw new ArgumentException($"Mesh.triangles: index {index} is out of bounds ({_vertices.Length} vertices).");
                }
            }
        }

        private static T[] Copy<T>(T[] values) => values == null ? new T[0] : (T[])values.Clone();
    }
}
