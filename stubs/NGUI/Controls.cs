// Stand-in for NGUI 3.x controls (UIButton, UIToggle, UIInput, UIProgressBar, UIPlaySound): they keep their values and fire their EventDelegates.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    // As NGUI: a button is enabled while its collider is, and disabling it turns the collider off.
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider col = GetComponent<Collider>();
            return col == null || col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = value;
            else enabled = value;
        }
    }

    void OnClick()
    {
        if (isEnabled) EventDelegate.Execute(onClick);
    }
}

public class UIToggle : MonoBehaviour
{
    static List<UIToggle> list = new List<UIToggle>();

    static UIToggle() { Host.onReset += list.Clear; }

    public int group;
    public bool startsActive;
    public bool instantTween;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive = true;
    bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else if (group == 0 || value) Set(value);
        }
    }

    void OnEnable() { list.Add(this); }

    void OnDisable() { list.Remove(this); }

    void Start()
    {
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    void OnClick()
    {
        if (enabled) value = !value;
    }

    public void Set(bool state)
    {
        if (!mStarted)
        {
            mIsActive = state;
            startsActive = state;
        }
        else if (mIsActive != state)
        {
            if (group != 0 && state)
            {
                foreach (UIToggle t in list.ToArray())
                    if (t != this && t != null && t.group == group) t.Set(false);
            }
            mIsActive = state;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = "";
            if (mValue == value) return;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }

    public void Submit()
    {
        if (NGUITools.GetActive(this)) EventDelegate.Execute(onSubmit);
    }
}

public class UIProgressBar : MonoBehaviour
{
    public UIWidget foregroundWidget;

    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            UIBasicSprite fill = foregroundWidget as UIBasicSprite;
            if (fill != null) fill.fillAmount = v;
        }
    }

    public float alpha
    {
        set { if (foregroundWidget != null) foregroundWidget.alpha = value; }
    }
}

public class UIPlaySound : MonoBehaviour
{
    public AudioClip audioClip;
}
