/*
 * Declares an empty internal class in the SSSEDemo namespace, with no members.
 */
namespace SSSEDemo
{
    class MultiTheadTest
    {
    }
}
