/*
 * Builds and spawns the cosmetic effects for one character's abilities: camera-shake-free,
 * sound-free copies of stock effect prefabs, hand-built particle bursts, crack decals, rock debris
 * and spikes, procedural ring and sphere meshes, and a custom boulder projectile. Init must run
 * once before any Spawn or Create method, because it fills the static template, material and mesh
 * fields that those methods read. Most Spawn methods check those fields and skip a layer when its
 * asset failed to load. Spawned objects are plain scene objects that are never registered on the
 * network, and each is removed by a timed Destroy or handed to a component from the Components
 * namespace. The boulder projectile is the one networked piece, and it is registered as content at
 * the end of Init.
 */
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;
using R2API;
using ThreeEyedGames;
using DordaRio.Assets;
using DordaRio.Components;

namespace DordaRio.Content
{
    /// <summary>
    /// Stateless apart from the cached assets below. Nothing resets them, so a second Init call
    /// reloads every asset and builds the clones, meshes and projectile again.
    /// </summary>
    public static class ElronixVFX
    {
        /// <summary>
        /// Silent template clones made by MakeSilentVfxClone. Each stays null if its addressable
        /// key did not load, and SpawnSilentTemplate returns early on a null template, so a missing
        /// asset only drops that layer of an effect.
        /// </summary>
        private static GameObject _beetleGroundSlam;
        private static GameObject _beetleSunderPop;
        private static GameObject _parentSlam;
        private static GameObject _golemExplosion;
        private static GameObject _bisonChargeStart;
        private static GameObject _bisonChargeStep;
        private static GameObject _toolbotDashImpact;
        private static GameObject _warCryActivation;
        private static GameObject _clayShockwave;
        private static GameObject _boulderMaxChargeGlow;

        /// <summary>
        /// Null when the stock slam decal material is missing. Every decal branch below tests this
        /// field first, so the crack marks vanish but the rest of the effect still spawns.
        /// </summary>
        private static Material _crackDecalMat;
        private static Material _dustCloudMat;
        private static Material _opaqueDustMat;
        private static Material _smokeMat;
        private static Material _distortionMat;
        private static Material _sparkMat;
        private static Material _windStreakMat;
        private static Material _roarBubbleMat;
        /// <summary>
        /// Built once in Init and assigned through sharedMesh to every spawned ring or bubble.
        /// Per-object changes must therefore go through the transform or the material copy, not
        /// through the mesh.
        /// </summary>
        private static Mesh _flatSpinRingMesh;
        private static Mesh _roarBoundaryRingMesh;
        private static Mesh _unitSphereMesh;

        /// <summary>
        /// Stays null until CreateBoulderProjectile finishes at the end of Init. Code that fires
        /// the boulder must run after Init.
        /// </summary>
        public static GameObject BoulderProjectilePrefab { get; private set; }
        /// <summary>
        /// A direct reference to the stock crosshair asset, not a clone. Editing it would change
        /// the stock crosshair as well.
        /// </summary>
        public static GameObject BoulderChargeCrosshairPrefab { get; private set; }

        public static void Init()
        {
            // Cache common VFX materials once for reuse across effects
            _dustCloudMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matGenericDustImpactCloud.mat").WaitForCompletion();
            // The order of these loads matters only for the fallback chains later: opaque dust is
            // the first choice for roar and spherical dust, generic dust for small bursts, and
            // smoke is the last resort for both.
            _opaqueDustMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matOpaqueDustLarge.mat").WaitForCompletion();
            _smokeMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matGenericSmoke.mat").WaitForCompletion();
            _distortionMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matDistortion.mat").WaitForCompletion();
            _sparkMat = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matOmniHitspark1Generic.mat").WaitForCompletion();

            // Recolor tints passed to MakeSilentVfxClone. The alpha here acts only as a ceiling
            // when a particle system already has a single start colour (see the clamp in
            // MakeSilentVfxClone).
            Color dustBase = new Color(0.88f, 0.8f, 0.7f, 0.85f);
            Color dustRun = new Color(0.95f, 0.76f, 0.56f, 0.88f);
            Color dustRoar = new Color(0.86f, 0.54f, 0.44f, 0.72f);

            // No recolor argument here, so these three clones keep their stock particle and trail
            // colours and only lose their sound, shake, network and effect-manager components.
            _beetleGroundSlam = MakeSilentVfxClone("RoR2/Base/BeetleGuard/BeetleGuardGroundSlam.prefab");
            _beetleSunderPop = MakeSilentVfxClone("RoR2/Base/BeetleGuard/BeetleGuardSunderPop.prefab");
            _parentSlam = MakeSilentVfxClone("RoR2/Base/Parent/ParentSlamEffect.prefab");
            _golemExplosion = MakeSilentVfxClone("RoR2/Base/Golem/ExplosionGolem.prefab", dustBase);
            _bisonChargeStart = MakeSilentVfxClone("RoR2/Base/Bison/ChargeBisonCharge.prefab", dustBase);
            _bisonChargeStep = MakeSilentVfxClone("RoR2/Base/Bison/BisonChargeStep.prefab", dustBase);
            _toolbotDashImpact = MakeSilentVfxClone("RoR2/Base/Toolbot/ImpactToolbotDashLarge.prefab", dustRun);
            _warCryActivation = MakeSilentVfxClone("RoR2/Base/TeamWarCry/TeamWarCryActivation.prefab", dustRoar);
            _clayShockwave = MakeSilentVfxClone("RoR2/Base/ClayBruiser/ClayShockwaveEffect.prefab", dustRoar);
            BoulderChargeCrosshairPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/Crosshair/StraightBracketCrosshair.prefab").WaitForCompletion();

            try
            {
                // The first-choice glow comes from a DLC path. A load failure may throw or return
                // null, and the catch turns the throw into null so that the single check below
                // handles both cases.
                _boulderMaxChargeGlow = MakeSilentVfxClone("RoR2/DLC2/Characters/FalseSon/Skills/Primary/FalseSonFistCharge.prefab", new Color(1.0f, 0.72f, 0.22f, 0.95f));
            }
            catch
            {
                _boulderMaxChargeGlow = null;
            }
            // Unity's overloaded bool test is false for null and for destroyed objects alike, so
            // the Loader fist charge is used whenever the first clone did not come through.
            if (!_boulderMaxChargeGlow)
            {
                _boulderMaxChargeGlow = MakeSilentVfxClone("RoR2/Base/Characters/Loader/ChargeLoaderFist.prefab", new Color(1.0f, 0.72f, 0.22f, 0.95f));
            }

            // Both rings span the unit radius at their outer edge and are scaled per spawn. 0.87
            // gives a thin band for spin slashes, and 0.76 gives a thicker band for the roar. 96
            // segments yield 194 vertices and 576 triangle indices.
            _flatSpinRingMesh = BuildFlatHorizontalRingMesh(96, 0.87f, 1.00f);
            _roarBoundaryRingMesh = BuildFlatHorizontalRingMesh(96, 0.76f, 1.00f);
            // 24 longitude by 16 latitude segments give 25 × 17 = 425 vertices and 2304 indices.
            _unitSphereMesh = BuildUnitSphereMesh(24, 16);
            // Called for its caching side effect only, so the first roar or spin does not pay for
            // building the 512×128 texture.
            GetWindStreakMaterial();

            // Soft transparent sphere for the roar blast bubble — smokebomb look.
            // Falls back to a cloud-remap shader with the shockwave texture.
            try
            {
                Material smokeSrc = Addressables.LoadAssetAsync<Material>(
                    "RoR2/Base/Characters/Bandit2/VFX/matBandit2SmokebombSphere.mat").WaitForCompletion();
                if (smokeSrc)
                {
                    // A copy, so that the tint and boost changes below do not alter the stock
                    // smoke bomb material.
                    _roarBubbleMat = new Material(smokeSrc);
                    _roarBubbleMat.name = "matElronixRoarBubble";
                }
            }
            catch { _roarBubbleMat = null; }
            if (!_roarBubbleMat)
            {
                // Fallback when the smoke bomb material cannot be loaded: a bare material on the
                // intersection cloud shader, or on the plain cloud shader if that fails too.
                Shader cloudShader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/FX/HGIntersectionCloudRemap.shader").WaitForCompletion();
                if (!cloudShader) cloudShader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/FX/HGCloudRemap.shader").WaitForCompletion();
                if (cloudShader)
                {
                    _roarBubbleMat = new Material(cloudShader);
                    _roarBubbleMat.name = "matElronixRoarBubble";
                    // Without the pack's shockwave texture the fallback material keeps the
                    // shader's default texture, but the tint below is still applied.
                    if (ElronixAssetPack.Textures.TryGetValue("vfx_shockwave", out var cloudTex))
                    {
                        _roarBubbleMat.SetTexture("_MainTex", cloudTex);
                        _roarBubbleMat.mainTexture = cloudTex;
                    }
                }
            }
            // The same tuning is applied whichever path produced the material. The property names
            // are set through the generic setters, so a shader without one of them keeps its
            // default for it.
            if (_roarBubbleMat)
            {
                _roarBubbleMat.SetColor("_TintColor", new Color(0.92f, 0.56f, 0.38f, 0.85f));
                _roarBubbleMat.SetFloat("_Boost", 1.8f);
                _roarBubbleMat.SetFloat("_AlphaBoost", 1.6f);
                // In Unity's CullMode enum, 0 is Off, so both faces of the sphere draw and the
                // bubble stays visible when the camera is inside it.
                _roarBubbleMat.SetFloat("_Cull", 0f);
            }

            // Copied from the stock slam decal so that it keeps that shader and its decal
            // settings. Only the textures and colour are replaced, and only when the pack provides
            // them.
            Material crackSrc = Addressables.LoadAssetAsync<Material>("RoR2/Base/BeetleGroup/matBeetleGuardSlamDecal.mat").WaitForCompletion();
            if (crackSrc)
            {
                _crackDecalMat = new Material(crackSrc);
                _crackDecalMat.name = "matElronixCrackDecal";
                if (ElronixAssetPack.Textures.TryGetValue("vfx_crack", out var crackTex))
                {
                    _crackDecalMat.SetTexture("_MainTex", crackTex);
                    _crackDecalMat.mainTexture = crackTex;
                }
                if (ElronixAssetPack.Textures.TryGetValue("vfx_crack_mask", out var crackMask))
                {
                    _crackDecalMat.SetTexture("_MaskTex", crackMask);
                }
                // A dusty brown that darkens the ground under the crack texture instead of the
                // stock decal colour.
                _crackDecalMat.SetColor("_Color", new Color(0.52f, 0.42f, 0.34f, 0.92f));
            }

            // Runs last. It depends only on ElronixAssetPack, not on the fields set above.
            CreateBoulderProjectile();
        }

        /// <summary>
        /// Lazily builds and caches a procedural streak texture and a sprite-shader material. Later
        /// calls return the cached material, so every caller gets the same object and must copy it
        /// before making per-object changes, as the ring spawners do.
        /// </summary>
        public static Material GetWindStreakMaterial()
        {
            // Unity's null check, so a destroyed cached material is also rebuilt.
            if (_windStreakMat) return _windStreakMat;

            // Mipmaps are enabled so the thin streaks do not shimmer when the ring is seen small
            // or at a grazing angle. Anisotropic level 8 serves the same purpose.
            Texture2D tex = new Texture2D(512, 128, TextureFormat.RGBA32, true);
            tex.name = "texElronixWindStreaksHiRes";
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Bilinear;
            tex.anisoLevel = 8;
            Color32[] px = new Color32[512 * 128];
            for (int y = 0; y < 128; y++)
            {
                // vEnv is sin(πv)^1.6, which is 0 on the first and last rows and 1 at the middle,
                // so the streak band fades out before the texture's top and bottom edges.
                float v = y / 127f;
                float vEnv = Mathf.Pow(Mathf.Sin(v * Mathf.PI), 1.6f);
                // Three Gaussian bands across the height: a main band at v = 0.5 with width 0.075
                // and two thinner side bands at 0.28 and 0.72 with width 0.038. At the middle row
                // c1 ≈ 1 while c2 and c3 are nearly 0.
                float c1 = Mathf.Exp(-Mathf.Pow((v - 0.5f) / 0.075f, 2f));
                float c2 = Mathf.Exp(-Mathf.Pow((v - 0.28f) / 0.038f, 2f));
                float c3 = Mathf.Exp(-Mathf.Pow((v - 0.72f) / 0.038f, 2f));
                for (int x = 0; x < 512; x++)
                {
                    // u covers one full turn over the 512 columns, and every frequency below is a
                    // whole number of cycles, so column 511 blends into column 0 and Repeat
                    // wrapping leaves no visible seam around the ring.
                    float u = x / 512f * Mathf.PI * 2f;
                    float n1 = 0.65f + 0.35f * Mathf.Sin(u * 4f + 0.3f) * Mathf.Cos(u * 7f - 0.8f);
                    float n2 = 0.45f + 0.55f * Mathf.Sin(u * 5f + 1.7f);
                    float n3 = 0.45f + 0.55f * Mathf.Sin(u * 6f + 3.2f);
                    // Bands are weighted 1, 0.65, 0.65 and then tapered. At the middle row n1
                    // ranges from 0.30 to 1.0, so alpha varies between about 77 and 255 along the
                    // streak, which breaks the ring into uneven strokes.
                    float a = Mathf.Clamp01((c1 * n1 + c2 * n2 * 0.65f + c3 * n3 * 0.65f) * vEnv);
                    // The colour channels are white, so the material colour fully controls the
                    // hue, and only the alpha carries the pattern.
                    px[y * 512 + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(a * 255f));
                }
            }
            tex.SetPixels32(px);
            // updateMipmaps is true so the levels are rebuilt from the new pixels, and
            // makeNoLongerReadable is false so the pixels stay readable on the CPU.
            tex.Apply(true, false);

            // Sprites/Default is an alpha-blended, unlit shader with a tint colour. UI/Default is
            // a similar fallback.
            Shader sprite = Shader.Find("Sprites/Default");
            if (!sprite) sprite = Shader.Find("UI/Default");
            _windStreakMat = new Material(sprite);
            _windStreakMat.name = "matElronixWindStreaks";
            _windStreakMat.mainTexture = tex;
            _windStreakMat.color = Color.white;
            return _windStreakMat;
        }

        /// <summary>
        /// Builds a flat annulus in the XZ plane, centred on the origin. One inner and one outer
        /// vertex are placed per angle step, and the pair at angle 2π repeats the pair at 0, so the
        /// UVs can run to their end value without wrapping back.
        /// </summary>
        private static Mesh BuildFlatHorizontalRingMesh(int segments, float innerRadius, float outerRadius)
        {
            Mesh m = new Mesh(); m.name = "ElronixFlatHorizontalRing";
            // The extra +1 pair is the seam duplicate. With 96 segments there are 97 pairs and 96
            // quads of two triangles each.
            Vector3[] verts = new Vector3[(segments + 1) * 2];
            Vector2[] uvs = new Vector2[(segments + 1) * 2];
            int[] tris = new int[segments * 6];
            for (int i = 0; i <= segments; i++)
            {
                float t = i / (float)segments, a = t * Mathf.PI * 2f;
                float ca = Mathf.Cos(a), sa = Mathf.Sin(a);
                verts[i * 2] = new Vector3(ca * innerRadius, 0f, sa * innerRadius);
                verts[i * 2 + 1] = new Vector3(ca * outerRadius, 0f, sa * outerRadius);
                // U runs from 0 to 3 around the ring, so a Repeat texture such as the wind streaks
                // tiles three times per revolution. V is 0 on the inner edge and 1 on the outer
                // edge.
                uvs[i * 2] = new Vector2(t * 3f, 0f);
                uvs[i * 2 + 1] = new Vector2(t * 3f, 1f);
                if (i < segments)
                {
                    int ti = i * 6, vi = i * 2;
                    // Each quad uses inner i, inner i+1, outer i and outer i+1 (vi, vi+2, vi+1,
                    // vi+3). Both triangles share one winding, so the whole ring faces one way.
                    tris[ti] = vi; tris[ti + 1] = vi + 2; tris[ti + 2] = vi + 1;
                    tris[ti + 3] = vi + 2; tris[ti + 4] = vi + 3; tris[ti + 5] = vi + 1;
                }
            }
            m.vertices = verts; m.uv = uvs; m.triangles = tris;
            // The normals come from the triangle winding. The bounds must be recomputed after the
            // vertices are assigned or culling would use an empty box.
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Builds a UV sphere of radius 1 so that localScale equals the visual radius. Row 0 is the
        /// top pole and the last row is the bottom pole. Each row has a duplicated seam column so
        /// that U reaches exactly 1.
        /// </summary>
        private static Mesh BuildUnitSphereMesh(int lonSegs, int latSegs)
        {
            Mesh mesh = new Mesh(); mesh.name = "ElronixUnitSphere";
            int cols = lonSegs + 1, rows = latSegs + 1;
            Vector3[] vertices = new Vector3[rows * cols];
            Vector3[] normals = new Vector3[rows * cols];
            Vector2[] uvs = new Vector2[rows * cols];
            int[] triangles = new int[latSegs * lonSegs * 6];
            for (int y = 0; y <= latSegs; y++)
            {
                float v = y / (float)latSegs, lat = v * Mathf.PI;
                float sinLat = Mathf.Sin(lat), cosLat = Mathf.Cos(lat);
                for (int x = 0; x <= lonSegs; x++)
                {
                    float u = x / (float)lonSegs, lon = u * Mathf.PI * 2f;
                    // When lat is 0, sinLat is 0 and cosLat is 1, which gives (0,1,0). Every
                    // vertex of the first row therefore sits on the top pole, and the same holds
                    // for the last row and the bottom pole.
                    Vector3 p = new Vector3(sinLat * Mathf.Cos(lon), cosLat, sinLat * Mathf.Sin(lon));
                    int i = y * cols + x;
                    // On a unit sphere the outward normal equals the position, so it is assigned
                    // directly instead of being recalculated. V is flipped so that the top of the
                    // texture maps to the top pole.
                    vertices[i] = p; normals[i] = p; uvs[i] = new Vector2(u, 1f - v);
                }
            }
            int ti = 0;
            for (int y = 0; y < latSegs; y++)
                for (int x = 0; x < lonSegs; x++)
                {
                    // a and c are neighbours on row y, and b and d are the same columns on row
                    // y+1. Each quad becomes the triangles (a,b,c) and (c,b,d).
                    int a = y * cols + x, b = (y + 1) * cols + x, c = a + 1, d = b + 1;
                    triangles[ti++] = a; triangles[ti++] = b; triangles[ti++] = c;
                    triangles[ti++] = c; triangles[ti++] = b; triangles[ti++] = d;
                }
            mesh.vertices = vertices; mesh.normals = normals; mesh.uv = uvs; mesh.triangles = triangles;
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Loads a stock effect prefab and returns a prefab clone with sound, camera shake, network
        /// identity and effect-manager components removed, so it can be instantiated locally with
        /// Object.Instantiate. All particle systems are set to play on spawn, and an optional
        /// colour tints the particles and trails. It returns null when the key does not load.
        /// </summary>
        private static GameObject MakeSilentVfxClone(string addressableKey, Color? recolor = null)
        {
            GameObject src = Addressables.LoadAssetAsync<GameObject>(addressableKey).WaitForCompletion();
            if (!src) return null;

            // registerNetwork is false because the clone is only instantiated locally and must not
            // take part in networking.
            GameObject clone = PrefabAPI.InstantiateClone(src, src.name + "_ElronixSilent", false);

            // DestroyImmediate is needed because the clone is a prefab-like object outside normal
            // play updates, and a deferred Destroy would leave these components in place when the
            // clone is next copied.
            foreach (EffectComponent fx in clone.GetComponentsInChildren<EffectComponent>(true))
                UnityEngine.Object.DestroyImmediate(fx);
            foreach (VFXAttributes attrs in clone.GetComponentsInChildren<VFXAttributes>(true))
                UnityEngine.Object.DestroyImmediate(attrs);
            foreach (ShakeEmitter shake in clone.GetComponentsInChildren<ShakeEmitter>(true))
                UnityEngine.Object.DestroyImmediate(shake);
            // Spawned copies of the clone are plain local objects, so any NetworkIdentity is
            // stripped along with the managed effect components.
            foreach (NetworkIdentity ni in clone.GetComponentsInChildren<NetworkIdentity>(true))
                UnityEngine.Object.DestroyImmediate(ni);

            // A name-based sweep for whatever audio or effect-manager behaviours remain. Any
            // MonoBehaviour whose type name contains one of these substrings is removed. The !mb
            // check skips entries already destroyed by the loops above.
            foreach (MonoBehaviour mb in clone.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!mb) continue;
                string n = mb.GetType().Name;
                if (n.Contains("Ak") || n.Contains("Sound") || n.Contains("EffectManagerHelper"))
                    UnityEngine.Object.DestroyImmediate(mb);
            }

            // Hierarchy scaling makes each particle system follow the root's localScale, so the
            // scale set in SpawnSilentTemplate resizes the whole effect. Without it, most systems
            // would ignore the root scale.
            foreach (ParticleSystem ps in clone.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                main.playOnAwake = true;
                if (recolor.HasValue)
                {
                    Color col = recolor.Value;
                    ParticleSystem.MinMaxGradient grad = main.startColor;
                    if (grad.mode == ParticleSystemGradientMode.Color)
                    {
                        // In single-colour mode the recolor alpha is capped by the stock alpha,
                        // unless the stock alpha is near zero. Example: recolor alpha 0.85 and
                        // stock alpha 0.5 gives 0.5, while a stock alpha of 0 keeps 0.85.
                        col.a = Mathf.Min(col.a, grad.color.a > 0.01f ? grad.color.a : col.a);
                        main.startColor = col;
                    }
                    else
                    {
                        // Gradient, two-colour and random modes are replaced outright by one flat
                        // colour, so their variation is lost in the tinted clone.
                        main.startColor = col;
                    }
                }
            }
            if (recolor.HasValue)
            {
                foreach (TrailRenderer tr in clone.GetComponentsInChildren<TrailRenderer>(true))
                {
                    // Trails keep the recolor at their head and fade to fully transparent at their
                    // tail.
                    tr.startColor = recolor.Value;
                    Color end = recolor.Value;
                    end.a = 0f;
                    tr.endColor = end;
                }
            }

            return clone;
        }

        /// <summary>
        /// Instantiates a silent template at a world pose, scales it uniformly, restarts every
        /// particle system and schedules it for destruction. A null template is a no-op, and this
        /// is what lets callers pass fields whose assets failed to load.
        /// </summary>
        private static void SpawnSilentTemplate(GameObject template, Vector3 pos, Quaternion rot, float scale, float destroyDelay = 2.6f)
        {
            if (!template) return;
            GameObject vfx = UnityEngine.Object.Instantiate(template, pos, rot);
            // The 0.25 floor keeps very small or negative scales from collapsing or mirroring the
            // effect.
            vfx.transform.localScale = Vector3.one * Mathf.Max(0.25f, scale);
            // Play(true) also restarts child systems, so nested emitters fire even if
            // play-on-awake did not trigger on this instance.
            foreach (ParticleSystem ps in vfx.GetComponentsInChildren<ParticleSystem>(true))
                ps.Play(true);
            // The delay must outlast the longest particle lifetime in the template, or the effect
            // is cut off. Callers pass 1.2 to 2.5 seconds, and 2.6 is the default.
            UnityEngine.Object.Destroy(vfx, destroyDelay);
        }

        /// <summary>
        /// Turns the stock titan rock projectile into a straight-fired ballistic boulder. Homing,
        /// targeting and anti-gravity parts are removed, the stock visuals are replaced by a ghost
        /// with the pack's rock mesh, speed, lifetime and physics are retuned, the stock impact
        /// handlers are swapped for the pack's gravity and impact components, and the result is
        /// registered as projectile content.
        /// </summary>
        private static void CreateBoulderProjectile()
        {
            GameObject original = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Titan/TitanRockProjectile.prefab").WaitForCompletion();
            GameObject prefab = PrefabAPI.InstantiateClone(original, "ElronixBoulderProjectile");

            // Every steering, target-finding, target-holding and anti-gravity component is removed
            // so the boulder neither seeks enemies nor hangs in the air. Gravity on the Rigidbody
            // below then gives it an arc.
            foreach (ProjectileSteerTowardTarget steer in prefab.GetComponentsInChildren<ProjectileSteerTowardTarget>(true))
                UnityEngine.Object.DestroyImmediate(steer);
            foreach (ProjectileDirectionalTargetFinder finder in prefab.GetComponentsInChildren<ProjectileDirectionalTargetFinder>(true))
                UnityEngine.Object.DestroyImmediate(finder);
            foreach (ProjectileSphereTargetFinder finder in prefab.GetComponentsInChildren<ProjectileSphereTargetFinder>(true))
                UnityEngine.Object.DestroyImmediate(finder);
            foreach (AntiGravityForce gravity in prefab.GetComponentsInChildren<AntiGravityForce>(true))
                UnityEngine.Object.DestroyImmediate(gravity);
            foreach (ProjectileTargetComponent target in prefab.GetComponentsInChildren<ProjectileTargetComponent>(true))
                UnityEngine.Object.DestroyImmediate(target);

            // Used only as a source of particle children. The grandparent ghost's own mesh is not
            // copied, only its ParticleSystem objects.
            GameObject grandparentBoulder = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Grandparent/GrandparentMiniBoulderGhost.prefab").WaitForCompletion();
            GameObject customGhost = new GameObject("ElronixBoulderGhost");
            // The ghost is assembled in the scene from a root with a ProjectileGhostController and
            // a child RockMesh scaled 2.8×. The spin component sits on the child, so rotating the
            // rock does not rotate the particle trails attached to the root.
            customGhost.AddComponent<ProjectileGhostController>();
            GameObject rock = new GameObject("RockMesh");
            rock.transform.SetParent(customGhost.transform, false);
            rock.transform.localScale = Vector3.one * 2.8f;
            rock.AddComponent<MeshFilter>().sharedMesh = ElronixAssetPack.RockMesh;
            MeshRenderer rockRenderer = rock.AddComponent<MeshRenderer>();
            // This requires ElronixAssetPack's rock mesh and "rock" material to be loaded before
            // Init. The indexer is used here without a fallback.
            rockRenderer.sharedMaterial = ElronixAssetPack.Materials["rock"];
            rock.AddComponent<ElronixBoulderSpin>();
            if (grandparentBoulder)
            {
                // Each particle object is re-centred on the ghost root and scaled 1.8×, so the
                // trails line up with the larger rock instead of their stock offsets.
                foreach (ParticleSystem ps in grandparentBoulder.GetComponentsInChildren<ParticleSystem>())
                {
                    GameObject child = UnityEngine.Object.Instantiate(ps.gameObject, customGhost.transform, false);
                    child.transform.localPosition = Vector3.zero;
                    child.transform.localScale = Vector3.one * 1.8f;
                }
            }
            // The scene-built ghost is turned into a prefab clone without network registration,
            // and the scene copy is destroyed right away so it does not stay in the first scene.
            GameObject ghost = PrefabAPI.InstantiateClone(customGhost, "ElronixBoulderGhost", false);
            UnityEngine.Object.DestroyImmediate(customGhost);

            // The projectile root's own rock renderers and filters are removed, so only the ghost
            // draws the boulder.
            foreach (MeshRenderer mr in prefab.GetComponentsInChildren<MeshRenderer>(true))
                UnityEngine.Object.DestroyImmediate(mr);
            foreach (MeshFilter mf in prefab.GetComponentsInChildren<MeshFilter>(true))
                UnityEngine.Object.DestroyImmediate(mf);

            ProjectileController controller = prefab.GetComponent<ProjectileController>();
            // The address is cleared and the direct ghostPrefab reference is set, so the custom
            // ghost is the one assigned to the controller.
            controller.ghostPrefabAddress = null;
            controller.ghostPrefab = ghost;
            controller.procCoefficient = 1.0f;

            ProjectileSimple simple = prefab.GetComponent<ProjectileSimple>();
            if (simple)
            {
                // Velocity-over-lifetime and oscillation are disabled and the speed is set once at
                // fire time, which leaves a constant launch speed of 48 that gravity then bends
                // into an arc. The lifetime of 9 seconds limits flights that never hit anything.
                simple.updateAfterFiring = false;
                simple.enableVelocityOverLifetime = false;
                simple.oscillate = false;
                simple.desiredForwardSpeed = 48f;
                simple.lifetime = 9f;
            }

            Rigidbody rb = prefab.GetComponent<Rigidbody>();
            if (rb)
            {
                // Continuous dynamic collision detection keeps a fast boulder from passing through
                // thin geometry between physics steps. The small drag barely slows it.
                rb.useGravity = true;
                rb.isKinematic = false;
                rb.drag = 0.02f;
                rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }

            // The collider radius of 1.35 roughly matches the 2.8× rock mesh, so hits line up with
            // what is drawn.
            SphereCollider col = prefab.GetComponent<SphereCollider>();
            if (col)
                col.radius = 1.35f;

            // The stock impact behaviours are removed before ElronixBoulderImpact is added, so only
            // one handler reacts to a hit.
            ProjectileImpactExplosion oldBoom = prefab.GetComponent<ProjectileImpactExplosion>();
            if (oldBoom)
                UnityEngine.Object.DestroyImmediate(oldBoom);
            ProjectileSingleTargetImpact oldSingle = prefab.GetComponent<ProjectileSingleTargetImpact>();
            if (oldSingle)
                UnityEngine.Object.DestroyImmediate(oldSingle);

            prefab.AddComponent<ElronixBoulderGravity>();
            prefab.AddComponent<ElronixBoulderImpact>();

            // Registration must happen before the prefab is used over the network. The public
            // property is set only after that, so callers never see an unregistered prefab.
            ContentAddition.AddProjectile(prefab);
            BoulderProjectilePrefab = prefab;
        }

        /// <summary>
        /// A small hit effect: a shrunken sunder pop plus a brown dust puff, both scaled by scale.
        /// At the default 1.4 the pop is scaled 0.91 and the dust spreads from a sphere of radius
        /// max(0.25, 2.52×0.4) ≈ 1.0 at speeds of about 3.2 to 7.1.
        /// </summary>
        public static void SpawnImpactBurst(Vector3 pos, float scale = 1.4f)
        {
            SpawnSilentTemplate(_beetleSunderPop, pos, Quaternion.identity, scale * 0.65f, 1.5f);
            // Speed grows with the square root of the scale while size grows linearly, so large
            // puffs look heavier instead of flying proportionally faster. Scale 4 doubles the
            // speed but quadruples the particle size.
            SpawnDustCloudBurst(pos, 1.8f * scale, 8, 6f * Mathf.Sqrt(scale), 0.7f * scale, 1.4f * scale,
                new Color(0.58f, 0.50f, 0.42f, 0.45f));
        }

        public static void SpawnDashStart(Vector3 pos, Vector3 dashDir, float aoeMult)
        {
            // A direction with squared length of 0.0001 or less (length of 0.01 or less) would
            // give LookRotation a zero vector, so identity is used instead. Up is world up, so the
            // effect stays level.
            Quaternion rot = dashDir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dashDir.normalized, Vector3.up) : Quaternion.identity;
            SpawnSilentTemplate(_bisonChargeStart, pos, rot, 1.4f * aoeMult, 1.4f);
            SpawnDustCloudBurst(pos, 2.0f * aoeMult, 12, 9f * Mathf.Sqrt(aoeMult), 0.9f * aoeMult, 1.8f * aoeMult,
                new Color(0.64f, 0.56f, 0.48f, 0.44f));
        }

        /// <summary>
        /// A single footstep effect with no dust. It is meant to be cheap enough to call repeatedly
        /// during a dash.
        /// </summary>
        public static void SpawnDashStep(Vector3 pos, Vector3 dashDir, float aoeMult)
        {
            Quaternion rot = dashDir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dashDir.normalized, Vector3.up) : Quaternion.identity;
            SpawnSilentTemplate(_bisonChargeStep, pos, rot, 1.5f * aoeMult, 1.2f);
        }

        /// <summary>
        /// Same orientation rule as the dash start, with the larger toolbot impact and slightly
        /// faster, larger dust.
        /// </summary>
        public static void SpawnDashRamImpact(Vector3 pos, Vector3 dashDir, float aoeMult)
        {
            Quaternion rot = dashDir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dashDir.normalized, Vector3.up) : Quaternion.identity;
            SpawnSilentTemplate(_toolbotDashImpact, pos, rot, 1.45f * aoeMult, 1.4f);
            SpawnDustCloudBurst(pos, 2.2f * aoeMult, 10, 10f * Mathf.Sqrt(aoeMult), 0.8f * aoeMult, 1.6f * aoeMult,
                new Color(0.68f, 0.58f, 0.46f, 0.46f));
        }

        /// <summary>
        /// Ground-aligned finisher: a directional crack decal stretched along the swing, a ground
        /// slam effect tilted to the surface, a dust burst and six rock chunks thrown upward.
        /// Without ground below, everything is placed at pos with a world-up normal.
        /// </summary>
        public static void SpawnFinisherSmash(Vector3 pos, Vector3 forwardDir, float radius, float aoeMult)
        {
            Vector3 groundPos = pos;
            Vector3 normal = Vector3.up;
            // The ray starts 4 above pos and runs 14 down, so it finds ground from 4 above to 10
            // below the given point. Only world-layer geometry counts.
            if (Physics.Raycast(pos + Vector3.up * 4f, Vector3.down, out RaycastHit hit, 14f, LayerIndex.world.mask))
            {
                groundPos = hit.point;
                normal = hit.normal;
            }

            Vector3 flatForward = new Vector3(forwardDir.x, 0f, forwardDir.z);
            // The vertical part of the swing direction is dropped. A straight up or down swing
            // falls back to world forward so the decal still gets a valid yaw.
            flatForward = flatForward.sqrMagnitude > 0.0001f ? flatForward.normalized : Vector3.forward;
            if (_crackDecalMat)
            {
                GameObject decalObj = new GameObject("ElronixFinisherCrack") { transform = { position = groundPos } };
                float yaw = Mathf.Atan2(flatForward.x, flatForward.z) * Mathf.Rad2Deg;
                // A 90° pitch makes the decal project straight down, and the yaw turns its local Y
                // axis toward the swing direction.
                decalObj.transform.rotation = Quaternion.Euler(90f, yaw, 0f);
                float len = radius * 1.75f;
                // The decal is longer along the swing than across it. Example: radius 8 gives len
                // 14, so 11.9 wide, 16.1 long and max(4, 5.2) = 5.2 deep. The depth floor of 4
                // keeps the projection box tall enough to reach uneven ground.
                decalObj.transform.localScale = new Vector3(len * 0.85f, len * 1.15f, Mathf.Max(4f, radius * 0.65f));
                Decal decal = decalObj.AddComponent<Decal>();
                decal.RenderMode = Decal.DecalRenderMode.Deferred;
                decal.Material = _crackDecalMat;
                decal.DrawAlbedo = true;
                decal.DrawNormalAndGloss = false;
                decal.Fade = 0.88f;
                UnityEngine.Object.Destroy(decalObj, 4.5f);
            }

            SpawnSilentTemplate(_beetleGroundSlam, groundPos, Quaternion.FromToRotation(Vector3.up, normal), Mathf.Max(1f, radius * 0.35f), 2.2f);
            SpawnDustCloudBurst(groundPos + Vector3.up * 0.4f, radius * 0.45f, 16,
                9f * Mathf.Sqrt(aoeMult), 1.0f * aoeMult, 2.2f * aoeMult,
                new Color(0.56f, 0.47f, 0.38f, 0.50f));
            for (int i = 0; i < 6; i++)
            {
                // Negative pitch in Euler angles tilts forward upward, so each chunk starts 20° to
                // 55° above horizontal in a random compass direction.
                Vector3 dir = Quaternion.Euler(UnityEngine.Random.Range(-55f, -20f), UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
                // The extra 0.55 on y is added after taking the absolute value, so every chunk is
                // thrown clearly upward even at the shallowest pitch.
                dir.y = Mathf.Abs(dir.y) + 0.55f;
                SpawnFlyingDebris(groundPos + Vector3.up * 0.35f, dir.normalized * UnityEngine.Random.Range(9f, 16f) * Mathf.Sqrt(aoeMult), 0.32f * aoeMult, 0.8f);
            }
        }

        /// <summary>
        /// Boulder impact: golem explosion and sunder pop templates, a spherical dust shell with a
        /// distortion pulse, 14 rock chunks and, when ground is within reach below, a crater decal.
        /// The templates have a scale floor of 1.2, so small radii still show a visible blast.
        /// </summary>
        public static void SpawnBoulderExplosion(Vector3 center, float radius, float aoeMult)
        {
            SpawnSilentTemplate(_golemExplosion, center, Quaternion.identity, Mathf.Max(1.2f, radius * 0.22f), 2.5f);
            SpawnSilentTemplate(_beetleSunderPop, center, Quaternion.identity, Mathf.Max(1.2f, radius * 0.25f), 2.0f);
            SpawnSphericalSmokeAndDistortion(center, radius, 36,
                new Color(0.54f, 0.45f, 0.36f, 0.52f),
                1.6f * aoeMult, 3.4f * aoeMult, 0.58f);

            // Each chunk starts from a random direction with 0.35 added to its height and a floor
            // of -0.35, so most chunks go up and none go steeply down. Speed is 15 to 28 times
            // sqrt(aoeMult).
            for (int i = 0; i < 14; i++)
            {
                Vector3 dir = UnityEngine.Random.onUnitSphere;
                dir.y = Mathf.Max(-0.35f, dir.y + 0.35f);
                float speed = UnityEngine.Random.Range(15f, 28f) * Mathf.Sqrt(aoeMult);
                SpawnFlyingDebris(center, dir.normalized * speed,
                    UnityEngine.Random.Range(0.55f, 1.0f) * aoeMult, 1.05f);
            }

            if (_crackDecalMat)
            {
                Vector3 rayOrigin = center + Vector3.up * 1.0f;
                // The ray starts 1 above the centre and its reach grows with aoeMult. At aoeMult 1
                // it finds ground up to 4.5 below the centre, so an airburst higher than that
                // leaves no crater.
                if (Physics.Raycast(rayOrigin, Vector3.down, out RaycastHit craterHit, 4.5f * aoeMult + 1.0f, LayerIndex.world.mask))
                {
                    GameObject decal = new GameObject("ElronixBoulderCraterDecal") { transform = { position = craterHit.point, rotation = Quaternion.Euler(90f, UnityEngine.Random.Range(0f, 360f), 0f) } };
                    float w = radius * 1.55f;
                    // A square crater decal 1.55 × radius wide in a random rotation, with a depth
                    // of at least 5.
                    decal.transform.localScale = new Vector3(w, w, Mathf.Max(5f, radius * 0.75f));
                    Decal d = decal.AddComponent<Decal>();
                    d.RenderMode = Decal.DecalRenderMode.Deferred;
                    d.Material = _crackDecalMat;
                    d.DrawAlbedo = true;
                    d.DrawNormalAndGloss = false;
                    d.Fade = 0.92f;
                    UnityEngine.Object.Destroy(decal, 5.5f);
                }
            }
        }

        /// <summary>
        /// Roar effect in layers. A translucent sphere is centred 1.4 above the caster, a flat
        /// ground ring and a tilted sonic ring expand outward while spinning in opposite
        /// directions, then come perimeter dust, war cry and shockwave templates, a spherical dust
        /// and distortion pulse, and a local camera shake.
        /// </summary>
        public static void SpawnRoarBubble(Vector3 center, float radius, float aoeMult)
        {
            Vector3 bubbleCenter = center + Vector3.up * 1.4f;
            Vector3 groundPos = center;
            // Ground is searched from 3 above to 9 below the centre. If nothing is found, the
            // ground ring and dust use the centre itself.
            if (Physics.Raycast(center + Vector3.up * 3f, Vector3.down, out RaycastHit hit, 12f, LayerIndex.world.mask))
                groundPos = hit.point;

            // Blast sphere around the bubble center.
            if (_unitSphereMesh && _roarBubbleMat)
            {
                GameObject sphere = new GameObject("ElronixRoarShockBubble") { transform = { position = bubbleCenter } };
                sphere.AddComponent<MeshFilter>().sharedMesh = _unitSphereMesh;
                MeshRenderer sr = sphere.AddComponent<MeshRenderer>();
                sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                sr.receiveShadows = false;
                // Every renderer gets its own copy of the cached material, so changes made to one
                // instance do not reach the cached source or other spawns.
                sr.sharedMaterial = new Material(_roarBubbleMat);
                // Passes a lifetime of 0.58, the final radius and a tint that matches the bubble
                // material's tint.
                sphere.AddComponent<ElronixRoarShockBubble>().Init(0.58f, radius, new Color(0.92f, 0.56f, 0.38f, 0.85f));
            }

            // Ground ring.
            Material ringMat = GetWindStreakMaterial();
            if (_roarBoundaryRingMesh && ringMat)
            {
                GameObject ground = new GameObject("ElronixRoarGroundRing")
                {
                    transform =
                    {
                        position = groundPos + Vector3.up * 0.22f,
                        rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f)
                    }
                };
                ground.AddComponent<MeshFilter>().sharedMesh = _roarBoundaryRingMesh;
                MeshRenderer gr = ground.AddComponent<MeshRenderer>();
                gr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                gr.receiveShadows = false;
                gr.sharedMaterial = new Material(ringMat);
                // Arguments after the width are start scale, end scale, colour and spin rate. The
                // ring grows from 18% to 100% of radius. The sonic ring below uses a negative rate
                // (-540 against 420), so the two rings turn in opposite directions.
                ground.AddComponent<ElronixFlatSpinSlash>().Init(0.56f, Vector3.one * (radius * 0.18f), Vector3.one * radius, new Color(0.94f, 0.78f, 0.62f, 0.80f), 420f);

                // Extra sonic burst ring for roar identity.
                GameObject sonic = new GameObject("ElronixRoarSonicRing")
                {
                    transform =
                    {
                        position = bubbleCenter,
                        rotation = Quaternion.Euler(UnityEngine.Random.Range(-6f, 6f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-6f, 6f))
                    }
                };
                sonic.AddComponent<MeshFilter>().sharedMesh = _roarBoundaryRingMesh;
                MeshRenderer sonicR = sonic.AddComponent<MeshRenderer>();
                sonicR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                sonicR.receiveShadows = false;
                sonicR.sharedMaterial = new Material(ringMat);
                sonic.AddComponent<ElronixFlatSpinSlash>().Init(0.48f, Vector3.one * (radius * 0.2f), Vector3.one * radius, new Color(0.96f, 0.72f, 0.54f, 0.72f), -540f);
            }

            // Perimeter dust ring.
            SpawnRoarGroundDustRing(groundPos + Vector3.up * 0.25f, radius, aoeMult);

            // Effects lifted to bubble center.
            SpawnSilentTemplate(_warCryActivation, bubbleCenter, Quaternion.identity, Mathf.Max(1f, radius * 0.22f), 2.0f);
            SpawnSilentTemplate(_clayShockwave, bubbleCenter, Quaternion.identity, Mathf.Max(1f, radius * 0.28f), 2.0f);
            SpawnSphericalSmokeAndDistortion(bubbleCenter, radius, 40,
                new Color(0.80f, 0.64f, 0.50f, 0.40f),
                1.4f * aoeMult, 3.0f * aoeMult, 0.52f);
            // Shake amplitude 0.75 at 22 Hz for 0.32 seconds, felt within 1.8 × radius of the
            // bubble centre.
            ShakeEmitter.CreateSimpleShakeEmitter(bubbleCenter, new Wave { amplitude = 0.75f, frequency = 22f, cycleOffset = 0f }, 0.32f, radius * 1.8f, true);
        }

        /// <summary>
        /// Two dust bursts on the ground: a wall of puffs along the roar's outer edge and a fast
        /// outward push from the centre that reaches that edge as it slows. It returns early only
        /// when none of the three dust materials loaded.
        /// </summary>
        private static void SpawnRoarGroundDustRing(Vector3 pos, float radius, float aoeMult)
        {
            // Opaque dust first for a denser look, then generic dust, then smoke.
            Material mat = _opaqueDustMat ? _opaqueDustMat : (_dustCloudMat ? _dustCloudMat : _smokeMat);
            if (!mat) return;

            // Perimeter fill wall
            {
                GameObject go = new GameObject("ElronixRoarPerimeterDust");
                go.transform.position = pos;
                // Circle shapes lie in the emitter's local XY plane. A 90° pitch lays the circle
                // flat on the ground, and the particles leave along the circle's radius.
                go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                ParticleSystem ps = go.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.loop = false; main.playOnAwake = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.48f, 0.82f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(1.8f * Mathf.Sqrt(aoeMult), 3.6f * Mathf.Sqrt(aoeMult));
                main.startSize = new ParticleSystem.MinMaxCurve(1.4f * aoeMult, 2.7f * aoeMult);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.startColor = new Color(0.76f, 0.65f, 0.54f, 0.46f);
                var emission = ps.emission;
                emission.enabled = true;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
                emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 48) });
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Circle;
                // A radius of 0.94R with a thickness of 0.1 emits only from the outer tenth of the
                // circle, so the 48 puffs form a ring just inside the roar edge instead of filling
                // the disc.
                shape.radius = radius * 0.94f;
                shape.radiusThickness = 0.1f;
                var color = ps.colorOverLifetime; color.enabled = true;
                Gradient grad = new Gradient();
                grad.SetKeys(
                    new[] { new GradientColorKey(new Color(0.8f, 0.68f, 0.56f), 0f), new GradientColorKey(new Color(0.56f, 0.47f, 0.38f), 1f) },
                    new[] { new GradientAlphaKey(0.48f, 0f), new GradientAlphaKey(0f, 1f) });
                color.color = grad;
                var size = ps.sizeOverLifetime; size.enabled = true;
                // Size runs from 0.55 to 1.4 times the start size on an ease curve, so the puffs
                // billow as they fade.
                size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 0.55f, 1f, 1.4f));
                ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
                pr.renderMode = ParticleSystemRenderMode.Billboard;
                pr.sharedMaterial = mat;
                ps.Play();
                // The 1.2-second destroy outlasts the longest start lifetime of 0.82, so no
                // particle is cut off.
                UnityEngine.Object.Destroy(go, 1.2f);
            }

            // Strong outward impulse
            {
                GameObject go = new GameObject("ElronixRoarOutwardDust");
                go.transform.position = pos;
                go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                ParticleSystem ps = go.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.loop = false; main.playOnAwake = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.42f, 0.62f);
                // The speed is chosen to cover 92% of the radius in 0.48 seconds. Example: radius
                // 12 gives 23, so start speeds range from about 17.9 to 24.2.
                float outSpeed = (radius * 0.92f) / 0.48f;
                main.startSpeed = new ParticleSystem.MinMaxCurve(outSpeed * 0.78f, outSpeed * 1.05f);
                main.startSize = new ParticleSystem.MinMaxCurve(1.1f * aoeMult, 2.2f * aoeMult);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.startColor = new Color(0.78f, 0.68f, 0.56f, 0.42f);
                var emission = ps.emission;
                emission.enabled = true;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
                emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 32) });
                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Circle;
                // The emission circle scales with aoeMult rather than radius, so the push always
                // starts near the caster.
                shape.radius = 0.8f * aoeMult;
                shape.radiusThickness = 0.25f;
                var veloLimit = ps.limitVelocityOverLifetime;
                veloLimit.enabled = true;
                // Speeds above 0.85 × outSpeed are damped by 35% per update, so the fastest puffs
                // slow down near the edge instead of shooting past it.
                veloLimit.dampen = 0.35f;
                veloLimit.limit = new ParticleSystem.MinMaxCurve(outSpeed * 0.85f);
                var color = ps.colorOverLifetime; color.enabled = true;
                Gradient grad = new Gradient();
                grad.SetKeys(
                    new[] { new GradientColorKey(new Color(0.8f, 0.68f, 0.56f), 0f), new GradientColorKey(new Color(0.56f, 0.47f, 0.38f), 1f) },
                    new[] { new GradientAlphaKey(0.48f, 0f), new GradientAlphaKey(0f, 1f) });
                color.color = grad;
                ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
                pr.renderMode = ParticleSystemRenderMode.Billboard;
                pr.sharedMaterial = mat;
                ps.Play();
                UnityEngine.Object.Destroy(go, 1.1f);
            }
        }

        /// <summary>
        /// Spin attack: five flat streak rings stacked around a point 1.85 above the caster, each
        /// widening and spinning at its own rate, plus two dust circles. When the ring mesh or wind
        /// material is missing, only the dust is spawned.
        /// </summary>
        public static void SpawnSpinVortex(Vector3 center, float radius, float aoeMult)
        {
            Vector3 pos = center + Vector3.up * 1.85f;

            // Five stacked vortex streamer rings with alternating spin
            Material windMat = GetWindStreakMaterial();
            if (_flatSpinRingMesh && windMat)
            {
                // These five arrays are read in parallel by index, with the loop bound taken from
                // ringMul, so all of them must keep the same length. Inner rings are smaller,
                // lower and narrower, and the outer rings rise above them.
                float[] ringMul = { 0.48f, 0.60f, 0.71f, 0.81f, 0.90f };
                float[] ringY = { -0.38f, -0.18f, 0.02f, 0.22f, 0.42f };
                float[] ringWidth = { 0.26f, 0.29f, 0.32f, 0.34f, 0.36f };
                // The signs alternate, so neighbouring rings turn in opposite directions at 740 to
                // 1120 units per second, and the inner rings turn fastest.
                float[] spinSpeed = { -1120f, 940f, -860f, 780f, -740f };
                float[] ringAlpha = { 0.56f, 0.64f, 0.74f, 0.68f, 0.58f };

                for (int i = 0; i < ringMul.Length; i++)
                {
                    // Example: radius 10 for ring 0 gives r = 4.8, so the ring scales from 3.74 to
                    // about 5.33, ending just past 48% of the radius.
                    float r = radius * ringMul[i];
                    GameObject ring = new GameObject($"ElronixSpinSlash_{i}")
                    {
                        transform = {
                            position = pos + Vector3.up * ringY[i],
                            rotation = Quaternion.Euler(UnityEngine.Random.Range(-7f, 7f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-7f, 7f))
                        }
                    };
                    ring.AddComponent<MeshFilter>().sharedMesh = _flatSpinRingMesh;
                    MeshRenderer ringR = ring.AddComponent<MeshRenderer>();
                    ringR.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    ringR.receiveShadows = false;
                    ringR.sharedMaterial = new Material(windMat);
                    ring.AddComponent<ElronixFlatSpinSlash>().Init(
                        ringWidth[i],
                        Vector3.one * (r * 0.78f),
                        Vector3.one * (r * 1.11f),
                        new Color(0.95f, 0.9f, 0.82f, ringAlpha[i]),
                        spinSpeed[i]);
                }
            }

            // Dust: inner circle plus a wider, slightly raised one
            SpawnSpinDustCircle(pos, radius * 0.50f, 14, aoeMult);
            // The outer circle sits 0.15 higher with 20 puffs at 78% of the radius. The inner
            // circle has 14 puffs at 50%.
            SpawnSpinDustCircle(pos + Vector3.up * 0.15f, radius * 0.78f, 20, aoeMult);
        }

        /// <summary>
        /// A single flat burst of count puffs from a thin circle edge (thickness 0.08) with a
        /// 1-second lifetime. Same orientation reasoning as the roar perimeter dust.
        /// </summary>
        private static void SpawnSpinDustCircle(Vector3 pos, float circleRadius, int count, float aoeMult)
        {
            Material mat = _dustCloudMat ? _dustCloudMat : _smokeMat;
            if (!mat) return;
            GameObject go = new GameObject("ElronixSpinDustCircle");
            go.transform.position = pos; go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = false; main.playOnAwake = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.32f, 0.56f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(1.4f * Mathf.Sqrt(aoeMult), 3.0f * Mathf.Sqrt(aoeMult));
            main.startSize = new ParticleSystem.MinMaxCurve(0.55f * aoeMult, 1.2f * aoeMult);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = new Color(0.74f, 0.66f, 0.58f, 0.38f);
            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            // Burst counts are shorts. Callers pass 14 and 20, well inside that range.
            emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)count) });
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = circleRadius; shape.radiusThickness = 0.08f;
            var color = ps.colorOverLifetime; color.enabled = true;
            Gradient grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(new Color(0.76f, 0.68f, 0.58f), 0f), new GradientColorKey(new Color(0.55f, 0.48f, 0.40f), 1f) },
                new[] { new GradientAlphaKey(0.42f, 0f), new GradientAlphaKey(0f, 1f) });
            color.color = grad;
            ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
            pr.renderMode = ParticleSystemRenderMode.Billboard; pr.sharedMaterial = mat;
            ps.Play(); UnityEngine.Object.Destroy(go, 1.0f);
        }

        /// <summary>
        /// A terrain slam at the origin followed by a wave runner object. The runner carries all
        /// the step parameters and callbacks, so the caller gets the segment hit and completion
        /// callbacks from it rather than from this method.
        /// </summary>
        public static void SpawnSpecialSlamAndWave(Vector3 origin, Vector3 forwardDir, float width, float height, float stepDist, int segments, bool isMega, float aoeMult, Action<Vector3, Vector3> onSegmentHit = null, Action onComplete = null)
        {
            // The slam radius is 85% of the wave width, so the opening crater is slightly narrower
            // than the wave it starts.
            SpawnTerrainSlam(origin, width * 0.85f, isMega, aoeMult);
            GameObject waveRunner = new GameObject("ElronixForwardWave");
            waveRunner.AddComponent<ElronixForwardWaveRunner>().Init(origin, forwardDir, width, stepDist, segments, isMega, aoeMult, onSegmentHit, onComplete);
        }

        /// <summary>
        /// Rage burst 2 above the caster: war cry template, 40 falling embers and a dark red dust
        /// puff. Only the war cry scale depends on radius, and the embers and dust have fixed
        /// sizes.
        /// </summary>
        public static void SpawnBerserkEruption(Vector3 center, float radius)
        {
            Vector3 pos = center + Vector3.up * 2.0f;
            SpawnSilentTemplate(_warCryActivation, pos, Quaternion.identity, Mathf.Max(1f, radius * 0.30f), 2.0f);

            if (_sparkMat)
            {
                GameObject embers = new GameObject("ElronixBerserkEmberBurst");
                embers.transform.position = pos;
                ParticleSystem ps = embers.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.loop = false; main.playOnAwake = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.55f, 1.05f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(6f, 14f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.42f);
                // A light gravity modifier of 0.25 lets the embers arc and sink slowly. The
                // two-colour start gradient picks each ember's colour at random between deep red
                // and orange.
                main.gravityModifier = new ParticleSystem.MinMaxCurve(0.25f);
                main.startColor = new ParticleSystem.MinMaxGradient(
                    new Color(1f, 0.18f, 0.08f, 0.95f),
                    new Color(1f, 0.54f, 0.14f, 0.90f)
                );

                var emission = ps.emission;
                emission.enabled = true;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
                emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 40) });

                var shape = ps.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                shape.radius = 1.2f;

                var color = ps.colorOverLifetime;
                color.enabled = true;
                Gradient grad = new Gradient();
                grad.SetKeys(
                    new[] { new GradientColorKey(new Color(1f, 0.25f, 0.10f), 0f), new GradientColorKey(new Color(0.80f, 0.10f, 0.05f), 1f) },
                    new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) }
                );
                color.color = grad;

                ParticleSystemRenderer pr = embers.GetComponent<ParticleSystemRenderer>();
                pr.renderMode = ParticleSystemRenderMode.Billboard;
                pr.sharedMaterial = _sparkMat;
                ps.Play();
                UnityEngine.Object.Destroy(embers, 1.5f);
            }

            // A darker red-brown dust than the earth bursts, with an alpha of 0.34 so it tints
            // rather than hides the embers.
            SpawnDustCloudBurst(pos, 1.5f, 18, 6.5f, 1.1f, 2.2f,
                new Color(0.42f, 0.10f, 0.08f, 0.34f));
        }

        /// <summary>
        /// The shared dust puff: one burst of particles from a small sphere that grow and fade over
        /// about half a second. Any missing material makes it a no-op. Callers set colour, count,
        /// speed and size, and the rest is fixed.
        /// </summary>
        private static void SpawnDustCloudBurst(Vector3 pos, float radius, int count, float speed, float sizeMin, float sizeMax, Color color)
        {
            Material mat = _dustCloudMat ? _dustCloudMat : _smokeMat;
            if (!mat) return;

            GameObject go = new GameObject("ElronixDustBurst");
            go.transform.position = pos;
            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = false;
            main.playOnAwake = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.85f);
            // Start speeds range from 45% of speed up to the full speed, so a burst spreads
            // unevenly instead of forming a clean shell.
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.45f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(sizeMin, sizeMax);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.gravityModifier = new ParticleSystem.MinMaxCurve(0.08f);
            main.startColor = color;

            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
            // The count is clamped to 1 to 80 before the cast to short, so zero or negative counts
            // still emit one puff and large counts are capped.
            emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)Mathf.Clamp(count, 1, 80)) });

            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            // The emitter sphere is 40% of the requested radius, with a floor of 0.25 so tiny
            // radii still spread the puffs.
            shape.radius = Mathf.Max(0.25f, radius * 0.4f);

            var colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient grad = new Gradient();
            // The end colour is 80% of the start colour. The alpha keys run from the colour's own
            // alpha to 0, so each caller's alpha sets the peak opacity.
            grad.SetKeys(
                new[] { new GradientColorKey(color, 0f), new GradientColorKey(color * 0.8f, 1f) },
                new[] { new GradientAlphaKey(color.a, 0f), new GradientAlphaKey(0f, 1f) }
            );
            colorOverLifetime.color = grad;

            var sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 0.65f, 1f, 1.55f));

            ParticleSystemRenderer pr = go.GetComponent<ParticleSystemRenderer>();
            pr.renderMode = ParticleSystemRenderMode.Billboard;
            pr.sharedMaterial = mat;
            ps.Play();
            // The 1.4-second destroy outlasts the 0.85 maximum lifetime.
            UnityEngine.Object.Destroy(go, 1.4f);
        }

        /// <summary>
        /// A spherical blast shell: dust thrown outward so it reaches roughly radius by the end of
        /// duration, plus a single distortion sprite that grows to just under twice the radius and
        /// fades. Either layer is skipped if its material is missing.
        /// </summary>
        private static void SpawnSphericalSmokeAndDistortion(Vector3 center, float radius, int dustCount, Color dustColor, float smokeSizeMin, float smokeSizeMax, float duration)
        {
            Material dustMat = _opaqueDustMat ? _opaqueDustMat : (_dustCloudMat ? _dustCloudMat : _smokeMat);
            if (dustMat)
            {
                GameObject dust = new GameObject("ElronixSphericalDust");
                dust.transform.position = center;
                ParticleSystem dust_ps = dust.AddComponent<ParticleSystem>();
                var main = dust_ps.main;
                main.loop = false;
                main.playOnAwake = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(duration * 0.85f, duration * 1.25f);
                // The speed is chosen to reach radius in duration, with the divisor floored at
                // 0.25 to avoid huge or infinite speeds. Example: radius 10 and duration 0.58 give
                // about 17.2, so start speeds range from about 11.2 to 18.1.
                float outSpeed = radius / Mathf.Max(0.25f, duration);
                main.startSpeed = new ParticleSystem.MinMaxCurve(outSpeed * 0.65f, outSpeed * 1.05f);
                main.startSize = new ParticleSystem.MinMaxCurve(smokeSizeMin, smokeSizeMax);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.startColor = dustColor;

                var emission = dust_ps.emission;
                emission.enabled = true;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
                // Clamped to 4 to 80 before the short cast, so the shell never becomes too sparse
                // to read as a sphere.
                emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, (short)Mathf.Clamp(dustCount, 4, 80)) });

                var shape = dust_ps.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere;
                // The shell starts from a small sphere of 12% of the radius, at least 0.4.
                shape.radius = Mathf.Max(0.4f, radius * 0.12f);

                // Keep dust expanding for the full wave lifetime instead of
                // bunching around the hit as particles race outward and expire.
                var velocity = dust_ps.limitVelocityOverLifetime;
                velocity.enabled = true;
                velocity.dampen = 0.28f;
                velocity.limit = new ParticleSystem.MinMaxCurve(outSpeed * 0.9f);

                var colorOverLifetime = dust_ps.colorOverLifetime;
                colorOverLifetime.enabled = true;
                Gradient grad = new Gradient();
                grad.SetKeys(
                    new[] { new GradientColorKey(dustColor, 0f), new GradientColorKey(dustColor * 0.75f, 1f) },
                    new[] { new GradientAlphaKey(dustColor.a, 0f), new GradientAlphaKey(0f, 1f) }
                );
                colorOverLifetime.color = grad;

                var sizeOverLifetime = dust_ps.sizeOverLifetime;
                sizeOverLifetime.enabled = true;
                sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 0.55f, 1f, 1.45f));

                ParticleSystemRenderer pr = dust.GetComponent<ParticleSystemRenderer>();
                pr.renderMode = ParticleSystemRenderMode.Billboard;
                pr.sharedMaterial = dustMat;
                dust_ps.Play();
                // Lifetimes reach 1.25 × duration, and the object is destroyed at 1.6 × duration,
                // so every particle finishes.
                UnityEngine.Object.Destroy(dust, duration * 1.6f);
            }

            if (_distortionMat)
            {
                GameObject pulse = new GameObject("ElronixDistortionPulse");
                pulse.transform.position = center;
                ParticleSystem ps = pulse.AddComponent<ParticleSystem>();
                var main = ps.main;
                main.loop = false;
                main.playOnAwake = true;
                main.startLifetime = duration * 0.8f;
                main.startSpeed = 0f;
                // The sprite is 1.95 × radius across at full size, and the size curve starts it at
                // 15% so the distortion appears to expand from the centre.
                main.startSize = radius * 1.95f;
                main.startColor = new Color(1f, 1f, 1f, 0.85f);

                var emission = ps.emission;
                emission.enabled = true;
                emission.rateOverTime = new ParticleSystem.MinMaxCurve(0f);
                emission.SetBursts(new ParticleSystem.Burst[] { new ParticleSystem.Burst(0f, 1) });

                var size = ps.sizeOverLifetime;
                size.enabled = true;
                // The ease curve rises from 0.15 to 1 over the particle's life.
                size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 0.15f, 1f, 1f));

                var color = ps.colorOverLifetime;
                color.enabled = true;
                Gradient grad = new Gradient();
                grad.SetKeys(
                    new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                    new[] { new GradientAlphaKey(0.85f, 0f), new GradientAlphaKey(0f, 1f) }
                );
                color.color = grad;

                ParticleSystemRenderer pr = pulse.GetComponent<ParticleSystemRenderer>();
                pr.renderMode = ParticleSystemRenderMode.Billboard;
                pr.sharedMaterial = _distortionMat;
                ps.Play();
                // The single particle lives 0.8 × duration, and the extra 0.3 seconds of margin
                // ensures it ends before its object is removed.
                UnityEngine.Object.Destroy(pulse, duration + 0.3f);
            }
        }

        /// <summary>
        /// Spawns one thrown rock chunk that the ElronixFlyingDebris component drives from the
        /// given velocity and lifetime. Unlike SpawnRockSpike it checks for the pack's rock mesh
        /// and material and does nothing when either is missing.
        /// </summary>
        private static void SpawnFlyingDebris(Vector3 startPos, Vector3 velocity, float scale, float lifetime)
        {
            if (!ElronixAssetPack.RockMesh || !ElronixAssetPack.Materials.TryGetValue("rock", out Material rockMat)) return;

            GameObject debris = new GameObject("ElronixRockDebris")
            {
                transform =
                {
                    position = startPos,
                    rotation = UnityEngine.Random.rotation,
                    localScale = Vector3.one * scale
                }
            };
            debris.AddComponent<MeshFilter>().sharedMesh = ElronixAssetPack.RockMesh;
            MeshRenderer mr = debris.AddComponent<MeshRenderer>();
            mr.sharedMaterial = rockMat;

            debris.AddComponent<ElronixFlyingDebris>().Init(velocity, scale, lifetime);
        }

        /// <summary>
        /// Circular ground slam: a crack decal in a random rotation, slam and parent slam templates
        /// tilted to the ground normal, a dust burst, and rock spikes placed around a ring, each
        /// dropped onto the ground by its own raycast. isMega raises the dust, spike count, spike
        /// size and decal persistence.
        /// </summary>
        public static void SpawnTerrainSlam(Vector3 center, float radius, bool isMega, float aoeMult = 1f)
        {
            Vector3 groundPos = center;
            Vector3 normal = Vector3.up;
            // Same ground search as the finisher: from 4 above to 10 below, world layer only,
            // falling back to the centre and world up.
            if (Physics.Raycast(center + Vector3.up * 4f, Vector3.down, out RaycastHit hit, 14f, LayerIndex.world.mask))
            {
                groundPos = hit.point;
                normal = hit.normal;
            }

            if (_crackDecalMat)
            {
                GameObject decalObj = new GameObject("ElronixCrackDecal") { transform = { position = groundPos, rotation = Quaternion.Euler(90f, UnityEngine.Random.Range(0f, 360f), 0f) } };
                float sz = radius * 2.25f;
                // Example: radius 6 gives a 13.5 × 13.5 decal with depth max(5, 5.4) = 5.4.
                decalObj.transform.localScale = new Vector3(sz, sz, Mathf.Max(5f, radius * 0.9f));
                Decal decal = decalObj.AddComponent<Decal>();
                decal.RenderMode = Decal.DecalRenderMode.Deferred;
                decal.Material = _crackDecalMat;
                decal.DrawAlbedo = true;
                decal.DrawNormalAndGloss = false;
                // Mega slams draw the crack at full fade and keep it 8 seconds instead of 5.5.
                decal.Fade = isMega ? 1.0f : 0.9f;
                UnityEngine.Object.Destroy(decalObj, isMega ? 8.0f : 5.5f);
            }

            // Both templates share the ground-aligned rotation, so on a slope they tilt with the
            // surface. Their separate scale floors keep them visible at small radii.
            Quaternion normalRot = Quaternion.FromToRotation(Vector3.up, normal);
            SpawnSilentTemplate(_beetleGroundSlam, groundPos, normalRot, Mathf.Max(1.2f, radius * 0.35f), 2.5f);
            SpawnSilentTemplate(_parentSlam, groundPos, normalRot, Mathf.Max(1.0f, radius * 0.28f), 2.5f);
            SpawnDustCloudBurst(groundPos + Vector3.up * 0.5f, radius * 0.6f, isMega ? 28 : 18,
                (isMega ? 14f : 10f) * Mathf.Sqrt(aoeMult), 1.4f * aoeMult, 3.0f * aoeMult,
                new Color(0.55f, 0.46f, 0.36f, 0.50f));

            int spikeCount = isMega ? 16 : 10;
            for (int i = 0; i < spikeCount; i++)
            {
                // The spikes are spread evenly by angle, each jittered by up to ±0.18 rad (about
                // ±10°) and placed 32% to 88% of the way out, so the ring looks irregular but
                // never clumps on one side.
                float angle = (i / (float)spikeCount) * Mathf.PI * 2f + UnityEngine.Random.Range(-0.18f, 0.18f);
                float dist = radius * UnityEngine.Random.Range(0.32f, 0.88f);
                Vector3 offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * dist;
                Vector3 rayOrigin = groundPos + offset + Vector3.up * 6f;
                // Each spike gets its own downward ray from 6 above, reaching 8 below ground
                // level, so spikes sit on the real terrain. A spike whose ray misses is skipped,
                // which can leave gaps near ledges.
                if (Physics.Raycast(rayOrigin, Vector3.down, out RaycastHit spikeHit, 14f, LayerIndex.world.mask))
                {
                    float spikeScale = (isMega ? UnityEngine.Random.Range(1.4f, 2.3f) : UnityEngine.Random.Range(0.9f, 1.5f)) * aoeMult;
                    SpawnRockSpike(spikeHit.point, spikeHit.normal, spikeScale);
                    // Only even indices get a sunder pop, half the spikes: 5 for a normal slam and
                    // 8 for a mega slam.
                    if (i % 2 == 0)
                        SpawnSilentTemplate(_beetleSunderPop, spikeHit.point, Quaternion.FromToRotation(Vector3.up, spikeHit.normal), Mathf.Max(0.9f, radius * 0.22f), 1.8f);
                }
            }
        }

        /// <summary>
        /// Starts only the wave runner, without the opening slam that SpawnSpecialSlamAndWave adds.
        /// The runner then steps forward and calls back into SpawnForwardSegmentVisuals and the
        /// optional callbacks.
        /// </summary>
        public static void SpawnForwardSlamWave(Vector3 origin, Vector3 forwardDir, float width, float stepDist, int segments, bool isMega, float aoeMult = 1f, Action<Vector3, Vector3> onSegmentHit = null, Action onComplete = null)
        {
            GameObject runner = new GameObject("ElronixForwardWave");
            runner.AddComponent<ElronixForwardWaveRunner>()
                .Init(origin, forwardDir, width, stepDist, segments, isMega, aoeMult, onSegmentHit, onComplete);
        }

        /// <summary>
        /// Visuals for one step of the forward wave at an already-found ground point: a crack decal
        /// aligned with the wave, a sunder pop, a dust puff, a rock spike on each side and a sound
        /// on every third step. index is the step number and only drives the sound cadence.
        /// </summary>
        internal static void SpawnForwardSegmentVisuals(Vector3 groundPos, Vector3 groundNormal, Vector3 forwardDir, float width, float stepDist, bool isMega, float aoeMult, int index)
        {
            if (_crackDecalMat)
            {
                GameObject decalObj = new GameObject("ElronixWaveCrackDecal") { transform = { position = groundPos } };
                // The yaw comes from the horizontal part of forwardDir, so the decal's long axis
                // follows the wave. Its length of 1.45 × stepDist makes neighbouring decals
                // overlap and form a continuous crack.
                float yaw = Mathf.Atan2(forwardDir.x, forwardDir.z) * Mathf.Rad2Deg;
                decalObj.transform.rotation = Quaternion.Euler(90f, yaw, 0f);
                decalObj.transform.localScale = new Vector3(width * 1.25f, stepDist * 1.45f, Mathf.Max(5f, width * 0.65f));
                Decal decal = decalObj.AddComponent<Decal>();
                decal.RenderMode = Decal.DecalRenderMode.Deferred;
                decal.Material = _crackDecalMat;
                decal.DrawAlbedo = true;
                decal.DrawNormalAndGloss = false;
                decal.Fade = isMega ? 1.0f : 0.9f;
                UnityEngine.Object.Destroy(decalObj, isMega ? 7.5f : 5.0f);
            }

            // The pop is tilted to the ground normal reported for this step, not to world up.
            SpawnSilentTemplate(_beetleSunderPop, groundPos, Quaternion.FromToRotation(Vector3.up, groundNormal), Mathf.Max(1.0f, width * 0.28f), 1.8f);
            SpawnDustCloudBurst(groundPos + Vector3.up * 0.35f, width * 0.35f, isMega ? 10 : 7,
                8f * Mathf.Sqrt(aoeMult), 1.0f * aoeMult, 2.2f * aoeMult,
                new Color(0.56f, 0.47f, 0.37f, 0.45f));

            // The cross product of world up and forward gives the sideways axis. The loop visits
            // side = -1 and side = 1, placing a spike about 34% of the width out on each side,
            // with ±25% jitter.
            Vector3 sideDir = Vector3.Cross(Vector3.up, forwardDir).normalized;
            for (int side = -1; side <= 1; side += 2)
            {
                Vector3 sideOrigin = groundPos + sideDir * (side * width * 0.34f * UnityEngine.Random.Range(0.75f, 1.15f)) + Vector3.up * 6f;
                // The ray starts 6 above and reaches 10 below the wave's ground height. A miss
                // drops that side's spike.
                if (Physics.Raycast(sideOrigin, Vector3.down, out RaycastHit hit, 16f, LayerIndex.world.mask))
                {
                    float size = (isMega ? UnityEngine.Random.Range(1.45f, 2.35f) : UnityEngine.Random.Range(1.0f, 1.65f)) * aoeMult;
                    SpawnRockSpike(hit.point, hit.normal, size);
                }
            }

            // Indices 0, 3, 6 and so on play the sound, which keeps a long wave from stacking the
            // same clip every step.
            if (index % 3 == 0)
            {
                ElronixSoundPlayer.PlayAtPosition("sunder_2", groundPos, 0.78f, 38f, 0.94f, 1.06f);
            }
        }

        /// <summary>
        /// Attaches a charge-glow object to the given hand and returns its component, or null when
        /// there is no hand. The glow template may be null if both charge prefabs failed to load.
        /// The caller owns the returned object, since it lives on the hand and is not timed for
        /// destruction here.
        /// </summary>
        public static ElronixBoulderHandCharge CreateBoulderHandCharge(Transform handL)
        {
            if (!handL) return null;
            GameObject chargeObj = new GameObject("ElronixBoulderHandCharge");
            // SetParent with worldPositionStays false, followed by a small local offset, places
            // the glow just in front of and above the hand's pivot, and it follows the hand from
            // then on.
            chargeObj.transform.SetParent(handL, false);
            chargeObj.transform.localPosition = new Vector3(0f, 0.08f, 0.12f);
            ElronixBoulderHandCharge charge = chargeObj.AddComponent<ElronixBoulderHandCharge>();
            charge.Init(_boulderMaxChargeGlow, _sparkMat);
            return charge;
        }

        /// <summary>
        /// Places one rock spike along the surface normal, initially sunk below ground by 0.9 ×
        /// spikeScale. It hands the true ground point and normal to ElronixSpikeErupt, which drives
        /// the spike from there. Unlike SpawnFlyingDebris it does not guard against a missing rock
        /// mesh or material.
        /// </summary>
        public static void SpawnRockSpike(Vector3 groundPos, Vector3 normal, float spikeScale)
        {
            // The random tilt of ±18° and the random spin are applied after aligning to the
            // normal, so the variation is relative to the slope. The scale makes the rock taller
            // than it is wide (1.55 against 0.85).
            GameObject spike = new GameObject("ElronixRockSpike")
            {
                transform =
                {
                    position = groundPos - normal * (0.9f * spikeScale),
                    rotation = Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(UnityEngine.Random.Range(-18f, 18f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-18f, 18f)),
                    localScale = new Vector3(0.85f, 1.55f, 0.85f) * spikeScale
                }
            };
            spike.AddComponent<MeshFilter>().sharedMesh = ElronixAssetPack.RockMesh;
            MeshRenderer mr = spike.AddComponent<MeshRenderer>();
            mr.sharedMaterial = ElronixAssetPack.Materials["rock"];
            spike.AddComponent<ElronixSpikeErupt>().Init(groundPos, normal, spikeScale);
        }
    }
}
