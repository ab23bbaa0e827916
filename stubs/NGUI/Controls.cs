// Stand-in for NGUI (widget kit): event delegates, buttons, progress bars, sliders, toggles, inputs, popup lists.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();
    readonly Callback mCallback;
    readonly MonoBehaviour mTarget;
    readonly string mMethodName;

    public EventDelegate(Callback call) { mCallback = call; }
    public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

    // Calls the callback, or the target's parameterless method of that name (public or not).
    public bool Execute()
    {
        if (mCallback != null) { mCallback(); return true; }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
        for (var t = mTarget.GetType(); t != null; t = t.BaseType)
        {
            var m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null) continue;
            try { m.Invoke(mTarget, null); } catch (TargetInvocationException e) { throw e.InnerException; }
            return true;
        }
        return false;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var d in list.ToArray()) d?.Execute();
    }
}

public class UIButtonColor : MonoBehaviour
{
    /// <summary>
    /// The stub never applies this pressed colour, whereas NGUI's UIButtonColor tweens to it while
    /// the button is held.
    /// </summary>
    public Color pressed = new Color(183 / 255f, 163 / 255f, 123 / 255f, 1f);
    public Color disabledColor = Color.grey;
    bool mInit;
    Color mDefault;

    public Color defaultColor
    {
        get { Init(); return mDefault; }
        set { Init(); mDefault = value; Apply(); }
    }

    void Init()
    {
        if (mInit) return;
        mInit = true;
        var w = GetComponent<UIWidget>();
        mDefault = w != null ? w.color : Color.white;
    }

    protected void Apply()
    {
        var w = GetComponent<UIWidget>();
        if (w != null) w.color = isEnabled ? defaultColor : disabledColor;
    }

    bool mEnabled = true;
    public virtual bool isEnabled { get { return enabled && mEnabled; } set { Init(); mEnabled = value; Apply(); } }
}

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    // Sent when the button is clicked; an enabled button runs its onClick delegates.
    public void OnClick()
    {
        // Unlike NGUI, the stub neither checks nor sets UIButton.current around running the
        // delegates.
        if (isEnabled) EventDelegate.Execute(onClick);
    }
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;
    public UIWidget backgroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            var v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            if (current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); } finally { current = null; }
        }
    }
}

public class UISlider : UIProgressBar { }

public class UIToggle : MonoBehaviour
{
    /// <summary>
    /// A plain property in this stub: setting it fires no onChange delegates and updates no toggle
    /// group, unlike NGUI's UIToggle.
    /// </summary>
    public bool value { get; set; }
}

public class UIInput : MonoBehaviour
{
    string mValue = "";
    public string value { get { return mValue; } set { mValue = value ?? ""; } }
}

public class UIPopupList : MonoBehaviour
{
    public string value { get; set; }
}
