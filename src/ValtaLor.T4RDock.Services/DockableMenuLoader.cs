/*
 * Builds the dockable menu for an installed app. It uses reflection to create the class named in
 * the app's ClassName from the app's loaded assembly, then asks that object for menus using the
 * stored Revit UIApplication. A successfully built menu is also stored on the app's Menu.
 */
using Ac.AppApi.Controllers.Interfaces;
using Ac.AppApi.Models.Menu;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Services.Logger;
using Autodesk.Revit.UI;
using Prism.Events;
using System;

namespace ValtaLor.T4RDock.Services
{
    public class DockableMenuLoader
    {
        private IEventAggregator _eventAggregator;
        private UIApplication _uiApp;

        public DockableMenuLoader(IEventAggregator eventAggregator, UIApplication uiApp)
        {
            _eventAggregator = eventAggregator;
            _uiApp = uiApp;        
        }

        /// <summary>
        /// Returns an empty DocableMenu when app is null, when its ClassName is empty, or when no
        /// UIApplication was given. Returns null when the type is not in the assembly, or when
        /// creating it, casting it to IDocableMenuCreator or building the menu throws; that
        /// exception is logged.
        /// </summary>
        public DocableMenu LoadMenus(AppModel app)
        {
            DocableMenu theResult = new DocableMenu();

            if (app != null && app.ClassName != String.Empty)
            {
                try
                {
                    Type type = app.Assembly.GetType(app.ClassName);

                    if (type != null)
                    {
                        object o = System.Activator.CreateInstance(type);

                        IDocableMenuCreator docableMenu = (IDocableMenuCreator)o;

                        if (_uiApp != null)
                        {
                            app.Menu = theResult = docableMenu.CreateDocableAplicationMenus(_uiApp);
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine("The menu of " + app + " could not be created", ex);
                    return null;
                }

            }

            return theResult;
        }
    }
}
