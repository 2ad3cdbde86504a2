/*
 * Loads a zipped asset pack into static lookup tables: bones with bind poses, pose clips, textures
 * and icon sprites, materials on the game's standard shader, and meshes. Meshes are sorted by file
 * name into skinned per-sub parts or single static meshes. Load clears every table and then reads
 * the entries in a fixed order, because later readers use earlier results: clips take their bone
 * count from Bones, materials look up Textures, and skinned meshes copy the bind poses. Text
 * entries all pass through ReadLines, so each reader indexes fields separated by whitespace, and
 * numbers are parsed with the invariant culture. A malformed or short line throws out of Load and
 * leaves the tables partly filled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace DordaRio.Assets
{
    /// <summary>
    /// Reads ElronixAssets.zpak, a zip of plain text files (skeleton, clips, meshes, materials) and
    /// PNG textures. Load must run before anything builds the survivor; the members stay empty until
    /// then.
    /// </summary>
    public static class ElronixAssetPack
    {
        /// <summary>
        /// Bones are kept in file order. A bone's ParentIndex, a clip's per-frame bone slots and
        /// the bone indices in mesh weights all count positions in this list.
        /// </summary>
        public static readonly List<ElronixBoneDef> Bones = new List<ElronixBoneDef>();
        /// <summary>
        /// Clips are keyed by the entry's file name without its extension, so clips/run.txt is
        /// stored as run. A later entry with the same name replaces the earlier one.
        /// </summary>
        public static readonly Dictionary<string, ElronixPoseClip> PoseClips = new Dictionary<string, ElronixPoseClip>();
        public static readonly Dictionary<string, Texture2D> Textures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Holds only textures named icon_*, and each sprite shares its Texture2D with Textures.
        /// </summary>
        public static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
        public static readonly Dictionary<string, Material> Materials = new Dictionary<string, Material>();
        /// <summary>
        /// Holds one skinned mesh per sub line of meshes/elronix, in file order. SergeantPartMeshes
        /// does the same for meshes/sergeant.
        /// </summary>
        public static readonly List<ElronixMeshPart> ElronixPartMeshes = new List<ElronixMeshPart>();
        public static readonly List<ElronixMeshPart> SergeantPartMeshes = new List<ElronixMeshPart>();
        /// <summary>
        /// These are static meshes with all their subs merged. Each stays null until a matching
        /// meshes/ entry is read.
        /// </summary>
        public static Mesh PillarMesh { get; private set; }
        public static Mesh RockMesh { get; private set; }
        // The two optional Sergeant props stay null when the pack has no mesh for them.
        public static Mesh SergeantFeathersMesh { get; private set; }
        public static Mesh SergeantWeaponMesh { get; private set; }

        /// <summary>
        /// Holds the raw lists of one mesh file. Vertices, Normals, Uvs and Weights line up by
        /// position only, so BuildMesh uses Normals and Uvs only when their counts equal the vertex
        /// count.
        /// </summary>
        private sealed class MeshData
        {
            public readonly List<Vector3> Vertices = new List<Vector3>();
            public readonly List<Vector3> Normals = new List<Vector3>();
            public readonly List<Vector2> Uvs = new List<Vector2>();
            public readonly List<BoneWeight> Weights = new List<BoneWeight>();
            public readonly List<ElronixSubmeshDef> Subs = new List<ElronixSubmeshDef>();
        }

        /// <summary>
        /// The tables are cleared before the file is opened, so a missing path or a file that is
        /// not a zip throws and leaves everything empty.
        /// </summary>
        public static void Load(string path)
        {
            // A second Load replaces everything, so nothing from an earlier pack lingers.
            Bones.Clear(); PoseClips.Clear(); Textures.Clear(); Sprites.Clear(); Materials.Clear();
            ElronixPartMeshes.Clear(); SergeantPartMeshes.Clear();
            PillarMesh = RockMesh = SergeantFeathersMesh = SergeantWeaponMesh = null;

            using (var zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            {
                // The skeleton comes first (clips and skinned meshes are sized by it), and
                // textures before materials, whatever order the zip holds them in.
                var skeleton = zip.GetEntry("skeleton.txt");
                // Without skeleton.txt, Bones stays empty. Clips then get BoneCount 0 and no frame
                // data, and skinned parts get no bind poses.
                if (skeleton != null) ReadSkeleton(ReadLines(skeleton));

                // Name is only the last path segment, so textures/ui/icon_a.png is stored as
                // icon_a. The suffix match is case-sensitive, so a .PNG file is skipped.
                foreach (var entry in zip.Entries)
                    if (entry.FullName.StartsWith("textures/") && entry.Name.EndsWith(".png")) ReadTexture(entry);

                var materials = zip.GetEntry("materials.txt");
                if (materials != null) ReadMaterials(ReadLines(materials));

                foreach (var entry in zip.Entries)
                {
                    var name = Path.GetFileNameWithoutExtension(entry.Name);
                    // Entries outside clips/ and meshes/ are skipped. Mesh files whose names
                    // StoreMesh does not know are parsed and then dropped.
                    if (entry.FullName.StartsWith("clips/")) PoseClips[name] = ReadClip(name, ReadLines(entry));
                    else if (entry.FullName.StartsWith("meshes/")) StoreMesh(name, ReadMesh(ReadLines(entry)));
                }
            }
        }

        private static void ReadTexture(ZipArchiveEntry entry)
        {
            var name = Path.GetFileNameWithoutExtension(entry.Name);
            var bytes = new MemoryStream();
            using (var s = entry.Open()) s.CopyTo(bytes);
            // LoadImage resizes the texture to the PNG's own size, so the 2x2 size only serves to
            // create it.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            tex.LoadImage(bytes.ToArray());
            tex.name = name;
            Textures[name] = tex;
            if (!name.StartsWith("icon_")) return;
            var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            Sprites[name] = sprite;
        }

        /// <summary>
        /// A line is treated as a comment only when its first field starts with #. A # later in a
        /// line stays as a field: "v 1 2 3 # tip" gives v,1,2,3,#,tip, and the readers ignore
        /// fields past the ones they index.
        /// </summary>
        private static List<string[]> ReadLines(ZipArchiveEntry entry)
        {
            var lines = new List<string[]>();
            using (var reader = new StreamReader(entry.Open()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length > 0 && !fields[0].StartsWith("#")) lines.Add(fields);
                }
            }
            return lines;
        }

        /// <summary>
        /// Parsing with the invariant culture reads "0.5" the same under any system locale. A bad
        /// number throws FormatException out of Load.
        /// </summary>
        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static int I(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        /// <summary>
        /// Reads three consecutive fields from index at, so V3(f, 2) takes f[2], f[3] and f[4].
        /// </summary>
        private static Vector3 V3(string[] f, int at) => new Vector3(F(f[at]), F(f[at + 1]), F(f[at + 2]));

        private static void ReadSkeleton(List<string[]> lines)
        {
            // Rest matrices relative to the model root, built parent first, give the bind poses.
            var rest = new List<Matrix4x4>();
            // Each line holds a name, a parent index, position x y z, rotation x y z w and scale x
            // y z.
            foreach (var f in lines)
            {
                var bone = new ElronixBoneDef
                {
                    Name = f[0],
                    ParentIndex = I(f[1]),
                    LocalPosition = V3(f, 2),
                    LocalRotation = new Quaternion(F(f[5]), F(f[6]), F(f[7]), F(f[8])),
                    LocalScale = V3(f, 9)
                };
                // Same rule as the model builder: only an earlier bone can be a parent.
                bool hasParent = bone.ParentIndex >= 0 && bone.ParentIndex < Bones.Count;
                var local = Matrix4x4.TRS(bone.LocalPosition, bone.LocalRotation, bone.LocalScale);
                // Chaining the parent's model matrix puts each bone in model-root space. A parent
                // at (0,1,0) with a child at local (0,0.5,0), both unrotated and at unit scale,
                // places the child at (0,1.5,0).
                var model = hasParent ? rest[bone.ParentIndex] * local : local;
                // Joins bone names from the top down, as in root/spine/head. A bone with no valid
                // parent starts a new path with only its own name.
                bone.RelativePath = hasParent ? Bones[bone.ParentIndex].RelativePath + "/" + bone.Name : bone.Name;
                // The bind pose is the inverse of the rest matrix, so in the example above the
                // child's bind pose moves points by (0,-1.5,0).
                bone.BindPose = model.inverse;
                rest.Add(model);
                Bones.Add(bone);
            }
        }

        private static ElronixPoseClip ReadClip(string name, List<string[]> lines)
        {
            int boneCount = Bones.Count;
            // The header line holds the duration, a loop flag (only "1" means looping) and the
            // frame count. The bone count comes from Bones rather than the file, so the skeleton
            // must be read first.
            int frameCount = I(lines[0][2]);
            var clip = new ElronixPoseClip
            {
                Name = name,
                Duration = F(lines[0][0]),
                Loop = lines[0][1] == "1",
                FrameCount = frameCount,
                BoneCount = boneCount,
                Pos = new Vector3[frameCount * boneCount],
                Rot = new Quaternion[frameCount * boneCount],
                Scale = new Vector3[frameCount * boneCount]
            };
            // Frame-major: all bones of frame 0, then frame 1, as the animator indexes them.
            for (int i = 0; i < frameCount * boneCount; i++)
            {
                // Line i+1 holds slot i, which is frame i / boneCount and bone i % boneCount. With
                // 3 bones, slot 5 (lines[6]) is frame 1, bone 2. Too few lines throws.
                var f = lines[i + 1];
                clip.Pos[i] = V3(f, 0);
                // Position is in fields 0-2, rotation x y z w in fields 3-6 and scale in fields
                // 7-9.
                clip.Rot[i] = new Quaternion(F(f[3]), F(f[4]), F(f[5]), F(f[6]));
                clip.Scale[i] = V3(f, 7);
            }
            return clip;
        }

        private static void ReadMaterials(List<string[]> lines)
        {
            // The shader is fetched once and awaited synchronously, and every material shares it.
            var shader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            foreach (var f in lines)
            {
                var mat = new Material(shader);
                mat.name = f[0];
                // A texture name that is missing, or not in Textures, leaves the material without
                // a main texture. This is why textures are read before materials.
                if (f.Length > 1 && Textures.TryGetValue(f[1], out var tex)) mat.mainTexture = tex;
                Materials[f[0]] = mat;
            }
        }

        private static MeshData ReadMesh(List<string[]> lines)
        {
            var data = new MeshData();
            var subTris = new List<List<int>>();
            foreach (var f in lines)
            {
                switch (f[0])
                {
                    case "v": data.Vertices.Add(V3(f, 1)); break;
                    case "n": data.Normals.Add(V3(f, 1)); break;
                    case "uv": data.Uvs.Add(new Vector2(F(f[1]), F(f[2]))); break;
                    case "w": data.Weights.Add(ReadWeight(f)); break;
                    case "sub":
                        data.Subs.Add(new ElronixSubmeshDef { Name = f[1], MaterialTag = f[2] });
                        subTris.Add(new List<int>());
                        break;
                    case "f":
                        if (subTris.Count == 0) throw new InvalidDataException("triangle before any sub line");
                        // Face indices count into the whole file's vertex list, not per sub. Each
                        // face goes to the sub opened most recently.
                        subTris[subTris.Count - 1].AddRange(new[] { I(f[1]), I(f[2]), I(f[3]) });
                        break;
                }
            }
            // Index arrays are filled only after the whole file is read, because a sub keeps
            // collecting faces until the next sub line.
            for (int i = 0; i < data.Subs.Count; i++) data.Subs[i].Indices = subTris[i].ToArray();
            return data;
        }

        private static BoneWeight ReadWeight(string[] f)
        {
            // Up to four pairs, heaviest first and summing to one, as Unity's skinning expects.
            var pairs = new List<KeyValuePair<int, float>>();
            // Takes pairs of bone index and weight in file order and stops at four, so a fifth
            // pair is dropped even if it is heavier. A lone trailing field is ignored.
            for (int i = 1; i + 1 < f.Length && pairs.Count < 4; i += 2) pairs.Add(new KeyValuePair<int, float>(I(f[i]), F(f[i + 1])));
            pairs.Sort((a, b) => b.Value.CompareTo(a.Value));
            float sum = 0f;
            foreach (var p in pairs) sum += p.Value;
            // For "w 2 0.2 5 0.6" the sort gives (5,0.6),(2,0.2). The sum 0.8 gives k = 1.25, so
            // bone 5 weighs 0.75 and bone 2 weighs 0.25. A zero sum leaves every weight at 0.
            float k = sum > 0f ? 1f / sum : 0f;
            var w = new BoneWeight();
            if (pairs.Count > 0) { w.boneIndex0 = pairs[0].Key; w.weight0 = pairs[0].Value * k; }
            if (pairs.Count > 1) { w.boneIndex1 = pairs[1].Key; w.weight1 = pairs[1].Value * k; }
            if (pairs.Count > 2) { w.boneIndex2 = pairs[2].Key; w.weight2 = pairs[2].Value * k; }
            if (pairs.Count > 3) { w.boneIndex3 = pairs[3].Key; w.weight3 = pairs[3].Value * k; }
            return w;
        }

        private static void StoreMesh(string name, MeshData data)
        {
            switch (name)
            {
                // The two skinned files become one part per sub, each name below becomes a single
                // static mesh, and any other name is dropped.
                case "elronix": AddSkinnedParts(name, data, ElronixPartMeshes); break;
                case "sergeant": AddSkinnedParts(name, data, SergeantPartMeshes); break;
                case "pillar": PillarMesh = BuildMesh(name, data, null); break;
                case "rock": RockMesh = BuildMesh(name, data, null); break;
                case "sergeant_feathers": SergeantFeathersMesh = BuildMesh(name, data, null); break;
                case "sergeant_weapon": SergeantWeaponMesh = BuildMesh(name, data, null); break;
            }
        }

        private static void AddSkinnedParts(string name, MeshData data, List<ElronixMeshPart> parts)
        {
            // Every part keeps the whole vertex list so bone weights line up with the shared bones.
            foreach (var sub in data.Subs)
                parts.Add(new ElronixMeshPart { MaterialTag = sub.MaterialTag, Mesh = BuildMesh(name + "_" + sub.Name, data, sub) });
        }

        /// <summary>
        /// With a sub, a skinned part: that sub's triangles, bone weights (the root for a vertex
        /// without any) and the skeleton's bind poses. Without one, a static mesh of every sub.
        /// </summary>
        private static Mesh BuildMesh(string name, MeshData data, ElronixSubmeshDef sub)
        {
            var mesh = new Mesh();
            mesh.name = name;
            int count = data.Vertices.Count;
            // Vertices are set before triangles because Unity checks triangle indices against the
            // current vertex count.
            mesh.vertices = data.Vertices.ToArray();
            if (data.Uvs.Count == count) mesh.uv = data.Uvs.ToArray();

            var tris = new List<int>();
            if (sub != null) tris.AddRange(sub.Indices);
            else foreach (var s in data.Subs) tris.AddRange(s.Indices);
            mesh.triangles = tris.ToArray();

            // Normals are handled after the triangles are set, since RecalculateNormals needs the
            // triangles.
            if (data.Normals.Count == count) mesh.normals = data.Normals.ToArray();
            else mesh.RecalculateNormals();

            if (sub != null)
            {
                var weights = new BoneWeight[count];
                // Weight lines match vertices by order: the n-th w line belongs to vertex n, and
                // vertices past the last w line get the default.
                for (int i = 0; i < count; i++)
                    weights[i] = i < data.Weights.Count ? data.Weights[i] : new BoneWeight { boneIndex0 = 0, weight0 = 1f };
                mesh.boneWeights = weights;
                // There is one bind pose per bone, in Bones order, so the bone indices in weight
                // lines must stay below Bones.Count.
                var bindposes = new Matrix4x4[Bones.Count];
                for (int i = 0; i < Bones.Count; i++) bindposes[i] = Bones[i].BindPose;
                mesh.bindposes = bindposes;
            }
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
