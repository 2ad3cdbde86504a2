// Stand-in for the game's prefabs behind Addressables keys, built in code with the stand-in components (outside the scene).
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2;
using RoR2.Projectile;
using UnityEngine.Networking;

namespace UnityEngine.AddressableAssets
{
    internal static class GamePrefabs
    {
        // The effect prefabs the mod loads (and strips): particles plus the effect, shake, network and sound parts.
        private static readonly HashSet<string> _effectKeys = new HashSet<string>
        {
            "RoR2/Base/BeetleGuard/BeetleGuardGroundSlam.prefab",
            "RoR2/Base/BeetleGuard/BeetleGuardSunderPop.prefab",
            "RoR2/Base/Parent/ParentSlamEffect.prefab",
            "RoR2/Base/Golem/ExplosionGolem.prefab",
            "RoR2/Base/Bison/ChargeBisonCharge.prefab",
            "RoR2/Base/Bison/BisonChargeStep.prefab",
            "RoR2/Base/Toolbot/ImpactToolbotDashLarge.prefab",
            "RoR2/Base/TeamWarCry/TeamWarCryActivation.prefab",
            "RoR2/Base/ClayBruiser/ClayShockwaveEffect.prefab",
            "RoR2/DLC2/Characters/FalseSon/Skills/Primary/FalseSonFistCharge.prefab",
            "RoR2/Base/Characters/Loader/ChargeLoaderFist.prefab"
        };

        public static GameObject Build(string key, string name)
        {
            switch (key)
            {
                case "RoR2/Base/Croco/CrocoBody.prefab":
                    return BuildCrocoBody(name);
                case "RoR2/Base/Titan/TitanRockProjectile.prefab":
                    return BuildTitanRock(name);
                case "RoR2/Base/Grandparent/GrandparentMiniBoulderGhost.prefab":
                    return BuildBoulderGhost(name);
                case "RoR2/DLC1/VoidSurvivor/VoidSurvivorPod.prefab":
                case "RoR2/Base/UI/Crosshair/StraightBracketCrosshair.prefab":
                    // Nothing is added to what HostLoop.CreatePrefab returns for these keys,
                    // unlike the game's pod and crosshair prefabs, which carry their own
                    // components.
                    return HostLoop.CreatePrefab(name);
                default:
                    return _effectKeys.Contains(key) ? BuildEffect(name) : null;
            }
        }

        // A survivor body: stats, health, motor, input, camera, model, four skill slots (plus Croco's passive slot),
        // "Body" and "Weapon" machines, death behaviour and the Croco-only controller.
        private static GameObject BuildCrocoBody(string name)
        {
            GameObject root = HostLoop.CreatePrefab(name);
            GameObject modelBase = Child(root, "ModelBase");
            modelBase.transform.localPosition = new Vector3(0f, -1.5f, 0f);
            GameObject model = Child(modelBase, "mdlCroco");
            GameObject mesh = Child(model, "CrocoMesh");
            var meshRenderer = mesh.AddComponent<SkinnedMeshRenderer>();
            meshRenderer.sharedMaterial = StandardMaterial("matCroco");

            root.AddComponent<NetworkIdentity>();
            var body = root.AddComponent<CharacterBody>();
            body.subtitleNameToken = "CROCO_BODY_SUBTITLE";
            body.baseMaxHealth = 160f;
            body.levelMaxHealth = 48f;
            body.baseDamage = 15f;
            body.levelDamage = 3f;
            body.baseArmor = 20f;
            body.baseMoveSpeed = 7f;
            body.baseAttackSpeed = 1f;
            body.baseCrit = 1f;
            body.baseJumpPower = 16f;
            body.baseJumpCount = 1;
            body.baseAcceleration = 80f;
            body.autoCalculateLevelStats = true;
            root.AddComponent<HealthComponent>();
            root.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            root.AddComponent<CharacterMotor>();
            root.AddComponent<KinematicCharacterMotor>().SetCapsuleDimensions(1.3f, 3f, 0f);
            var capsule = root.AddComponent<CapsuleCollider>();
            capsule.radius = 1.3f;
            capsule.height = 3f;
            root.AddComponent<InputBankTest>();

            root.AddComponent<CameraTargetParams>();

            var characterModel = model.AddComponent<CharacterModel>();
            characterModel.baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { renderer = meshRenderer, defaultMaterial = meshRenderer.sharedMaterial }
            };
            var modelLocator = root.AddComponent<ModelLocator>();
            modelLocator.modelTransform = model.transform;

            var skillLocator = root.AddComponent<SkillLocator>();
            skillLocator.primary = root.AddComponent<GenericSkill>();
            skillLocator.secondary = root.AddComponent<GenericSkill>();
            skillLocator.utility = root.AddComponent<GenericSkill>();
            skillLocator.special = root.AddComponent<GenericSkill>();
            root.AddComponent<GenericSkill>();

            var bodyMachine = root.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weaponMachine = root.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));
            weaponMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));

            root.AddComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            root.AddComponent<CrocoDamageTypeController>();
            return root;
        }

        // The Titan's homing rock: a networked projectile with the impact, targeting and anti-gravity parts, and a mesh.
        private static GameObject BuildTitanRock(string name)
        {
            GameObject root = HostLoop.CreatePrefab(name);
            root.layer = LayerIndex.projectile.intVal;
            GameObject mesh = Child(root, "TitanRockMesh");
            // The rock gets an empty Mesh with no vertices here, so nothing is drawn, unlike the
            // game's prefab, which has a rock model.
            mesh.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "mdlTitanRock" };
            mesh.AddComponent<MeshRenderer>().sharedMaterial = StandardMaterial("matTitanRock");

            root.AddComponent<NetworkIdentity>();
            var controller = root.AddComponent<ProjectileController>();
            controller.procCoefficient = 1f;
            var simple = root.AddComponent<ProjectileSimple>();
            simple.desiredForwardSpeed = 40f;
            simple.lifetime = 5f;
            root.AddComponent<ProjectileDamage>();
            root.AddComponent<TeamFilter>();
            var rigidbody = root.AddComponent<Rigidbody>();
            rigidbody.useGravity = true;
            root.AddComponent<SphereCollider>().radius = 1f;
            root.AddComponent<ProjectileImpactExplosion>();
            root.AddComponent<ProjectileSingleTargetImpact>();
            root.AddComponent<ProjectileSteerTowardTarget>();
            root.AddComponent<ProjectileDirectionalTargetFinder>();
            root.AddComponent<ProjectileSphereTargetFinder>();
            root.AddComponent<ProjectileTargetComponent>();
            root.AddComponent<AntiGravityForce>();
            return root;
        }

        // The Grandparent's small boulder ghost: a ghost controller and particle children.
        private static GameObject BuildBoulderGhost(string name)
        {
            GameObject root = HostLoop.CreatePrefab(name);
            Particles(Child(root, "Dust"), new Color(0.6f, 0.5f, 0.4f, 0.8f));
            Particles(Child(root, "Debris"), new Color(0.4f, 0.35f, 0.3f, 1f));
            root.AddComponent<ProjectileGhostController>();
            return root;
        }

        // A game effect: a particle child plus the effect, VFX, shake, network and sound components.
        private static GameObject BuildEffect(string name)
        {
            GameObject root = HostLoop.CreatePrefab(name);
            // Every effect key gets the same single particle child and pale color here, unlike the
            // game, where each effect prefab has its own visuals.
            Particles(Child(root, "Particles"), new Color(0.9f, 0.85f, 0.8f, 0.5f));
            root.AddComponent<EffectComponent>();
            root.AddComponent<VFXAttributes>();
            root.AddComponent<ShakeEmitter>();
            root.AddComponent<NetworkIdentity>();
            root.AddComponent<EffectStartSound>().soundString = "Play_" + name;
            return root;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static void Particles(GameObject go, Color color)
        {
            var particles = go.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.startColor = new ParticleSystem.MinMaxGradient(color);
            ParticleSystemRenderer renderer = go.GetComponent<ParticleSystemRenderer>();
            if (renderer)
            {
                renderer.sharedMaterial = StandardMaterial("matGenericParticle");
            }
        }

        // A material on the game's standard shader (also what Addressables gives for a .mat key).
        internal static Material StandardMaterial(string name)
        {
            return new Material(Shader.Find(Addressables.StandardShaderName)) { name = name };
        }
    }
}
