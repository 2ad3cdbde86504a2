// Stand-in for RoR2's EntityStates.InterruptPriority: a state may be replaced by a skill whose priority is at least its minimum.
namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Death
    }
}
