// Stand-in for R2API's ContentAddition: registers the mod's content in the catalogs and keeps lists of what was added.
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class ContentAddition
    {
        // Stand-in only: what has been added, in order (registrations survive HostLoop.Reset).
        public static readonly List<BuffDef> BuffDefs = new List<BuffDef>();
        public static readonly List<GameObject> Bodies = new List<GameObject>();
        public static readonly List<System.Type> EntityStateTypes = new List<System.Type>();
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<SurvivorDef> SurvivorDefs = new List<SurvivorDef>();
        public static readonly List<GameObject> Projectiles = new List<GameObject>();

        // Indexed at once by BuffCatalog.
        public static bool AddBuffDef(BuffDef buffDef)
        {
            if (!AddOnce(BuffDefs, buffDef))
            {
                return false;
            }
            BuffCatalog.Register(buffDef);
            return true;
        }

        // Indexed at the next BodyCatalog Init.
        public static bool AddBody(GameObject bodyPrefab)
        {
            if (!bodyPrefab || !bodyPrefab.GetComponent<CharacterBody>() || !AddOnce(Bodies, bodyPrefab))
            {
                return false;
            }
            BodyCatalog.AddBodyPrefab(bodyPrefab);
            return true;
        }

        public static SerializableEntityStateType AddEntityState<T>(out bool wasAdded) where T : EntityState
        {
            wasAdded = !EntityStateTypes.Contains(typeof(T));
            if (wasAdded)
            {
                EntityStateTypes.Add(typeof(T));
            }
            return new SerializableEntityStateType(typeof(T));
        }

        public static bool AddSkillDef(SkillDef skillDef)
        {
            return AddOnce(SkillDefs, skillDef);
        }

        public static bool AddSkillFamily(SkillFamily skillFamily)
        {
            return AddOnce(SkillFamilies, skillFamily);
        }

        public static bool AddSurvivorDef(SurvivorDef survivorDef)
        {
            return AddOnce(SurvivorDefs, survivorDef);
        }

        public static bool AddProjectile(GameObject projectilePrefab)
        {
            return AddOnce(Projectiles, projectilePrefab);
        }

        // Adds a live object not in the list yet; false for null, destroyed or already added.
        private static bool AddOnce<T>(List<T> added, T item) where T : Object
        {
            if (!item || added.Contains(item))
            {
                return false;
            }
            added.Add(item);
            return true;
        }
    }
}
