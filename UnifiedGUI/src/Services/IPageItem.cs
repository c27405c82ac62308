/*
 * Named page whose settable list holds its name and command items.
 */
using System.Collections.Generic;

namespace UnifiedGUI.Services
{
    public interface IPageItem
    {
        string Name { get; set; }
        List<IDataItem> Data { get; set; }
    }
}
