// Stand-in for AutoCAD's ribbon API, Autodesk.Windows (the host program can't be had here): the
// application menu and the Quick Access Toolbar as plain lists of items, with only the members
// that the plug-in uses.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static ApplicationMenu ApplicationMenu { get; } = new ApplicationMenu();

        public static ToolBars.QuickAccessToolBarSource QuickAccessToolBar { get; } = new ToolBars.QuickAccessToolBarSource();
    }

    public class ApplicationMenu
    {
        public event EventHandler Opening;

        public ApplicationMenuItem MenuContent { get; } = new ApplicationMenuItem();

        /// <summary>
        /// The host's part: the user opens the application menu.
        /// </summary>
        public void RaiseOpening()
        {
            Opening?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public bool ShowText { get; set; } = true;
        public ICommand CommandHandler { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
    }

    public class RibbonSplitButton : RibbonButton
    {
        public bool IsSplit { get; set; } = true;
        public bool IsSynchronizedWithCurrentItem { get; set; } = true;
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class ApplicationMenuItem : RibbonButton
    {
        public bool IsSplit { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }
}

namespace Autodesk.Windows.ToolBars
{
    public class QuickAccessToolBarSource
    {
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();

        public void AddStandardItem(RibbonItem item)
        {
            Items.Add(item);
        }
    }
}
