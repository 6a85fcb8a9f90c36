/*
 * Toggles a ribbon panel for an app on the tab the app names, creating the tab, the panel and its
 * buttons on first use, then records the new state in the registry. It needs the UIApplication
 * captured by RevitEventsController and reports errors through ErrorOccuredEvent.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using Prism.Events;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Services;
using ValtaLor.T4RDock.Services.Installation;

namespace ValtaLor.T4RDock.UI.Controllers
{
    /// <summary>
    /// Shows or hides an app's panel on Revit's ribbon
    /// </summary>
    public class RevitToolbarController
    {
        private readonly RevitEventsController _revitEventsController;
        private readonly IEventAggregator _eventAggregator;
        private readonly RegistryController _registryController;

        public RevitToolbarController(RevitEventsController revitEventsController, IEventAggregator eventAggregator, RegistryController registryController)
        {
            _revitEventsController = revitEventsController;
            _eventAggregator = eventAggregator;
            _registryController = registryController;
        }

        /// <summary>
        /// Hides the app's panel when it is shown; else shows it, creating it with a button for each command of the app's menu
        /// </summary>
        public void CreateOrHideToolbar(AppModel app)
        {
            // Before Revit's first Idling there is no UIApplication, and the call does nothing.
            var uiApp = _revitEventsController.UiApp;
            if (uiApp == null)
                return;
            try
            {
                var panel = FindPanel(uiApp, app);
                // A missing panel gives true, a hidden panel true and a visible panel false, so a
                // shown panel gets hidden and a new one gets shown.
                app.CreateRevitToolbar = panel == null || !panel.Visible;
                if (panel == null)
                    panel = CreatePanel(uiApp, app);
                panel.Visible = app.CreateRevitToolbar;
                // The flag is written only for an app already registered.
                _registryController.SetCreateRevitToolbar(app);
            }
            catch (Exception ex)
            {
                _eventAggregator.GetEvent<ErrorOccuredEvent>().Publish(new ErrorOccuredEventArgs { Message = ex.Message });
            }
        }

        private static RibbonPanel FindPanel(UIApplication uiApp, AppModel app)
        {
            try
            {
                // Panels are matched by exact name within the app's tab.
                return uiApp.GetRibbonPanels(app.RevitToolbarTabName).FirstOrDefault(p => p.Name == app.RevitToolbarPanelName);
            }
            catch (Exception)
            {
                // the tab does not exist yet
                return null;
            }
        }

        private RibbonPanel CreatePanel(UIApplication uiApp, AppModel app)
        {
            try
            {
                uiApp.CreateRibbonTab(app.RevitToolbarTabName);
            }
            catch (Exception)
            {
                // the tab exists already
            }
            var panel = uiApp.CreateRibbonPanel(app.RevitToolbarTabName, app.RevitToolbarPanelName);
            if (app.Assembly == null)
                app.LoadAssembly();
            // A menu the app already holds is reused; otherwise it is loaded from the assembly
            // loaded just above.
            var menu = app.Menu ?? new DockableMenuLoader(_eventAggregator, uiApp).LoadMenus(app);
            // Without a menu the panel stays empty.
            foreach (var item in menu?.Items ?? Enumerable.Empty<Ac.AppApi.Models.Menu.DockableMenuItem>())
            {
                // The command's class name serves both as the button's name and as the class Revit
                // runs from the given assembly path.
                panel.AddItem(new PushButtonData(item.ClassName, item.Text, item.AssemblyPath, item.ClassName));
            }
            return panel;
        }
    }
}
