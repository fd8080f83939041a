// Stand-in for Microsoft.Office.Core (office.dll, not served by any registry): the ribbon interfaces and the enumerations the add-in uses.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>Implemented by the add-in's ribbon: Office asks it for the ribbon XML of a window type.</summary>
    [Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The control a ribbon callback is called for.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    /// <summary>The loaded ribbon, handed to the onLoad callback.</summary>
    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    /// <summary>Host/test hook: a ribbon control to pass to callbacks.</summary>
    public class HostRibbonControl : IRibbonControl
    {
        public HostRibbonControl(string id, string tag = null, object context = null)
        {
            Id = id;
            Tag = tag;
            Context = context;
        }

        public string Id { get; private set; }
        public object Context { get; private set; }
        public string Tag { get; private set; }
    }

    /// <summary>Host/test hook: a ribbon that records the invalidations the add-in asks for.</summary>
    public class HostRibbonUI : IRibbonUI
    {
        public HostRibbonUI()
        {
            InvalidatedControls = new List<string>();
        }

        public int InvalidateCount { get; private set; }
        public List<string> InvalidatedControls { get; private set; }

        public void Invalidate()
        {
            InvalidateCount++;
        }

        public void InvalidateControl(string ControlID)
        {
            InvalidatedControls.Add(ControlID);
        }
    }
}
