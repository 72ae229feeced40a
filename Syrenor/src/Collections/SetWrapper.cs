/*
 * Declares SetWrapper, an internal class with no members.
 */
namespace Syrenor.Collections
{
    class SetWrapper
    {
    }
}
