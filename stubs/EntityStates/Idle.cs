// Stand-in for RoR2's EntityStates.Idle: a state that does nothing (the "Weapon" machine's main state).
namespace EntityStates
{
    public class Idle : EntityState
    {
    }
}
