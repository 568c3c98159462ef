/*
 * Declares an internal class Stage with no members.
 */
namespace InstantClientLogic.HardCore
{
    class Stage
    {
        
    }
}
