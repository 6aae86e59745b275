/*
 * Holds four Guid fields that the constructor leaves at their default.
 */
using System;

internal class GuidSet
{
    private Guid first;
    private Guid second;
    private Guid third;
    private Guid fourth;

    public GuidSet()
    {
    }
}
