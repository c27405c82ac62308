/*
 * Named item carrying a command string; it is cloneable and redeclares ToString.
 */
using System;

namespace UnifiedGUI.Services
{
    public interface IConfigDataItem : ICloneable
    {
        string Name { get; }
        string Command { get; }

        string ToString();
    }
}
