// Stand-in for RoR2's HealthComponent: damage, barrier and death, without the game's proc chain.
using UnityEngine;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        private float _fullHealth;

        public float health { get; set; }

        /// <summary>
        /// Barrier never decays here. In RoR2 it drains over time.
        /// </summary>
        public float barrier { get; private set; }

        public bool alive => health > 0f;

        public CharacterBody body => GetComponent<CharacterBody>();

        // Setting it keeps the current health fraction (a body's maxHealth feeds it on RecalculateStats).
        public float fullHealth
        {
            get => _fullHealth;
            set
            {
                float newFull = Mathf.Max(0f, value);
                health = _fullHealth > 0f ? health * (newFull / _fullHealth) : newFull;
                _fullHealth = newFull;
                barrier = Mathf.Min(barrier, newFull);
            }
        }

        private void Start()
        {
            CharacterBody b = body;
            if (b)
            {
                b.RecalculateStats();
            }
            health = _fullHealth;
        }

        public void AddBarrier(float value)
        {
            if (!alive)
            {
                return;
            }
            barrier = Mathf.Clamp(barrier + value, 0f, _fullHealth);
        }

        // Runs the On.RoR2.HealthComponent.TakeDamageProcess hooks around the real process.
        public void TakeDamage(DamageInfo damageInfo)
        {
            On.RoR2.HealthComponent.RunTakeDamageProcess(this, damageInfo, (self, info) => self.TakeDamageProcessCore(info));
        }

        private void TakeDamageProcessCore(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive)
            {
                return;
            }
            float amount = damageInfo.damage;
            if (damageInfo.crit)
            {
                amount *= 2f;
            }
            CharacterBody b = body;
            float armor = b ? b.armor : 0f;
            amount *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            amount = Mathf.Max(0f, amount);

            float rest = amount;
            // Damage goes from barrier straight to health, because this stub has no shield layer.
            // In RoR2, shield absorbs damage before health.
            if (barrier > 0f)
            {
                float absorbed = Mathf.Min(barrier, rest);
                barrier -= absorbed;
                rest -= absorbed;
            }
            health = Mathf.Max(0f, health - rest);
            HostLoop.Damage.Add((gameObject, amount, health, _fullHealth));
            if (!alive)
            {
                OnDeath();
            }
        }

        // Hands the "Body" machine the CharacterDeathBehavior's death state.
        private void OnDeath()
        {
            barrier = 0f;
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (!death)
            {
                return;
            }
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (machine)
            {
                machine.SetNextState(EntityStateCatalog.InstantiateState(death.deathState));
            }
        }
    }
}
