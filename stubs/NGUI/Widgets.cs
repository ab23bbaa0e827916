// Stand-in for NGUI (widget kit): rects, widgets, labels, sprites, textures, panels and the UI root.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    // The relative offset is not kept: an anchored widget sits on its target (see UpdateAnchors).
    public class AnchorPoint
    {
        public Transform target;
        public AnchorPoint(float relative = 0f) { }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(), rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint(), topAnchor = new AnchorPoint();

    public void SetAnchor(Transform t)
    {
        leftAnchor.target = rightAnchor.target = bottomAnchor.target = topAnchor.target = t;
        ResetAnchors();
        UpdateAnchors();
    }

    public void ResetAnchors() { }

    // A widget anchored to a plain transform sits on that transform's position.
    public void UpdateAnchors()
    {
        var t = leftAnchor.target ?? rightAnchor.target ?? bottomAnchor.target ?? topAnchor.target;
        if (t != null) transform.position = t.position;
    }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int width = 100, height = 100;
    public float alpha { get { return color.a; } set { color.a = value; } }
}

public class UILabel : UIWidget
{
    string mText = "";
    public string text { get { return mText; } set { mText = value ?? ""; } }
}

public class UISprite : UIWidget { }

public class UITexture : UIWidget
{
    float mFillAmount = 1f;
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
    public Texture mainTexture { get; set; }
}

// The root panel's size is the UI root's virtual resolution.
public class UIPanel : UIRect
{
    public float width { get { var r = NGUITools.FindInParents<UIRoot>(gameObject); return r != null ? r.manualWidth : 1280; } }
    public float height { get { var r = NGUITools.FindInParents<UIRoot>(gameObject); return r != null ? r.manualHeight : 720; } }
}

public class UIRoot : MonoBehaviour
{
    public int manualWidth = 1280, manualHeight = 720;
}
