// Stand-in for RoR2's CharacterDeathBehavior: holds the state the "Body" machine gets when its HealthComponent dies.
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public SerializableEntityStateType deathState;
    }
}
