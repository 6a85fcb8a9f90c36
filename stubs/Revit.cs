// Stand-in for Revit's API (RevitAPI.dll, RevitAPIUI.dll) and AdWindows.dll: a plain host that lets the add-in run
// outside Revit. It holds the members the add-in calls, and what a host needs to play Revit: create the application
// objects, raise Idling (which also runs the raised external events) and keep the ribbon and dockable panes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    public enum JournalingMode { UsingCommandData, NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { Mode = mode; }
        public JournalingMode Mode { get; }
    }
}

namespace Autodesk.Revit.DB
{
    public class ElementSet : List<object> { }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData() { }
        public UIApplication Application { get; set; }
    }

    /// <summary>An external event runs its handler the next time the host is idle.</summary>
    public class ExternalEvent
    {
        private static readonly Queue<IExternalEventHandler> Raised = new Queue<IExternalEventHandler>();
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public void Raise()
        {
            // Raise returns nothing in this stub; Revit's Raise returns an ExternalEventRequest
            // that tells whether the request was accepted.
            lock (Raised) Raised.Enqueue(_handler);
        }

        internal static void RunRaised(UIApplication app)
        {
            while (true)
            {
                IExternalEventHandler handler;
                lock (Raised)
                {
                    if (Raised.Count == 0) return;
                    handler = Raised.Dequeue();
                }
                handler.Execute(app);
            }
        }
    }

    public class UIDocument { }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class DockablePaneProviderData
    {
        private object _element;
        public FrameworkElement FrameworkElement { get => (FrameworkElement)_element; set => _element = value; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        internal static readonly Dictionary<Guid, DockablePane> Registered = new Dictionary<Guid, DockablePane>();
        private bool _shown = true;

        internal DockablePane(string title) { Title = title; }

        public string Title { get; }

        public static bool PaneIsRegistered(DockablePaneId id) => Registered.ContainsKey(id.Guid);

        public bool IsShown() => _shown;
        /// <summary>
        /// Show and Hide only flip a flag in this stub, so IsShown reports the last call; Revit
        /// shows or hides the pane on screen.
        /// </summary>
        public void Show() { _shown = true; }
        public void Hide() { _shown = false; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        private object _image, _largeImage;
        protected ButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public ImageSource Image { get => (ImageSource)_image; set => _image = value; }
        public ImageSource LargeImage { get => (ImageSource)_largeImage; set => _largeImage = value; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text, assemblyName, className) { }
    }

    public class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
    }

    public class RibbonButton : RibbonItem
    {
        private object _image, _largeImage;
        public string AssemblyName { get; internal set; }
        public string ClassName { get; internal set; }
        public ImageSource Image { get => (ImageSource)_image; set => _image = value; }
        public ImageSource LargeImage { get => (ImageSource)_largeImage; set => _largeImage = value; }
    }

    public class PushButton : RibbonButton { }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }
        public bool Visible { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only PushButtonData is accepted in this stub: any other item data throws
            // InvalidCastException here, while Revit also takes other button kinds.
            var data = (PushButtonData)itemData;
            var button = new PushButton { Name = data.Name, ItemText = data.Text, AssemblyName = data.AssemblyName, ClassName = data.ClassName };
            _items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    /// <summary>The running Revit session: its ribbon, dockable panes and active document.</summary>
    public class UIApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

        public UIDocument ActiveUIDocument { get; set; }

        public IntPtr MainWindowHandle => System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.ContainsKey(tabName))
                throw new ArgumentException("Tab " + tabName + " already exists.");
            _tabs[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!_tabs.TryGetValue(tabName, out var panels))
                throw new ArgumentException("Tab " + tabName + " does not exist.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) =>
            _tabs.TryGetValue(tabName, out var panels) ? panels.ToList() : throw new ArgumentException("Tab " + tabName + " does not exist.");

        public DockablePane GetDockablePane(DockablePaneId id) =>
            DockablePane.Registered.TryGetValue(id.Guid, out var pane) ? pane : throw new ArgumentException("Pane is not registered.");
    }

    /// <summary>Revit's application object as an add-in sees it during OnStartup and OnShutdown.</summary>
    public class UIControlledApplication
    {
        public UIControlledApplication(UIApplication application) { Application = application; }

        internal UIApplication Application { get; }

        public event EventHandler<IdlingEventArgs> Idling;

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            // The provider fills its data, which is then dropped, so no pane window is ever shown
            // here, unlike Revit, which hosts the provider's FrameworkElement in a dockable pane.
            provider?.SetupDockablePane(new DockablePaneProviderData());
            DockablePane.Registered[id.Guid] = new DockablePane(title);
        }

        public void CreateRibbonTab(string tabName) => Application.CreateRibbonTab(tabName);

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => Application.CreateRibbonPanel(tabName, panelName);

        /// <summary>What the host does when it is idle: raise Idling, then run the raised external events.</summary>
        public void RaiseIdling()
        {
            Idling?.Invoke(Application, new IdlingEventArgs());
            ExternalEvent.RunRaised(Application);
        }
    }
}

namespace Autodesk.Windows
{
    public class RibbonControl
    {
        public bool IsFocused { get; private set; }
        /// <summary>
        /// Focus only sets IsFocused and returns true in this stub; it moves no keyboard focus,
        /// unlike a WPF control's Focus.
        /// </summary>
        public bool Focus() => IsFocused = true;
    }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }
}
