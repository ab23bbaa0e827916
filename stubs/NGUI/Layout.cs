// Stand-in for NGUI (widget kit): grids, tables, scroll views and centring on a child.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f, cellHeight = 200f;
    public int maxPerLine;
    public bool repositionNow;

    protected void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    public List<Transform> GetChildList() { return NGUITools.Children(transform, false); }

    public Transform GetChild(int index) { var list = GetChildList(); return index < list.Count ? list[index] : null; }

    // Horizontal rows of maxPerLine cells (one row when 0).
    public void Reposition()
    {
        var list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
            list[i].localPosition = new Vector3(x * cellWidth, -y * cellHeight, 0f);
        }
    }
}

public class UITable : MonoBehaviour
{
    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool repositionNow;
    public UIPanel mPanel;

    protected void Start() { mPanel = NGUITools.FindInParents<UIPanel>(gameObject); }

    protected void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    public List<Transform> GetChildList() { return NGUITools.Children(transform, true); }

    // Cells as large as the largest child widget, `columns` per row (one row when 0), laid out downward.
    public void Reposition()
    {
        if (mPanel == null) mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        var list = GetChildList();
        float w = 0f, h = 0f;
        foreach (var t in list)
        {
            var wd = t.GetComponent<UIWidget>();
            if (wd != null) { w = Mathf.Max(w, wd.width); h = Mathf.Max(h, wd.height); }
        }
        for (int i = 0; i < list.Count; i++)
        {
            int x = columns > 0 ? i % columns : i, y = columns > 0 ? i / columns : 0;
            list[i].localPosition = new Vector3(x * (w + 2 * padding.x) + padding.x, -y * (h + 2 * padding.y) - padding.y, 0f);
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public UIProgressBar horizontalScrollBar, verticalScrollBar;

    public void MoveRelative(Vector3 relative) { transform.localPosition += relative; }
}

public class UICenterOnChild : MonoBehaviour { }
