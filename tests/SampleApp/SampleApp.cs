/*
 * Test add-in parts that a host can load by name: an application that only counts its start-ups
 * and shutdowns, a command that records the UIApplication from its command data, and a menu
 * creator that lists that command by this assembly's location and the command's full type name.
 * Every piece returns Succeeded and keeps its results in static fields, so a test reads them from
 * the types without holding the instances the host created.
 */
using Ac.AppApi.Controllers.Interfaces;
using Ac.AppApi.Models.Menu;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SampleApp
{
    public class SampleApplication : IExternalApplication
    {
        /// <summary>
        /// The counters are static and never reset, so they add up across every instance and every
        /// run in the same process.
        /// </summary>
        public static int Started;
        public static int Stopped;

        public Result OnStartup(UIControlledApplication application)
        {
            Started++;
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            Stopped++;
            return Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class SampleCommand : IExternalCommand
    {
        public static UIApplication RanIn;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RanIn = commandData.Application;
            return Result.Succeeded;
        }
    }

    public class SampleMenu : IDocableMenuCreator
    {
        public DocableMenu CreateDocableAplicationMenus(UIApplication uiApp)
        {
            var menu = new DocableMenu();
            menu.Items.Add(new DockableMenuItem { Text = "Sample command", AssemblyPath = GetType().Assembly.Location, ClassName = typeof(SampleCommand).FullName });
            return menu;
        }
    }
}
