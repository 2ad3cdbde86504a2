// Stand-in for RoR2.Projectile's ProjectileGhostController: the visible ghost follows its projectile and goes when the projectile does.
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileGhostController : MonoBehaviour
    {
        // The projectile's transform, set when the projectile makes its ghost.
        public Transform authorityTransform;

        private void Update()
        {
            if (!authorityTransform)
            {
                Destroy(gameObject);
                return;
            }
            transform.position = authorityTransform.position;
            transform.rotation = authorityTransform.rotation;
        }
    }
}
