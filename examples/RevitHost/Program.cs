// An example host that does Revit's part for the add-in and no more: it reads the .addin manifest, loads the add-in,
// starts it with the Revit stand-in's application, runs the ribbon's About and Hide/Show Dock commands, raises Idling,
// keeps the Windows Forms message loop going while a window is open, shuts the add-in down, and prints each step.
// Usage: RevitHost.exe [seconds to keep windows open; default: until they are closed]
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var addinFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValtaLor.T4RDock.addin");
            var windowSeconds = args.Length > 0 ? int.Parse(args[0]) : -1;
            var addin = XDocument.Load(addinFile).Descendants("AddIn").First();
            var assemblyPath = Path.Combine(Path.GetDirectoryName(addinFile), (string)addin.Element("Assembly"));
            var className = (string)addin.Element("FullClassName");

            Console.WriteLine($"Loading {className} from {assemblyPath}");
            var assembly = Assembly.LoadFrom(assemblyPath);
            var application = (IExternalApplication)assembly.CreateInstance(className);
            var revit = new UIApplication { ActiveUIDocument = new UIDocument() };
            var revitStartup = new UIControlledApplication(revit);

            Run("OnStartup", () => application.OnStartup(revitStartup));
            try
            {
                var panel = revit.GetRibbonPanels("TOOLS 4 BIM").Single();
                Console.WriteLine($"Ribbon: TOOLS 4 BIM / {panel.Name}: {string.Join(", ", panel.GetItems().Select(i => i.ItemText))}");
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Ribbon: the add-in created no tab (its start-up did not get that far).");
            }

            Run("About", () => RunCommand(assembly, "ValtaLor.T4RDock.Commands.cAbout", revit));
            KeepWindowsOpen(windowSeconds);
            Run("Hide/Show Dock", () => RunCommand(assembly, "ValtaLor.T4RDock.Commands.cDockVisibilityToggle", revit));
            Run("Idling", () =>
            {
                revitStartup.RaiseIdling();
                return Result.Succeeded;
            });
            Run("OnShutdown", () => application.OnShutdown(revitStartup));
        }

        private static void Run(string step, Func<Result> action)
        {
            try
            {
                Console.WriteLine($"{step}: {action()}");
            }
            catch (Exception ex)
            {
                var reason = ex.GetBaseException();
                Console.WriteLine($"{step} failed: {reason.GetType().Name}: {reason.Message}");
                if (Type.GetType("Mono.Runtime") != null)
                    Console.WriteLine("  (Mono has no WPF, PresentationCore and PresentationFramework, so the dock pane cannot load here; going on.)");
            }
        }

        /// <summary>Runs a ribbon button's command as Revit does, with command data Revit creates.</summary>
        private static Result RunCommand(Assembly assembly, string className, UIApplication revit)
        {
            var commandData = (ExternalCommandData)typeof(ExternalCommandData).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(null);
            commandData.Application = revit;
            var message = "";
            return ((IExternalCommand)assembly.CreateInstance(className)).Execute(commandData, ref message, new ElementSet());
        }

        /// <summary>Keeps the message loop going, as Revit's would, while a window is open.</summary>
        private static void KeepWindowsOpen(int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (Application.OpenForms.Count > 0 && (seconds < 0 || watch.Elapsed.TotalSeconds < seconds))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                Console.WriteLine($"Window \"{form.Text}\" shows: {string.Join(" | ", form.Controls.Cast<Control>().Select(c => c.Text.Replace("\n", " ")))}");
                form.Close();
            }
        }
    }
}
