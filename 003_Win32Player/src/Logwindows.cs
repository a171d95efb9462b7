/*
 * An empty internal class with no fields, methods or base type.
 */
namespace Win32Player
{
    class Logwindows
    {
    }
}
