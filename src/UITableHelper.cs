/// Extension methods for UITable

using System;
using UnityEngine;
public static class UITableHelper
{
    public static void EnsureVisible(this UITable table, Transform child)
    {
        var panel = table.mPanel.GetComponent<UIScrollView>();
        var children = table.GetChildList();
        var index = children.IndexOf(child);
        // The scrollbar value is index/count, using index+1 past the midpoint: with 10 children,
        // index 3 gives 0.3 and index 7 gives 0.8. A table with no children leaves it unchanged.
        if (children.Count > 0)
            panel.verticalScrollBar.value = (float)(index > children.Count / 2 ? index + 1 : index) / children.Count;
    }
}
