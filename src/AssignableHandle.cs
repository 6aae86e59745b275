/*
 * Assignment hook between two AssignableHandle pointers; its body does nothing.
 */
using System.Runtime.CompilerServices;

internal struct AssignableHandle
{
    [SpecialName]
    public static unsafe void AssignHandle(AssignableHandle* target, AssignableHandle* source)
    {
    }
}
