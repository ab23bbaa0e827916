// Stand-in for NGUI (widget kit): grids, tables, scroll views and centring on a child.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Lays its children out in one row of 200-wide cells when repositionNow is set.
public class UIGrid : MonoBehaviour
{
    public bool repositionNow;

    protected void Update() { if (repositionNow) { repositionNow = false; NGUITools.Row(NGUITools.Children(transform, false), 200f); } }

    public Transform GetChild(int index) { var list = NGUITools.Children(transform, false); return index < list.Count ? list[index] : null; }
}

// Lays its active children out in one row of cells as wide as the widest child widget when repositionNow is set.
public class UITable : MonoBehaviour
{
    public bool repositionNow;
    public UIPanel mPanel;

    protected void Start() { mPanel = NGUITools.FindInParents<UIPanel>(gameObject); }

    protected void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        var list = GetChildList();
        NGUITools.Row(list, list.Select(t => t.GetComponent<UIWidget>()).Where(w => w != null).Select(w => (float)w.width).DefaultIfEmpty(0f).Max());
    }

    public List<Transform> GetChildList() { return NGUITools.Children(transform, true); }
}

public class UIScrollView : MonoBehaviour
{
    public UIProgressBar verticalScrollBar;

    public void MoveRelative(Vector3 relative) { transform.localPosition += relative; }
}

public class UICenterOnChild : MonoBehaviour { }
