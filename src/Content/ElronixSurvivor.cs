/*
 * Builds and registers a playable survivor at load time. It creates three buffs and hands them to
 * ElronixRageController, then adds the language tokens. It clones the game's CrocoBody into a
 * networked body prefab stripped of its Croco components, builds a separate lobby display prefab,
 * and fills four skill families before creating the SurvivorDef. BuildModelHierarchy produces the
 * shared rig of bones, meshes and weapon props for both prefabs, and AttachSkins turns that rig's
 * renderers into a default skin and a Sergeant skin by switching objects on and off. A hook on
 * BodyCatalog.Init records the body index once the catalog exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using DordaRio.Assets;
using DordaRio.Components;
using DordaRio.SkillStates;

namespace DordaRio.Content
{
    public static class ElronixSurvivor
    {
        /// <summary>
        /// ModelScale is applied to the in-game model root and DisplayModelScale to the lobby one.
        /// Every bone, hitbox, hurtbox and anchor is parented under that root, so every local
        /// offset in this class is multiplied by the scale. For example, a local offset of 1.5 on
        /// the body model lands about 2.59 units away.
        /// </summary>
        public const float ModelScale = 1.725f;
        public const float DisplayModelScale = 1.15f;
        /// <summary>
        /// Both values are written to the kinematic motor and to the CapsuleCollider so the two
        /// agree. ModelBase is then lowered by half the height to the capsule's bottom: a height of
        /// 4 gives y = -2.
        /// </summary>
        public const float CapsuleHeight = 4f;
        public const float CapsuleRadius = 1.2f;
        /// <summary>
        /// These three properties stay null until Init has run their builder methods, and each
        /// builder assigns its property once.
        /// </summary>
        public static GameObject BodyPrefab { get; private set; }
        public static GameObject DisplayPrefab { get; private set; }
        public static SurvivorDef ElronixSurvivorDef { get; private set; }
        public static BodyIndex ElronixBodyIndex { get; private set; } = BodyIndex.None;

        /// <summary>
        /// The order of steps matters. RegisterSkills reads the SkillLocator on BodyPrefab, and
        /// RegisterSurvivor needs both prefabs, so both must follow the prefab builders.
        /// RegisterBuffs and the model code index ElronixAssetPack, which must already be loaded. A
        /// second call would create and register a second set of content and subscribe the hook
        /// again.
        /// </summary>
        public static void Init()
        {
            RegisterBuffs();
            RegisterLanguage();
            BuildBodyPrefab();
            BuildDisplayPrefab();
            RegisterSkills();
            RegisterSurvivor();
            // The On hook wraps RoR2's BodyCatalog.Init. BodyCatalog_Init receives the original
            // method as orig and must invoke it itself.
            On.RoR2.BodyCatalog.Init += BodyCatalog_Init;
        }

        /// <summary>
        /// The lookup sits after yield return orig(), so it is reached only after the original
        /// catalog initialization has been enumerated and the catalog can resolve names.
        /// </summary>
        private static IEnumerator BodyCatalog_Init(On.RoR2.BodyCatalog.orig_Init orig)
        {
            yield return orig();
            // The name must match the one given to InstantiateClone in BuildBodyPrefab. Until this
            // runs, ElronixBodyIndex stays BodyIndex.None.
            ElronixBodyIndex = BodyCatalog.FindBodyIndex("ElronixBody");
        }

        /// <summary>
        /// Creates three BuffDefs and registers each through R2API's ContentAddition. Each one is
        /// stored in a static field on ElronixRageController, which is how that controller reaches
        /// them. The two sprite keys must exist in ElronixAssetPack.Sprites.
        /// </summary>
        private static void RegisterBuffs()
        {
            var buff = ScriptableObject.CreateInstance<BuffDef>();
            buff.name = "ElronixRageStack";
            // Only this buff can stack, so only it can carry a count above one. The other two are
            // simply present or absent.
            buff.canStack = true;
            buff.isDebuff = false;
            buff.buffColor = new Color(0.95f, 0.45f, 0.18f);
            buff.iconSprite = ElronixAssetPack.Sprites["icon_passive"];
            ContentAddition.AddBuffDef(buff);
            ElronixRageController.RageStackBuff = buff;

            var maxRageBuff = ScriptableObject.CreateInstance<BuffDef>();
            maxRageBuff.name = "ElronixMaxRage";
            maxRageBuff.canStack = false;
            maxRageBuff.isDebuff = false;
            maxRageBuff.buffColor = new Color(1f, 0.14f, 0.12f);
            maxRageBuff.iconSprite = ElronixAssetPack.Sprites["icon_special"];
            ContentAddition.AddBuffDef(maxRageBuff);
            ElronixRageController.MaxRageBuff = maxRageBuff;

            var cappedBuff = ScriptableObject.CreateInstance<BuffDef>();
            cappedBuff.name = "ElronixRageCapped";
            cappedBuff.canStack = false;
            cappedBuff.isDebuff = false;
            // isHidden keeps this flag off the buff display. It is also the only one of the three
            // that gets no icon.
            cappedBuff.isHidden = true;
            ContentAddition.AddBuffDef(cappedBuff);
            ElronixRageController.RageCappedBuff = cappedBuff;
        }

        /// <summary>
        /// The keys added here are the same strings used by the CharacterBody, the skill defs, the
        /// skin defs and the SurvivorDef, so renaming a key means renaming it in those places too.
        /// The numbers in these texts are display text only: nothing in this class reads them, so
        /// changing skill behaviour does not update them.
        /// </summary>
        private static void RegisterLanguage()
        {
            LanguageAPI.Add("ELRONIX_BODY_NAME", "Elronix, the Headcrusher");
            LanguageAPI.Add("ELRONIX_BODY_SUBTITLE", "Primate Colossus");
            LanguageAPI.Add("ELRONIX_SKIN_DEFAULT_NAME", "Elronix, the Headcrusher");
            LanguageAPI.Add("ELRONIX_SKIN_SERGEANT_NAME", "Quadrilla Sergeant");
            // The rich-text tags in these strings (<color=#...> and <style=cIs...>) are left for
            // the game's text renderer to style.
            LanguageAPI.Add("ELRONIX_BODY_DESC",
                "Elronix crushes all opposition beneath a massive Vaal stone pillar, building Headcrusher's Rage with every landed strike.\n\n" +
                "<color=#E5C962>Passive:</color> Build Rage (30 base cap, +15 per +100% bonus Attack Speed). Gain +15% Attack Speed below max Rage; at 30+ Rage (Berserk), grow +30% in size and gain +30% (+1% per stack over 30) Damage & Move Speed, plus Barrier on every hit. Max Health scales all Attack Areas.\n\n" +
                "<color=#E5C962>Primary:</color> Dash to nearby enemies with wide pillar cleaves (finisher 600%).\n\n" +
                "<color=#E5C962>Secondary:</color> Charge and hurl a Pulverizing Vaal boulder (600%–800%, farther when charged) or Roar around you (500%, +10 Rage, Weak).\n\n" +
                "<color=#E5C962>Utility:</color> Heavy ramming roll dash that pierces enemies, grants Armor, and launches toward your aim.\n\n" +
                "<color=#E5C962>Special:</color> Tap for a radial Slam + forward shockwave, or hold to Spin-dash twice before a 3000% radial Mega Slam + long wave.");
            LanguageAPI.Add("ELRONIX_BODY_OUTRO", "..and so he vanished, pillar still stained in red.");
            LanguageAPI.Add("ELRONIX_BODY_LORE", "Deep within the tangled ruins, the great silverback tore a carved Vaal pillar from the earth and crushed all who dared step into his clearing.");
            LanguageAPI.Add("ELRONIX_PASSIVE_NAME", "Headcrusher's Rage & Titanic Might");
            LanguageAPI.Add("ELRONIX_PASSIVE_DESC",
                "Landed attacks grant <style=cIsDamage>+5 Rage</style> (base cap 30, <style=cIsDamage>+15</style> cap per +100% bonus Attack Speed). Below max Rage, gain <style=cIsDamage>+15% attack speed</style> and <style=cIsDamage>+0.5%</style> damage & movement speed per stack. At <style=cIsDamage>30+ Rage (Berserk)</style>, gain <style=cIsDamage>+30% damage</style> (+1% per stack over 30), <style=cIsUtility>+30% movement speed</style> (+1% per stack over 30), and <style=cIsHealing>5% Max HP barrier</style> per enemy hit. Max Health scales all attack areas.");
            LanguageAPI.Add("ELRONIX_PRIMARY_NAME", "Headcrusher Cleave");
            LanguageAPI.Add("ELRONIX_PRIMARY_DESC", "Dash to the closest enemy in range and cleave left and right for <style=cIsDamage>300% damage</style>, ending in a heavy overhead finisher for <style=cIsDamage>600% damage</style>.");
            LanguageAPI.Add("ELRONIX_SECONDARY_NAME", "Vaal Boulder");
            LanguageAPI.Add("ELRONIX_SECONDARY_DESC", "Charge for up to 2s (scales with attack speed) to hurl a colossal stone boulder farther for <style=cIsDamage>600%–800% damage</style> in a massive HP-scaled blast that <style=cIsUtility>Pulverizes</style> enemies (-60 armor).");
            LanguageAPI.Add("ELRONIX_SECONDARY_ROAR_NAME", "Primate Roar");
            LanguageAPI.Add("ELRONIX_SECONDARY_ROAR_DESC", "Beat your chest and unleash a deafening roar all around you for <style=cIsDamage>500% damage</style>, gaining <style=cIsDamage>+10 Rage</style> and inflicting <style=cIsUtility>Weak</style> on nearby enemies.");
            LanguageAPI.Add("ELRONIX_UTILITY_NAME", "Commando Roll");
            LanguageAPI.Add("ELRONIX_UTILITY_DESC", "Gain <style=cIsHealing>+200 armor</style> and dash-roll at high speed toward your aim, ramming through enemies for <style=cIsDamage>600% damage</style>. Can launch upward with momentum.");
            LanguageAPI.Add("ELRONIX_SPECIAL_NAME", "Whirlwind Slam");
            LanguageAPI.Add("ELRONIX_SPECIAL_DESC", "<style=cIsUtility>Tap</style> for a radial slam + forward earth wave (<style=cIsDamage>1000% damage</style>, 6s CD). <style=cIsUtility>Hold</style> to spin-dash forward twice (<style=cIsDamage>350% damage</style> per spin, building Rage) into a colossal radial Mega Slam + long forward wave (<style=cIsDamage>3000% damage</style>, 9s CD).");
        }

        /// <summary>
        /// Carries the pieces of one built model back to BuildBodyPrefab or BuildDisplayPrefab.
        /// BoneTransforms keeps the same order as ElronixAssetPack.Bones, and FindBone relies on
        /// that when it maps a name to an index.
        /// </summary>
        private sealed class ModelBuildResult
        {
            public GameObject ModelRoot;
            public SkinnedMeshRenderer MainSkinnedMeshRenderer;
            public Transform[] BoneTransforms;
            public List<CharacterModel.RendererInfo> RendererInfos;
        }

        /// <summary>
        /// Builds one complete model under a new "mdlElronix" root. It creates the bones from the
        /// asset pack, then the skinned Elronix parts and the pillar prop, then the skinned
        /// Sergeant parts and the optional feather and weapon props. Every renderer is collected
        /// into RendererInfos for a CharacterModel. forDisplay picks the scale and sets
        /// ignoreOverlays, and when false it also adds the swing ribbon and the sound player.
        /// </summary>
        private static ModelBuildResult BuildModelHierarchy(bool forDisplay)
        {
            var modelRoot = new GameObject("mdlElronix");
            modelRoot.transform.localScale = Vector3.one * (forDisplay ? DisplayModelScale : ModelScale);

            var defs = ElronixAssetPack.Bones;
            var bones = new Transform[defs.Count];
            // Bones are created in list order, so a bone can only find a parent that appears
            // earlier in the list. A ParentIndex of -1, or one equal to or above the bone's own
            // index (say bone 3 naming parent 5), falls back to modelRoot. A list not sorted
            // parents-first therefore flattens those bones onto the root.
            for (int i = 0; i < defs.Count; i++)
            {
                var def = defs[i];
                var go = new GameObject(def.Name);
                bones[i] = go.transform;
                var parent = def.ParentIndex >= 0 && def.ParentIndex < i ? bones[def.ParentIndex] : modelRoot.transform;
                // worldPositionStays is false, so the local pose values below are taken relative
                // to the new parent rather than converted from world space.
                go.transform.SetParent(parent, false);
                go.transform.localPosition = def.LocalPosition;
                go.transform.localRotation = def.LocalRotation;
                go.transform.localScale = def.LocalScale;
            }

            // If there is no "R_Weapon" bone, the pillar, the Sergeant weapon and the ribbon
            // anchor all attach to the model root instead.
            var weaponBoneIndex = defs.FindIndex(b => b.Name == "R_Weapon");
            var weaponBone = weaponBoneIndex >= 0 ? bones[weaponBoneIndex] : modelRoot.transform;

            // The Sergeant feathers hang from the chest bone held in quadrillaBone, which falls
            // back to the model root the same way.
            var chestBoneIndex = defs.FindIndex(b => b.Name == "chest_jntBnd");
            var quadrillaBone = chestBoneIndex >= 0 ? bones[chestBoneIndex] : modelRoot.transform;

            var rendererInfos = new List<CharacterModel.RendererInfo>();
            SkinnedMeshRenderer main = null;

            // Each Elronix part gets its own child object and SkinnedMeshRenderer. Its material is
            // looked up by the part's tag and falls back to the "body" material, so that entry
            // must exist whenever a tag has no material of its own.
            foreach (var part in ElronixAssetPack.ElronixPartMeshes)
            {
                var partObj = new GameObject($"ElronixBodyMesh_{part.MaterialTag}");
                partObj.transform.SetParent(modelRoot.transform, false);
                var smr = partObj.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMesh = part.Mesh;
                // Every skinned part shares this one bone array, so each mesh's bone weights must
                // follow the order of ElronixAssetPack.Bones. bones[0] requires at least one bone
                // definition.
                smr.bones = bones;
                smr.rootBone = bones[0];
                // Bounds are recomputed from the animated bones, so a part is not culled when the
                // animation carries it outside its bind-pose bounds.
                smr.updateWhenOffscreen = true;
                var mat = ElronixAssetPack.Materials.TryGetValue(part.MaterialTag, out var m) ? m : ElronixAssetPack.Materials["body"];
                smr.sharedMaterial = mat;
                // Uses Unity's object truth test: the first part tagged "body" becomes the main
                // renderer and later ones are ignored. If no part has that tag, main stays null
                // and the CharacterModel receives null.
                if (!main && part.MaterialTag == "body") { main = smr; }
                // ignoreOverlays is true only for the display model, so overlay materials are not
                // drawn on the lobby model.
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = smr,
                    defaultMaterial = mat,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = forDisplay
                });
            }

            // Pillar is a static prop parented to R_Weapon.
            var pillarObj = new GameObject("ElronixPillarMesh");
            pillarObj.transform.SetParent(weaponBone, false);
            pillarObj.AddComponent<MeshFilter>().sharedMesh = ElronixAssetPack.PillarMesh;
            var pillarMr = pillarObj.AddComponent<MeshRenderer>();
            pillarMr.sharedMaterial = ElronixAssetPack.Materials["pillar"];
            // Registering the pillar as a RendererInfo lets CharacterModel and the skins handle it
            // like the skinned body parts.
            rendererInfos.Add(new CharacterModel.RendererInfo
            {
                renderer = pillarMr,
                defaultMaterial = ElronixAssetPack.Materials["pillar"],
                defaultShadowCastingMode = ShadowCastingMode.On,
                ignoreOverlays = forDisplay
            });

            // Mirrors the Elronix loop with "sergeant_body" as the fallback material. The Sergeant
            // parts share the same bone array, so one rig animates both looks. Their "Sergeant"
            // name prefix is what AttachSkins sorts on.
            foreach (var part in ElronixAssetPack.SergeantPartMeshes)
            {
                var partObj = new GameObject($"SergeantBodyMesh_{part.MaterialTag}");
                partObj.transform.SetParent(modelRoot.transform, false);
                var smr = partObj.AddComponent<SkinnedMeshRenderer>();
                smr.sharedMesh = part.Mesh;
                smr.bones = bones;
                smr.rootBone = bones[0];
                smr.updateWhenOffscreen = true;
                var mat = ElronixAssetPack.Materials.TryGetValue(part.MaterialTag, out var m) ? m : ElronixAssetPack.Materials["sergeant_body"];
                smr.sharedMaterial = mat;
                // Sergeant parts start inactive, so before any skin is applied only the default
                // parts render.
                partObj.SetActive(false);
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = smr,
                    defaultMaterial = mat,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = forDisplay
                });
            }

            // The feathers and the Sergeant weapon are optional: each is built only when its mesh
            // is present. Their material keys are read only inside these branches.
            if (ElronixAssetPack.SergeantFeathersMesh)
            {
                var feathersObj = new GameObject("SergeantFeathersMesh");
                feathersObj.transform.SetParent(quadrillaBone, false);
                feathersObj.AddComponent<MeshFilter>().sharedMesh = ElronixAssetPack.SergeantFeathersMesh;
                var fRenderer = feathersObj.AddComponent<MeshRenderer>();
                fRenderer.sharedMaterial = ElronixAssetPack.Materials["sergeant_feathers"];
                feathersObj.SetActive(false);
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = fRenderer,
                    defaultMaterial = ElronixAssetPack.Materials["sergeant_feathers"],
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = forDisplay
                });
            }

            if (ElronixAssetPack.SergeantWeaponMesh)
            {
                var sergeantWeaponObj = new GameObject("SergeantWeaponMesh");
                sergeantWeaponObj.transform.SetParent(weaponBone, false);
                sergeantWeaponObj.AddComponent<MeshFilter>().sharedMesh = ElronixAssetPack.SergeantWeaponMesh;
                var swRenderer = sergeantWeaponObj.AddComponent<MeshRenderer>();
                swRenderer.sharedMaterial = ElronixAssetPack.Materials["sergeant_weapon"];
                sergeantWeaponObj.SetActive(false);
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = swRenderer,
                    defaultMaterial = ElronixAssetPack.Materials["sergeant_weapon"],
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = forDisplay
                });
            }

            // Only the in-game model gets the pillar ribbon anchor and ElronixSoundPlayer. The
            // display model has neither.
            if (!forDisplay)
            {
                var ribbonAnchor = new GameObject("PillarRibbonAnchor");
                ribbonAnchor.transform.SetParent(weaponBone, false);
                ribbonAnchor.AddComponent<ElronixPillarSwingRibbon>();
                modelRoot.AddComponent<ElronixSoundPlayer>();
            }

            // Both the in-game model and the display model get ElronixAnimator.
            modelRoot.AddComponent<ElronixAnimator>();

            return new ModelBuildResult
            {
                ModelRoot = modelRoot,
                MainSkinnedMeshRenderer = main,
                BoneTransforms = bones,
                RendererInfos = rendererInfos
            };
        }

        /// <summary>
        /// Needs cm.baseRendererInfos already assigned, because that array is both the source of
        /// the objects to switch and the RendererInfos of both skins. The two skins share all
        /// renderers and differ only in which objects each activates. The ModelSkinController is
        /// added to mdl here.
        /// </summary>
        private static void AttachSkins(GameObject mdl, CharacterModel cm, bool isDisplay)
        {
            var defaultObjs = new List<GameObject>();
            var sergeantObjs = new List<GameObject>();
            foreach (var ri in cm.baseRendererInfos)
            {
                // Entries whose renderer is missing or destroyed fail Unity's truth test and are
                // skipped.
                if (ri.renderer)
                {
                    var go = ri.renderer.gameObject;
                    // Renderers are split by object name alone. Every object created with a
                    // "Sergeant" prefix is shown only by the Sergeant skin, and everything else
                    // (including ElronixPillarMesh) only by the default skin. Renaming an object in
                    // BuildModelHierarchy moves it to the other skin.
                    if (go.name.StartsWith("Sergeant"))
                        sergeantObjs.Add(go);
                    else
                        defaultObjs.Add(go);
                }
            }

            // Each call returns a fresh array that lists every sorted object once, with the
            // default set always switched opposite to the Sergeant set. For example,
            // BuildActivations(true) turns the pillar off and each Sergeant part on.
            SkinDefParams.GameObjectActivation[] BuildActivations(bool sergeantActive)
            {
                var list = new List<SkinDefParams.GameObjectActivation>(defaultObjs.Count + sergeantObjs.Count);
                foreach (var go in defaultObjs)
                    list.Add(new SkinDefParams.GameObjectActivation { gameObject = go, shouldActivate = !sergeantActive });
                foreach (var go in sergeantObjs)
                    list.Add(new SkinDefParams.GameObjectActivation { gameObject = go, shouldActivate = sergeantActive });
                return list.ToArray();
            }

            // The prefix keeps the names of the body and display skins distinct, for example
            // "ElronixDefaultSkin" and "ElronixDisplayDefaultSkin".
            var prefix = isDisplay ? "ElronixDisplay" : "Elronix";
            var skinController = mdl.AddComponent<ModelSkinController>();

            var defaultSkin = Skins.CreateNewSkinDef(new SkinDefParamsInfo
            {
                Name = $"{prefix}DefaultSkin",
                NameToken = "ELRONIX_SKIN_DEFAULT_NAME",
                Icon = ElronixAssetPack.Sprites["icon_survivor"],
                RootObject = mdl,
                RendererInfos = cm.baseRendererInfos,
                GameObjectActivations = BuildActivations(false),
                BaseSkins = Array.Empty<SkinDef>()
            });

            // The Sergeant skin names the default skin as its base, and it still lists an
            // activation for every sorted object.
            var sergeantSkin = Skins.CreateNewSkinDef(new SkinDefParamsInfo
            {
                Name = $"{prefix}SergeantSkin",
                NameToken = "ELRONIX_SKIN_SERGEANT_NAME",
                Icon = ElronixAssetPack.Sprites["icon_skin_sergeant"],
                RootObject = mdl,
                RendererInfos = cm.baseRendererInfos,
                GameObjectActivations = BuildActivations(true),
                BaseSkins = new[] { defaultSkin }
            });

            // Default is index 0 and Sergeant is index 1. Both prefabs go through this same
            // method, so a given skin index means the same look on the body and on the display.
            skinController.skins = new[] { defaultSkin, sergeantSkin };
        }

        /// <summary>
        /// Clones the CrocoBody prefab and reshapes it into this survivor. It sets stats, pod,
        /// capsule and camera, then replaces the model under ModelBase with a new hierarchy, adds
        /// skins, locator points, a hurtbox and hitboxes, swaps the body states and attaches the
        /// rage controller. The clone is registered last, once it is complete.
        /// </summary>
        private static void BuildBodyPrefab()
        {
            // Loads synchronously, blocking until the prefab is ready, then clones it as a
            // networked prefab named "ElronixBody".
            var croco = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Croco/CrocoBody.prefab").WaitForCompletion();
            BodyPrefab = PrefabAPI.InstantiateClone(croco, "ElronixBody", true);

            // Removes every MonoBehaviour whose type name contains "Croco", leaving the clone's
            // other components in place. DestroyImmediate is used because Destroy is deferred, and
            // the deferred components would still be found by the code that follows.
            foreach (var mb in BodyPrefab.GetComponents<MonoBehaviour>())
                if (mb && mb.GetType().Name.Contains("Croco")) UnityEngine.Object.DestroyImmediate(mb);

            var body = BodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = "ELRONIX_BODY_NAME";
            body.subtitleNameToken = "ELRONIX_BODY_SUBTITLE";
            body.portraitIcon = ElronixAssetPack.Textures["icon_survivor"];
            // Assigning None clears whatever body flags the clone inherited.
            body.bodyFlags = CharacterBody.BodyFlags.None;
            // levelMaxHealth 48 is 30% of the base 160, and levelDamage 2.4 and levelRegen 0.5 are
            // 20% of their bases.
            body.baseMaxHealth = 160f;
            body.levelMaxHealth = 48f;
            body.baseRegen = 2.5f;
            body.levelRegen = 0.5f;
            body.baseMaxShield = 0f;
            body.levelMaxShield = 0f;
            body.baseDamage = 12f;
            body.levelDamage = 2.4f;
            body.baseArmor = 20f;
            body.levelArmor = 0f;
            body.baseMoveSpeed = 7f;
            body.levelMoveSpeed = 0f;
            body.sprintingSpeedMultiplier = 1.45f;
            body.baseAttackSpeed = 1f;
            body.levelAttackSpeed = 0f;
            body.baseCrit = 1f;
            body.levelCrit = 0f;
            body.baseJumpPower = 15f;
            body.levelJumpPower = 0f;
            body.baseJumpCount = 1;
            body.baseAcceleration = 80f;
            body.autoCalculateLevelStats = true;

            // preferredPodPrefab is replaced only when the load returns an object. Otherwise the
            // clone keeps the pod it inherited.
            var voidPod = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC1/VoidSurvivor/VoidSurvivorPod.prefab").WaitForCompletion();
            if (voidPod)
            {
                body.preferredPodPrefab = voidPod;
            }

            // The third argument of SetCapsuleDimensions is a vertical offset of 0, which matches
            // the collider's centre of Vector3.zero set below.
            var motor = BodyPrefab.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
            if (motor)
            {
                motor.SetCapsuleDimensions(CapsuleRadius, CapsuleHeight, 0f);
            }

            var capsule = BodyPrefab.GetComponent<CapsuleCollider>();
            if (capsule)
            {
                capsule.radius = CapsuleRadius;
                capsule.height = CapsuleHeight;
                capsule.center = Vector3.zero;
            }

            var cameraTarget = BodyPrefab.GetComponent<CameraTargetParams>();
            if (cameraTarget)
            {
                // A new CharacterCameraParams asset is created and assigned, so these values do
                // not change the asset the clone was sharing with the original body.
                var camParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
                camParams.data = new CharacterCameraParamsData
                {
                    minPitch = -70f,
                    maxPitch = 70f,
                    wallCushion = 0.4f,
                    pivotVerticalOffset = 3f,
                    idealLocalCameraPos = new Vector3(0f, 2f, -18.5f)
                };
                cameraTarget.cameraParams = camParams;
            }

            // The locator is used below without a check, so a clone with no ModelLocator would
            // fail with a NullReferenceException when modelTransform is assigned.
            var locator = BodyPrefab.GetComponent<ModelLocator>();

            var modelBase = BodyPrefab.transform.Find("ModelBase");
            if (!modelBase)
            {
                var mbBase = new GameObject("ModelBase");
                mbBase.transform.SetParent(BodyPrefab.transform, false);
                modelBase = mbBase.transform;
            }
            // Counting down keeps each GetChild(i) valid, because DestroyImmediate removes a child
            // at once and shifts the later indices.
            for (int i = modelBase.childCount - 1; i >= 0; i--)
                UnityEngine.Object.DestroyImmediate(modelBase.GetChild(i).gameObject);
            modelBase.localPosition = new Vector3(0f, -CapsuleHeight * 0.5f, 0f);
            modelBase.localRotation = Quaternion.identity;
            modelBase.localScale = Vector3.one;

            var built = BuildModelHierarchy(false);
            var mdl = built.ModelRoot;
            var bones = built.BoneTransforms;

            // Uses the same list order as the bones array. A missing name returns the model root,
            // so a ChildLocator entry for a missing bone points at the root.
            Transform FindBone(string name)
            {
                int idx = ElronixAssetPack.Bones.FindIndex(b => b.Name == name);
                return idx >= 0 ? bones[idx] : mdl.transform;
            }

            mdl.transform.SetParent(modelBase, false);
            mdl.transform.localPosition = Vector3.zero;
            mdl.transform.localRotation = Quaternion.identity;

            locator.modelTransform = mdl.transform;
            locator.modelBaseTransform = modelBase;
            locator.dontReleaseModelOnDeath = false;
            locator.autoUpdateModelTransform = true;
            locator.noCorpse = false;

            var cm = mdl.AddComponent<CharacterModel>();
            cm.body = body;
            // mainSkinnedMeshRenderer is a non-public field, so it is set by reflection. If the
            // field cannot be found, ?. skips the call and nothing is set, with no error. The
            // transformPairs and _skillFamily writes below behave the same way.
            typeof(CharacterModel).GetField("mainSkinnedMeshRenderer", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(cm, built.MainSkinnedMeshRenderer);
            cm.baseRendererInfos = built.RendererInfos.ToArray();

            AttachSkins(mdl, cm, false);

            var childLocator = mdl.AddComponent<ChildLocator>();
            // SwingCenter and MuzzleCenter are plain empty points on the model. Since the model is
            // scaled by 1.725, SwingCenter's local z of 1.5 sits about 2.59 units in front of the
            // model origin.
            var swingCenter = new GameObject("SwingCenter");
            swingCenter.transform.SetParent(mdl.transform, false);
            swingCenter.transform.localPosition = new Vector3(0f, 1.15f, 1.5f);
            var muzzleCenter = new GameObject("MuzzleCenter");
            muzzleCenter.transform.SetParent(mdl.transform, false);
            muzzleCenter.transform.localPosition = new Vector3(0f, 1.6f, 1f);

            // Lookups through this ChildLocator use the left-hand names, not the bone names.
            var pairs = new ChildLocator.NameTransformPair[]
            {
                new ChildLocator.NameTransformPair { name = "Chest", transform = FindBone("chest_jntBnd") },
                new ChildLocator.NameTransformPair { name = "Head", transform = FindBone("head_jntBnd") },
                new ChildLocator.NameTransformPair { name = "HandL", transform = FindBone("L_wrist_jntBnd") },
                new ChildLocator.NameTransformPair { name = "HandR", transform = FindBone("R_wrist_jntBnd") },
                new ChildLocator.NameTransformPair { name = "R_Weapon", transform = FindBone("R_Weapon") },
                new ChildLocator.NameTransformPair { name = "SwingCenter", transform = swingCenter.transform },
                new ChildLocator.NameTransformPair { name = "MuzzleCenter", transform = muzzleCenter.transform }
            };
            typeof(ChildLocator).GetField("transformPairs", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(childLocator, pairs);

            var hurtBoxGroup = mdl.AddComponent<HurtBoxGroup>();
            // The single hurtbox is scaled with the model: radius 0.72 becomes about 1.24, height
            // 1.65 becomes about 2.85, and its centre sits about 1.64 above the model origin.
            var hurtBoxObj = new GameObject("MainHurtBox") { layer = LayerIndex.entityPrecise.intVal };
            hurtBoxObj.transform.SetParent(mdl.transform, false);
            hurtBoxObj.transform.localPosition = new Vector3(0f, 0.95f, 0f);
            var hurtCapsule = hurtBoxObj.AddComponent<CapsuleCollider>();
            hurtCapsule.radius = 0.72f;
            hurtCapsule.height = 1.65f;
            var mainHurtBox = hurtBoxObj.AddComponent<HurtBox>();
            mainHurtBox.healthComponent = BodyPrefab.GetComponent<HealthComponent>();
            mainHurtBox.hurtBoxGroup = hurtBoxGroup;
            mainHurtBox.isBullseye = true;
            mainHurtBox.isSniperTarget = true;
            mainHurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            // This is the body's only hurtbox, so it is both the whole list and the main hurtbox.
            hurtBoxGroup.hurtBoxes = new[] { mainHurtBox };
            hurtBoxGroup.mainHurtBox = mainHurtBox;

            // Each call adds one child object holding one HitBox, plus a new HitBoxGroup component
            // on mdl. Several groups therefore live on the same object and are told apart only by
            // groupName. A box's size comes from its localScale times the model scale: the
            // cleave's width of 5 becomes about 8.6.
            HitBoxGroup AddHitBox(string groupName, Vector3 localPos, Vector3 localScale)
            {
                var hbObj = new GameObject(groupName);
                hbObj.transform.SetParent(mdl.transform, false);
                hbObj.transform.localPosition = localPos;
                hbObj.transform.localScale = localScale;
                var hb = hbObj.AddComponent<HitBox>();
                var hbGroup = mdl.AddComponent<HitBoxGroup>();
                hbGroup.groupName = groupName;
                hbGroup.hitBoxes = new[] { hb };
                return hbGroup;
            }

            AddHitBox("CleaveHitBox", new Vector3(0f, 1.1f, 2.15f), new Vector3(5f, 2.8f, 4.8f));
            AddHitBox("RollHitBox", new Vector3(0f, 1.1f, 0.5f), new Vector3(3f, 2.4f, 3.4f));
            AddHitBox("SlamHitBox", new Vector3(0f, 1.4f, 2f), new Vector3(4.6f, 3f, 4.6f));
            AddHitBox("WaveHitBox", new Vector3(0f, 1.5f, 1.5f), new Vector3(2f, 2f, 2f));

            // Only the machine named "Body" gets the main and spawn states. The skills below also
            // name a "Weapon" machine, which this loop leaves exactly as it came from the clone.
            foreach (var esm in BodyPrefab.GetComponents<EntityStateMachine>())
            {
                if (esm.customName == "Body")
                {
                    esm.mainStateType = new SerializableEntityStateType(typeof(ElronixMain));
                    esm.initialStateType = new SerializableEntityStateType(typeof(ElronixSpawnState));
                }
            }

            var deathBehavior = BodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                deathBehavior.deathState = new SerializableEntityStateType(typeof(ElronixDeathState));
            }

            // The controller is added as the last component, and it reads its buffs through the
            // static fields set in RegisterBuffs.
            BodyPrefab.AddComponent<ElronixRageController>();

            ContentAddition.AddBody(BodyPrefab);
        }

        /// <summary>
        /// Builds the lobby model under a throwaway root with a slight 18-degree turn and a small
        /// drop. The root is cloned as a non-networked prefab and the temporary root is destroyed
        /// before the skins are attached to the clone. The display CharacterModel is given no body.
        /// </summary>
        private static void BuildDisplayPrefab()
        {
            var tempDisplayRoot = new GameObject("ElronixDisplayTemp");

            var built = BuildModelHierarchy(true);
            var model = built.ModelRoot;
            model.transform.SetParent(tempDisplayRoot.transform, false);
            model.transform.localPosition = new Vector3(0f, -0.05f, 0f);
            model.transform.localRotation = Quaternion.Euler(0f, 18f, 0f);

            var cm = model.AddComponent<CharacterModel>();
            typeof(CharacterModel).GetField("mainSkinnedMeshRenderer", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(cm, built.MainSkinnedMeshRenderer);
            cm.baseRendererInfos = built.RendererInfos.ToArray();

            DisplayPrefab = PrefabAPI.InstantiateClone(tempDisplayRoot, "ElronixDisplay", false);
            UnityEngine.Object.DestroyImmediate(tempDisplayRoot);

            // Skins are attached to the clone, not the temporary model, so the skin activations
            // point at objects inside DisplayPrefab rather than at the hierarchy destroyed just
            // above. Finding "mdlElronix" depends on the name given in BuildModelHierarchy.
            var displayMdl = DisplayPrefab.transform.Find("mdlElronix");
            if (displayMdl)
            {
                var cm2 = displayMdl.GetComponent<CharacterModel>();
                if (cm2) AttachSkins(displayMdl.gameObject, cm2, true);
            }
        }

        /// <summary>
        /// Registers every entity state this survivor uses, then fills the inherited SkillLocator.
        /// It sets the passive, deletes any GenericSkill outside the four slots, and builds one
        /// skill family per slot through AssignSkill. The four slots must already point at
        /// components inherited from the clone.
        /// </summary>
        private static void RegisterSkills()
        {
            ContentAddition.AddEntityState<ElronixMain>(out _);
            ContentAddition.AddEntityState<ElronixSpawnState>(out _);
            ContentAddition.AddEntityState<ElronixDeathState>(out _);
            ContentAddition.AddEntityState<PrimaryCleave>(out _);
            ContentAddition.AddEntityState<SecondaryBoulder>(out _);
            ContentAddition.AddEntityState<SecondaryBoulderThrow>(out _);
            ContentAddition.AddEntityState<SecondaryRoar>(out _);
            ContentAddition.AddEntityState<UtilityRoll>(out _);
            ContentAddition.AddEntityState<SpecialSpinSlam>(out _);
            ContentAddition.AddEntityState<SpecialSlamState>(out _);

            var skillLocator = BodyPrefab.GetComponent<SkillLocator>();

            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = "ELRONIX_PASSIVE_NAME";
            skillLocator.passiveSkill.skillDescriptionToken = "ELRONIX_PASSIVE_DESC";
            skillLocator.passiveSkill.icon = ElronixAssetPack.Sprites["icon_passive"];

            // Removes every GenericSkill component that is not one of the four slot references, so
            // only four remain.
            foreach (var gs in BodyPrefab.GetComponents<GenericSkill>())
                if (gs != skillLocator.primary && gs != skillLocator.secondary && gs != skillLocator.utility && gs != skillLocator.special)
                    UnityEngine.Object.DestroyImmediate(gs);

            // The primary is stepped with three steps, 0 to 2. stepGraceDuration gives the player
            // 1.2 seconds to continue the sequence before it starts over.
            var primaryCleave = ScriptableObject.CreateInstance<SteppedSkillDef>();
            primaryCleave.stepCount = 3;
            primaryCleave.stepGraceDuration = 1.2f;
            primaryCleave.skillName = "ElronixPrimary";
            primaryCleave.skillNameToken = "ELRONIX_PRIMARY_NAME";
            primaryCleave.skillDescriptionToken = "ELRONIX_PRIMARY_DESC";
            primaryCleave.icon = ElronixAssetPack.Sprites["icon_primary"];
            primaryCleave.activationState = new SerializableEntityStateType(typeof(PrimaryCleave));
            primaryCleave.activationStateMachineName = "Weapon";
            primaryCleave.baseMaxStock = 1;
            primaryCleave.baseRechargeInterval = 0f;
            primaryCleave.beginSkillCooldownOnSkillEnd = false;
            primaryCleave.canceledFromSprinting = false;
            primaryCleave.cancelSprintingOnActivation = true;
            primaryCleave.fullRestockOnAssign = true;
            primaryCleave.interruptPriority = InterruptPriority.Any;
            primaryCleave.isCombatSkill = true;
            primaryCleave.mustKeyPress = false;
            primaryCleave.rechargeStock = 1;
            primaryCleave.requiredStock = 1;
            // With stockToConsume 0 and a recharge interval of 0, the primary never spends its
            // single stock, so it stays usable whenever its state machine allows it.
            primaryCleave.stockToConsume = 0;
            AssignSkill(skillLocator.primary, primaryCleave);

            var secondaryBoulder = ScriptableObject.CreateInstance<SkillDef>();
            secondaryBoulder.skillName = "ElronixSecondary";
            secondaryBoulder.skillNameToken = "ELRONIX_SECONDARY_NAME";
            secondaryBoulder.skillDescriptionToken = "ELRONIX_SECONDARY_DESC";
            secondaryBoulder.icon = ElronixAssetPack.Sprites["icon_secondary"];
            secondaryBoulder.activationState = new SerializableEntityStateType(typeof(SecondaryBoulder));
            secondaryBoulder.activationStateMachineName = "Weapon";
            secondaryBoulder.baseMaxStock = 1;
            secondaryBoulder.baseRechargeInterval = 4f;
            // The 4-second cooldown starts only when the skill ends, so time spent charging the
            // boulder does not shorten the wait.
            secondaryBoulder.beginSkillCooldownOnSkillEnd = true;
            secondaryBoulder.cancelSprintingOnActivation = true;
            secondaryBoulder.fullRestockOnAssign = true;
            secondaryBoulder.interruptPriority = InterruptPriority.Skill;
            secondaryBoulder.isCombatSkill = true;
            secondaryBoulder.mustKeyPress = false;
            secondaryBoulder.rechargeStock = 1;
            secondaryBoulder.requiredStock = 1;
            secondaryBoulder.stockToConsume = 1;

            var secondaryRoar = ScriptableObject.CreateInstance<SkillDef>();
            secondaryRoar.skillName = "ElronixSecondaryRoar";
            secondaryRoar.skillNameToken = "ELRONIX_SECONDARY_ROAR_NAME";
            secondaryRoar.skillDescriptionToken = "ELRONIX_SECONDARY_ROAR_DESC";
            secondaryRoar.icon = ElronixAssetPack.Sprites["icon_secondary_roar"];
            secondaryRoar.activationState = new SerializableEntityStateType(typeof(SecondaryRoar));
            secondaryRoar.activationStateMachineName = "Weapon";
            secondaryRoar.baseMaxStock = 1;
            secondaryRoar.baseRechargeInterval = 4f;
            secondaryRoar.beginSkillCooldownOnSkillEnd = true;
            secondaryRoar.cancelSprintingOnActivation = true;
            secondaryRoar.fullRestockOnAssign = true;
            secondaryRoar.interruptPriority = InterruptPriority.Skill;
            secondaryRoar.isCombatSkill = true;
            secondaryRoar.mustKeyPress = false;
            secondaryRoar.rechargeStock = 1;
            secondaryRoar.requiredStock = 1;
            secondaryRoar.stockToConsume = 1;

            // The secondary family gets two variants, boulder first and roar second. The boulder,
            // at index 0, is the default.
            AssignSkill(skillLocator.secondary, secondaryBoulder, secondaryRoar);

            var utilityRoll = ScriptableObject.CreateInstance<SkillDef>();
            utilityRoll.skillName = "ElronixUtility";
            utilityRoll.skillNameToken = "ELRONIX_UTILITY_NAME";
            utilityRoll.skillDescriptionToken = "ELRONIX_UTILITY_DESC";
            utilityRoll.icon = ElronixAssetPack.Sprites["icon_utility"];
            utilityRoll.activationState = new SerializableEntityStateType(typeof(UtilityRoll));
            // Unlike the other skills, the roll runs on the "Body" machine, so it takes over the
            // state normally held by ElronixMain. Its PrioritySkill priority and forced sprint
            // apply for the whole state.
            utilityRoll.activationStateMachineName = "Body";
            utilityRoll.baseMaxStock = 1;
            utilityRoll.baseRechargeInterval = 6f;
            utilityRoll.beginSkillCooldownOnSkillEnd = false;
            utilityRoll.cancelSprintingOnActivation = false;
            utilityRoll.forceSprintDuringState = true;
            utilityRoll.fullRestockOnAssign = true;
            utilityRoll.interruptPriority = InterruptPriority.PrioritySkill;
            utilityRoll.isCombatSkill = true;
            utilityRoll.mustKeyPress = false;
            utilityRoll.rechargeStock = 1;
            utilityRoll.requiredStock = 1;
            utilityRoll.stockToConsume = 1;
            AssignSkill(skillLocator.utility, utilityRoll);

            var specialSpinSlam = ScriptableObject.CreateInstance<SkillDef>();
            specialSpinSlam.skillName = "ElronixSpecial";
            specialSpinSlam.skillNameToken = "ELRONIX_SPECIAL_NAME";
            specialSpinSlam.skillDescriptionToken = "ELRONIX_SPECIAL_DESC";
            specialSpinSlam.icon = ElronixAssetPack.Sprites["icon_special"];
            specialSpinSlam.activationState = new SerializableEntityStateType(typeof(SpecialSpinSlam));
            specialSpinSlam.activationStateMachineName = "Weapon";
            specialSpinSlam.baseMaxStock = 1;
            specialSpinSlam.baseRechargeInterval = 6f;
            specialSpinSlam.beginSkillCooldownOnSkillEnd = true;
            specialSpinSlam.cancelSprintingOnActivation = true;
            specialSpinSlam.fullRestockOnAssign = true;
            specialSpinSlam.interruptPriority = InterruptPriority.PrioritySkill;
            specialSpinSlam.isCombatSkill = true;
            // mustKeyPress is true, so holding the key does not fire the special again when its
            // cooldown ends; a fresh press is needed.
            specialSpinSlam.mustKeyPress = true;
            specialSpinSlam.rechargeStock = 1;
            specialSpinSlam.requiredStock = 1;
            specialSpinSlam.stockToConsume = 1;

            AssignSkill(skillLocator.special, specialSpinSlam);
        }

        /// <summary>
        /// Registers each def, wraps it as a variant in the order given, and registers a new
        /// SkillFamily whose first variant is the default. The family is written into the slot's
        /// non-public _skillFamily field. Every call builds its own family, so no two slots share
        /// one.
        /// </summary>
        private static void AssignSkill(GenericSkill slot, params SkillDef[] defs)
        {
            var variants = new SkillFamily.Variant[defs.Length];
            for (int i = 0; i < defs.Length; i++)
            {
                ContentAddition.AddSkillDef(defs[i]);
                variants[i] = new SkillFamily.Variant
                {
                    skillDef = defs[i],
                    viewableNode = new ViewablesCatalog.Node(defs[i].skillNameToken, false, null)
                };
            }
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = variants;
            family.defaultVariantIndex = 0u;
            ContentAddition.AddSkillFamily(family);
            typeof(GenericSkill).GetField("_skillFamily", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(slot, family);
        }

        /// <summary>
        /// Reads BodyPrefab and DisplayPrefab, so this must run after both builders. The tokens
        /// used here come from RegisterLanguage.
        /// </summary>
        private static void RegisterSurvivor()
        {
            ElronixSurvivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            ElronixSurvivorDef.cachedName = "Elronix";
            ElronixSurvivorDef.bodyPrefab = BodyPrefab;
            ElronixSurvivorDef.displayPrefab = DisplayPrefab;
            ElronixSurvivorDef.displayNameToken = "ELRONIX_BODY_NAME";
            ElronixSurvivorDef.descriptionToken = "ELRONIX_BODY_DESC";
            ElronixSurvivorDef.outroFlavorToken = "ELRONIX_BODY_OUTRO";
            ElronixSurvivorDef.primaryColor = new Color(0.86f, 0.25f, 0.16f);
            ElronixSurvivorDef.desiredSortPosition = 45f;
            ContentAddition.AddSurvivorDef(ElronixSurvivorDef);
        }
    }
}
