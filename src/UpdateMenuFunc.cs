#region File Description
//-----------------------------------------------------------------------------
// UpdateMenuFunc - used by menu entries
//-----------------------------------------------------------------------------
#endregion

namespace Lacrosse
{
    /// <summary>
    /// Prototype for delegate used with menu entries
    /// </summary>
    public delegate void UpdateMenuFunc();

    /// <summary>
    /// Variant for entries that pass one float value to the callback, unlike the parameterless form
    /// above.
    /// </summary>
    public delegate void UpdateMenuFuncParam(float Param);
}
