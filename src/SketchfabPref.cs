/*
 * Stores a user id, a keep-logged-in flag and a draft flag under keys named after
 * SketchfabPrefType members. The constructor loads them with an empty string and false as
 * defaults. Each setter writes its key only when the value changes, and flush rewrites all three
 * keys.
 */
using UnityEngine;

public class SketchfabPref : KeyValuePreferences
{
    public enum SketchfabPrefType
    {
        UserId,
        IsKeepLoggedIn,
        IsDraft
    }

    private string m_userId;
    public delegate void VoidDelegate();

    public VoidDelegate onKeepLoggedInChanged;
    private bool m_isKeepLoggedIn;

    private bool m_isDraft;

    public SketchfabPref() : base("Sketchfab")
    {
        m_userId = GetPlayerPrefString(SketchfabPrefType.UserId.ToString(), string.Empty);
        m_isKeepLoggedIn = GetPlayerPrefBool(SketchfabPrefType.IsKeepLoggedIn.ToString(), false);
        m_isDraft = GetPlayerPrefBool(SketchfabPrefType.IsDraft.ToString(), false);
    }

    public void flush()
    {
        SetPlayerPrefString(SketchfabPrefType.UserId.ToString(), m_userId);
        SetPlayerPrefBool(SketchfabPrefType.IsKeepLoggedIn.ToString(), m_isKeepLoggedIn);
        SetPlayerPrefBool(SketchfabPrefType.IsDraft.ToString(), m_isDraft);
    }

    public string UserId
    {
        get => m_userId;
        set
        {
            // String == compares by value, so assigning an equal id skips the write.
            if (m_userId == value)
            {
                return;
            }

            m_userId = value;
            SetPlayerPrefString(SketchfabPrefType.UserId.ToString(), value);
        }
    }

    public bool IsKeepLoggedIn
    {
        get => m_isKeepLoggedIn;
        set
        {
            if (m_isKeepLoggedIn == value)
            {
                return;
            }

            m_isKeepLoggedIn = value;
            SetPlayerPrefBool(SketchfabPrefType.IsKeepLoggedIn.ToString(), m_isKeepLoggedIn);
        }
    }

    public bool IsDraft
    {
        get => m_isDraft;
        set
        {
            if (m_isDraft == value)
            {
                return;
            }

            m_isDraft = value;
            SetPlayerPrefBool(SketchfabPrefType.IsDraft.ToString(), m_isDraft);
        }
    }
}
