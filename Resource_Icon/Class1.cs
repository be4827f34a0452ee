/*
 * Declares an empty public class that has no fields, methods or behavior.
 */
namespace Resource_Icon
{
    public class Class1
    {
    }
}
