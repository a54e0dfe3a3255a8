/*
 * Attribute carrying a warning text, usable only inside this assembly.
 */
using System;

internal class Evaluation : Attribute
{
    internal Evaluation(string warning)
    {
        Warning = warning;
    }

    internal readonly string Warning;
}
