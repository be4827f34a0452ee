/*
 * Declares an empty public class that has no members and no behavior.
 */
namespace Resource_Default
{
    public class PlaceholderClass
    {
    }
}
