/*
 * Assembly-only attribute that holds a string, an integer and a flag set by its constructor and
 * readable through A, B and C.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
[System.Runtime.InteropServices.ComVisible(false)]
internal sealed class AssemblyTitleAttribute : Attribute
{
    string _text;
    bool _flag;
    int _number;
    /// <summary>
    /// Arguments come as text, number, flag, but B returns the flag and C the number.
    /// </summary>
    public AssemblyTitleAttribute(string text, int number, bool flag)
    {
        this._text = text;
        this._number = number;
        this._flag = flag;
    }
	
    public string A
    {
        get { return this._text; }
    }
    public bool B
    {
        get { return this._flag; }
    }
    public int C
    {
        get { return this._number; }
    }
}
