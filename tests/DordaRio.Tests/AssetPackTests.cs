/*
 * Checks the asset pack loader in two ways. The first test confirms that the shipped pack holds
 * every clip, bone, sprite, texture, material and mesh the code asks for by name. The second test
 * writes a tiny zip of text files to a temp path, loads it, and checks how ElronixAssetPack parses
 * the skeleton, clip and mesh formats. ElronixAssetPack is static state shared by every test. For
 * that reason the second test reloads the shipped pack in its finally block, and its own asserts
 * also prove that a load replaces everything the previous pack held.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DordaRio.Assets;
using DordaRio.Example;
using UnityEngine;
using Xunit;

namespace DordaRio.Tests
{
    public class AssetPackTests
    {
        /// <summary>
        /// The pack sits beside the test binaries. The first test reads ElronixAssetPack right
        /// after Session.LoadPlugin without loading a pack itself, so the second test restores this
        /// file to leave the shared state as the shipped contents.
        /// </summary>
        private static readonly string ShippedPack = Path.Combine(AppContext.BaseDirectory, "ElronixAssets.zpak");

        [Fact]
        public void ShippedPackHasEverythingTheCodeAsksFor()
        {
            Session.LoadPlugin();

            // Every clip a state or the animator plays by name; a missing one throws or freezes the pose.
            var clips = new[]
            {
                "idle", "run", "air", "spawn", "death", "cleave_left", "cleave_right", "cleave_finisher",
                "boulder_charge", "boulder_throw", "roar", "roll", "slam", "mega_slam", "spin"
            };
            foreach (var name in clips)
            {
                Assert.True(ElronixAssetPack.PoseClips.TryGetValue(name, out var clip), name);
                // Pos holds one entry per frame per bone, so its length must be the frame count
                // times the skeleton's bone count.
                Assert.Equal(clip.FrameCount * ElronixAssetPack.Bones.Count, clip.Pos.Length);
            }
            Assert.True(ElronixAssetPack.PoseClips["idle"].Loop);
            Assert.True(ElronixAssetPack.PoseClips["run"].Loop);

            var bones = ElronixAssetPack.Bones.Select(b => b.Name).ToList();
            // Assert.Subset passes when the second set is contained in the first, so every named
            // bone must exist in the skeleton, while the skeleton may have more.
            Assert.Subset(bones.ToHashSet(), new[] { "chest_jntBnd", "head_jntBnd", "L_wrist_jntBnd", "R_wrist_jntBnd", "R_Weapon" }.ToHashSet());

            var sprites = new[]
            {
                "icon_passive", "icon_primary", "icon_secondary", "icon_secondary_roar", "icon_skin_sergeant",
                "icon_special", "icon_survivor", "icon_utility"
            };
            Assert.All(sprites, s => Assert.True(ElronixAssetPack.Sprites.ContainsKey(s), s));
            Assert.All(new[] { "vfx_shockwave", "vfx_crack", "vfx_crack_mask" }, t => Assert.True(ElronixAssetPack.Textures.ContainsKey(t), t));
            // Only icon_* textures become sprites.
            Assert.False(ElronixAssetPack.Sprites.ContainsKey("vfx_crack"));

            var materials = new[] { "body", "pillar", "rock", "sergeant_body", "sergeant_feathers", "sergeant_weapon" };
            // Each named material must exist and must carry a main texture.
            Assert.All(materials, m => Assert.NotNull(ElronixAssetPack.Materials[m].mainTexture));
            Assert.NotEmpty(ElronixAssetPack.ElronixPartMeshes);
            Assert.NotNull(ElronixAssetPack.RockMesh);
            Assert.NotNull(ElronixAssetPack.PillarMesh);
        }

        [Fact]
        public void SmallPackFollowsTheFormatRules()
        {
            Session.LoadPlugin();
            // A GUID in N format gives a fresh file name, so runs never reuse a stale zip.
            var path = Path.Combine(Path.GetTempPath(), $"elronix-test-{Guid.NewGuid():N}.zpak");
            try
            {
                // ZipArchive in Create mode allows only one open entry at a time, and Write closes
                // each entry before the next is made.
                using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
                {
                    // The clip comes before the skeleton in the zip: the loader must still size it by the skeleton.
                    Write(zip, "clips/wave.txt", "0.5 1 2\n" + string.Join("\n",
                        Enumerable.Range(0, 6).Select(i => $"{i} 0 0 0 0 0 1 1 1 {i + 10}")));
                    // root: up 1, turned 90 about Y, scaled 2; arm: 1 along x, turned 90 about Z; hand: 2 up the arm.
                    Write(zip, "skeleton.txt",
                        "# name parent pos rot scale\n" +
                        "root -1 0 1 0 0 0.70710678 0 0.70710678 2 2 2\n" +
                        "arm 0 1 0 0 0 0 0.70710678 0.70710678 1 1 1\n" +
                        "hand 1 0 2 0 0 0 0 1 1 1 1");
                    // The v lines give four vertex positions and each w line holds one vertex's
                    // bone and weight pairs. Each sub line opens a part whose last word is its
                    // material tag, followed by that part's f triangles.
                    Write(zip, "meshes/elronix.txt",
                        "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\n" +
                        "w 0 1\nw 2 1 1 3\nw 1 1\nw 0 1\n" +
                        "sub skin body\nf 0 1 2\nsub trim cloth\nf 0 2 3\nf 2 1 3");
                }
                ElronixAssetPack.Load(path);

                var bones = ElronixAssetPack.Bones;
                // RelativePath joins each bone's name onto its parent's path with a slash.
                Assert.Equal(new[] { "root", "root/arm", "root/arm/hand" }, bones.Select(b => b.RelativePath));
                // World rest positions worked out by hand: the bind pose takes each back to the origin.
                var rest = new[] { new Vector3(0f, 1f, 0f), new Vector3(0f, 1f, -2f), new Vector3(0f, 1f, 2f) };
                // Traced by hand, the root turns the arm's local (1,0,0) into (0,0,-1), doubles it
                // to (0,0,-2) and adds (0,1,0), giving (0,1,-2). The arm turns the hand's (0,2,0)
                // into (-2,0,0) and adds its own (1,0,0), giving (-1,0,0). The root scales and
                // turns that to (0,0,2) and adds (0,1,0), giving (0,1,2).
                for (int i = 0; i < 3; i++)
                    Assert.True(bones[i].BindPose.MultiplyPoint3x4(rest[i]).magnitude < 1e-4f, $"{bones[i].Name} -> {bones[i].BindPose.MultiplyPoint3x4(rest[i])}");

                // Frame-major: line i of the body is frame i / 3, bone i % 3.
                var clip = ElronixAssetPack.PoseClips["wave"];
                // The header 0.5 1 2 yields Duration 0.5, Loop true and FrameCount 2. The six body
                // lines are 2 frames × 3 bones, so BoneCount comes from the skeleton, even though
                // the skeleton is written later.
                Assert.Equal((2, 3, true, 0.5f), (clip.FrameCount, clip.BoneCount, clip.Loop, clip.Duration));
                // Each body line holds pos, then rot, then scale, so line i gives pos.x = i and
                // scale.z = i + 10.
                Assert.Equal(new[] { 0f, 1f, 2f, 3f, 4f, 5f }, clip.Pos.Select(p => p.x));
                Assert.Equal(new[] { 10f, 11f, 12f, 13f, 14f, 15f }, clip.Scale.Select(s => s.z));

                var parts = ElronixAssetPack.ElronixPartMeshes;
                // The tag is the last word of each sub line: "skin body" gives body and "trim
                // cloth" gives cloth.
                Assert.Equal(new[] { "body", "cloth" }, parts.Select(p => p.MaterialTag));
                Assert.Equal(new[] { 0, 1, 2 }, parts[0].Mesh.triangles);
                // Both f lines under the second sub line go into one part, in file order.
                Assert.Equal(new[] { 0, 2, 3, 2, 1, 3 }, parts[1].Mesh.triangles);
                // Every part keeps all four vertices, even ones its triangles never use, such as
                // vertex 3 in the body part.
                Assert.All(parts, p => Assert.Equal(4, p.Mesh.vertexCount));
                // Bind poses follow the skeleton's bone order.
                Assert.Equal(bones.Select(b => b.BindPose), parts[1].Mesh.bindposes);
                // Heaviest pair first, weights scaled to sum to one.
                var w = parts[0].Mesh.boneWeights[1];
                // The line "w 2 1 1 3" gives bone 2 weight 1 and bone 1 weight 3. Ordered heaviest
                // first and divided by their sum of 4, that becomes bone 1 at 0.75 and bone 2 at
                // 0.25.
                Assert.Equal((1, 0.75f, 2, 0.25f), (w.boneIndex0, w.weight0, w.boneIndex1, w.weight1));

                // Nothing lingers from the shipped pack: the absent optional meshes are null.
                Assert.Null(ElronixAssetPack.SergeantFeathersMesh);
                Assert.Null(ElronixAssetPack.SergeantWeaponMesh);
                Assert.Empty(ElronixAssetPack.SergeantPartMeshes);
                // The idle clip exists only in the shipped pack, so its absence shows the clip
                // table was replaced, not merged.
                Assert.False(ElronixAssetPack.PoseClips.ContainsKey("idle"));
            }
            finally
            {
                // This runs even when an assert fails, so later tests still see the shipped
                // assets. The temp file is deleted only after the reload.
                ElronixAssetPack.Load(ShippedPack);
                File.Delete(path);
            }
        }

        private static void Write(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry stream, which the next CreateEntry needs.
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }
    }
}
