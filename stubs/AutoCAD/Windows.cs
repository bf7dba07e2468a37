// Plain stand-in of the AutoCAD API (main window and ribbon) for running the add-in here; not the real host.
// Orientation and the images are typed object: the add-in only assigns WPF values to them, and the stand-in
// stays loadable under Mono, which has no WPF.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        public IntPtr Handle { get; set; }
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; set; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
        public bool IsActive { get; set; }
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public List<RibbonButton> Items { get; } = new List<RibbonButton>();
    }

    public enum RibbonItemSize { Large }

    public class RibbonButton
    {
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public bool ShowText { get; set; }
        public object Orientation { get; set; }
        public RibbonItemSize Size { get; set; }
        public object CommandParameter { get; set; }
        public ICommand CommandHandler { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }
}
