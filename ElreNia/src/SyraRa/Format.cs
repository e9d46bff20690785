/*
 * Declares the Format enum, naming six value kinds from None to Date.
 */
using System;
using ElreNia;

namespace SyraRa
{
    /// <summary>
    /// None comes first, so it is zero and the default value.
    /// </summary>
    public enum Format { None, Double, Integer, Time, TimeValue, Date };
}
