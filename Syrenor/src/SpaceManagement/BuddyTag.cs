/*
 * Declares the BuddyTag class, which has no members.
 */
namespace Syrenor.SpaceManagement
{
    class BuddyTag
    {
    }
}
