/*
 * Declares an assembly-level attribute that records a version string, a grouping number and a
 * nodebug flag, kept hidden from COM.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
[System.Runtime.InteropServices.ComVisible(false)]
internal sealed class DotfuscatorAttribute
    : Attribute
{
    #region Construction
    /// <summary>
    /// The three arguments are stored unchanged, and the read-only properties return them as given.
    /// </summary>
    public DotfuscatorAttribute(string version, int grouping, bool nodebug)
    {
        m_version = version;
        m_nodebug = nodebug;
        m_grouping = grouping;
    }
    #endregion

    #region Variables
    private string m_version;
    private bool m_nodebug;
    private int m_grouping;
    #endregion

    #region Properties
    public string Version
        { get { return m_version; } }

    public bool NoDebug
        { get { return m_nodebug; } }

    public int Grouping
        { get { return m_grouping; } }
    #endregion
}
