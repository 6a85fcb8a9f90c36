/*
 * Sets up a Revit add-in that hosts a dockable pane, adds a ribbon panel with a show/hide toggle
 * button and an About button, and forwards Revit startup and shutdown to the features of installed
 * products. OnStartup fills the static fields of cDockVisibilityToggle, and that command later
 * reaches the same DockablePaneToggleButton through them. The toggle button gets its UIApplication
 * only from the Idling event, so pane actions do nothing until Revit has idled once. On every idle
 * it checks whether the pane's real visibility differs from its stored state and, if so, updates
 * the state and the button. OnShutdown reads that state to save whether the dock should show at
 * the next startup.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Prism.Events;
using ValtaLor.T4RDock.Classes;
using ValtaLor.T4RDock.Data.DataProviders;
using ValtaLor.T4RDock.Data.Repositories;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Mui;
using ValtaLor.T4RDock.Services.Logger;
using ValtaLor.T4RDock.Style;
using ValtaLor.T4RDock.Themes;
using ValtaLor.T4RDock.UI;
using ValtaLor.T4RDock.UI.AppExternalBehaviour;
using ValtaLor.T4RDock.UI.Controllers;
using ValtaLor.T4RDock.UI.ViewModels;
using ValtaLor.T4RDock.UI.Views;
namespace ValtaLor.T4RDock
{
    public class Start : IExternalApplication
    {
        /// <summary>
        /// Set in OnStartup and read again in TryToCallOnShutdownForLoadedApps, so shutdown
        /// forwarding depends on startup having reached the point where this is assigned.
        /// </summary>
        private InstalledAppRepository _installedAppsRepo;

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                StylesHack hack = new StylesHack();
                MuiHack hackMui = new MuiHack();

                // The GUID must be set before the next line wraps it, because the same
                // DockablePaneId is used to register the pane and to build the toggle button.
                Commands.cDockVisibilityToggle.DockPaneId = new Guid("{368ED4C7-2B65-4BE0-9025-B9E37DA93C1C}");
                Commands.cDockVisibilityToggle.DockDockablePaneId = new DockablePaneId(Commands.cDockVisibilityToggle.DockPaneId);

                ConfigAppDomain.SetDockVendorDomainValue();

                // Runs before any MuiHelper.TranslateText call below.
                SetAcMuiLanguage();

                // One aggregator instance is passed to the repository, the view model and the
                // window, so they all publish and subscribe on the same event hub.
                var eventAggregator = new EventAggregator();
                var revitEventsController = new RevitEventsController(application);
                revitEventsController.RegisterEvents(application);
                _installedAppsRepo = new InstalledAppRepository(eventAggregator);
                var dockLoadingSettingsRepo = DockLoadingSettings.ConstructRepository();
                MainWindow mainView = new MainWindow(new MainViewModel(eventAggregator, dockLoadingSettingsRepo, revitEventsController, RecentlyUsedAppsOrderProvider.ConstructRepository(), _installedAppsRepo, NewsFeedIdProvider.ConstructRepository()), eventAggregator);
                // Revit accepts dockable pane registration only while the application is starting,
                // which is why this happens in OnStartup.
                application.RegisterDockablePane(Commands.cDockVisibilityToggle.DockDockablePaneId, MuiHelper.TranslateText("labelTOOLS4BIMDock", "TOOLS 4 BIM Dock"), mainView);


                application.CreateRibbonTab(MuiHelper.TranslateText("ribbonTabTools4Bim", "TOOLS 4 BIM"));
                // The tab argument is translated with the same key and default as the tab created
                // above, so the panel is placed on that tab.
                RibbonPanel panel = application.CreateRibbonPanel(MuiHelper.TranslateText("ribbonTabTools4Bim", "TOOLS 4 BIM"), MuiHelper.TranslateText("ribbonPanelTools4Bim", "TOOLS 4 BIM"));
                // Revit loads each button's command class by full name from this assembly path.
                string path = Assembly.GetExecutingAssembly().Location;


                // The button starts with the "Hide Dock" text and the not-shown icon, which
                // matches the Open state given to the toggle button below.
                PushButtonData dockToggleButtonData = new PushButtonData(typeof(Commands.cDockVisibilityToggle).FullName, MuiHelper.TranslateText("buttonHideDock", "Hide Dock"), path, typeof(Commands.cDockVisibilityToggle).FullName)
                {
                    Image = ImageUtils.BitmapToImageSource(ImageResources.not_show__16x16_),
                    LargeImage = ImageUtils.BitmapToImageSource(ImageResources.not_show__32x32_)

                };

                PushButton dockToggleButton = panel.AddItem(dockToggleButtonData) as PushButton;

                PushButtonData aboutpub = new PushButtonData(typeof(Commands.cAbout).FullName, MuiHelper.TranslateText("buttonAbout", "About"), path, typeof(Commands.cAbout).FullName)
                {
                    Image = ImageUtils.BitmapToImageSource(ImageResources.About_32x32_),
                    LargeImage = ImageUtils.BitmapToImageSource(ImageResources.About_32x32_)
                };
                panel.AddItem(aboutpub);

                // Primary text and icon apply in the Open state, secondary ones in the Collapsed
                // state. The images and text are replaced only when SwitchButtonContent runs.
                Commands.cDockVisibilityToggle.DockToggleButton = new DockablePaneToggleButton(Commands.cDockVisibilityToggle.DockDockablePaneId, dockToggleButton, ImageResources.not_show__32x32_, MuiHelper.TranslateText("buttonHideDock", "Hide Dock"), ImageResources.show__32x32_, MuiHelper.TranslateText("buttonShowDock", "Show Dock"), ToggleStatus.Open);
                Commands.cDockVisibilityToggle.DockToggleButton.RegisterEvents(application);

                // Runs last, after the dock and ribbon exist. Each feature has its own try block,
                // but an exception while reading the products still reaches the catch below.
                TryToCallOnStartupForLoadedApps(application, _installedAppsRepo);

            }
            catch (Exception ex)
            {
                // If any step throws, the steps after it are skipped, including startup forwarding
                // to installed features, and Revit is told that startup failed.
                LoggerInternal.WriteLine("The dock could not start", ex);
                return Result.Failed;
            }
            return Result.Succeeded;
        }


        /// <summary>
        /// Reads the two-letter language code and uses "en" when it is null, empty or whitespace.
        /// The code goes to both the app domain and Ac.Mui. Any exception is swallowed, so the
        /// language stays as it was.
        /// </summary>
        public void SetAcMuiLanguage()
        {
            try
            {
                var lang = ThemeManager.GetValue("LanguageTwoLetters");
                if (string.IsNullOrWhiteSpace(lang))
                {
                    lang = "en";
                }
                ConfigAppDomain.SetDesiredLanguage(lang);

                Ac.Mui.Localization.Language = lang;
            }

            catch { }
        }

        /// <summary>
        /// Flattens the features of every product into one sequence and forwards Revit startup to
        /// each of them in turn.
        /// </summary>
        public void TryToCallOnStartupForLoadedApps(UIControlledApplication application, InstalledAppRepository installedAppRepo)
        {
            var allProducts = installedAppRepo.GetAllProducts();
            var allInstalledApps = allProducts?.SelectMany(p => p.Features);
            foreach (var installedApp in allInstalledApps)
            {
                TryToCallOnStartupForLoadedApp(installedApp, application);
            }
        }

        /// <summary>
        /// Skips null entries and features marked Uninstall. LoadAssembly must run before Assembly
        /// is checked, and startup is called only when an assembly was loaded. Exceptions are
        /// swallowed, so one failing feature does not stop the others.
        /// </summary>
        public void TryToCallOnStartupForLoadedApp(AppModel installedApp, UIControlledApplication application)
        {
            try
            {
                if (installedApp != null && installedApp.Uninstall == false)
                {
                    installedApp.LoadAssembly();

                    if (installedApp.Assembly != null)
                    {
                        var assemblyStartup = new AppStartupShutdownBehaviour(installedApp.Assembly);
                        assemblyStartup.TryCallOnStartup(application);
                    }
                }
            }
            catch { }
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // Installed features get shutdown forwarded before the dock settings are saved.
            TryToCallOnShutdownForLoadedApps(application);
            try
            {
                var dockVisibilityRepo = DockStartupSettings.ConstructRepository();
                // For example, if the user hid the dock, the state is Collapsed and
                // ShowDockOnStartup is saved as false.
                dockVisibilityRepo.Save(new DockStartupSettings() { ShowDockOnStartup = Commands.cDockVisibilityToggle.DockToggleButton.ToggleState == ToggleStatus.Open });

                var dockLoadSettingsRepo = DockLoadingSettings.ConstructRepository();
                var dockLoadSettings = dockLoadSettingsRepo.Load();
                // After the first shutdown, DockOpenFirstTime is always stored as false.
                dockLoadSettings.DockOpenFirstTime = false;
                dockLoadSettingsRepo.Save(dockLoadSettings);
            }
            catch { }
            return Result.Succeeded;
        }

        /// <summary>
        /// Unlike startup, there is no Uninstall or null filter here and no assembly is loaded. One
        /// try block wraps the whole loop, so an exception stops the features that remain.
        /// </summary>
        public void TryToCallOnShutdownForLoadedApps(UIControlledApplication application)
        {
            try
            {
                var allProducts = _installedAppsRepo.GetAllProducts();
                var allInstalledApps = allProducts?.SelectMany(p => p.Features).ToList();

                foreach (var installedApp in allInstalledApps)
                {
                    var assemblyShutdown = new AppStartupShutdownBehaviour(installedApp.Assembly);
                    assemblyShutdown?.TryCallOnShutdown(application);
                }
            }
            catch { }
        }

    }
}
namespace ValtaLor.T4RDock.Commands
{

    /// <summary>
    /// Shows the About form modelessly with Show, so Execute returns at once and Revit stays
    /// usable.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class cAbout : IExternalCommand
    {
        // Methods
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            FormAboutBox box = new FormAboutBox();
            box.Show();
            return Result.Succeeded;
        }
    }
}
namespace ValtaLor.T4RDock.Commands
{

    /// <summary>
    /// Relies on OnStartup having assigned DockToggleButton. If it is null, the exception is caught
    /// below and reported as a failure.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cDockVisibilityToggle : IExternalCommand
    {
        // Methods
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Toggle flips the stored state and the button first. ToggleDockVisibility then
                // inverts the pane based on whether it is actually shown, not on the new state. If
                // Revit has not idled yet, only the button changes, and the next idle with an
                // active document resets it to match the pane.
                DockToggleButton.Toggle();
                DockToggleButton.ToggleDockVisibility();
            }
            catch (Exception ex)
            {
                // Revit shows this message to the user when the command returns Failed.
                message = ex.Message;
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        // Static Fields
        public static DockablePaneToggleButton DockToggleButton;
        public static System.Guid DockPaneId;
        public static DockablePaneId DockDockablePaneId;
    }
}
namespace ValtaLor.T4RDock.Classes
{

    /// <summary>
    /// A dynamic button handling the toggling of
    /// dockable panes.
    /// 
    /// This one use an event handler which constantly checks
    /// the realtime , and so, is it's visible status
    /// </summary>
    public class DockablePaneToggleButton
    {
        // Fields
        private UIApplication _uiaApp;
        /// <summary>
        /// Identifies the pane that is looked up on every idle and on every toggle.
        /// </summary>
        public DockablePaneId _dockablePaneId;
        private RibbonButton _button;
        private string _buttonText;
        private Bitmap _icon;
        private string _secondaryButtonText;
        private Bitmap _secondaryIcon;
        /// <summary>
        /// Open means the pane is shown and the button offers "Hide Dock". Collapsed means the
        /// reverse.
        /// </summary>
        private ToggleStatus _toggleState = ToggleStatus.Open;

        // Methods
        public DockablePaneToggleButton(DockablePaneId dockablePaneId, RibbonButton button, Bitmap icon, string buttonText, Bitmap secondaryIcon, string secondaryButtonText, ToggleStatus toggleState)
        {
            this._dockablePaneId = dockablePaneId;
            this._button = button;
            this._icon = icon;
            this._buttonText = buttonText;
            this._secondaryIcon = secondaryIcon;
            this._secondaryButtonText = secondaryButtonText;
            this._toggleState = toggleState;
        }

        /// <summary>
        /// Until the first Idling event arrives, _uiaApp stays null and pane actions are skipped.
        /// </summary>
        public void RegisterEvents(UIControlledApplication uiApp)
        {
            uiApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.application_Idling);
        }

        /// <summary>
        /// Collapsed shows the secondary text and icon, and any other state shows the primary ones.
        /// Both Image and LargeImage get the same bitmap.
        /// </summary>
        public void SwitchButtonContent()
        {
            if (_toggleState == ToggleStatus.Collapsed)
            {
                _button.ItemText = _secondaryButtonText;

                _button.LargeImage = ImageUtils.ConvertImageSource(_secondaryIcon);
                _button.Image = ImageUtils.ConvertImageSource(_secondaryIcon);
            }
            else
            {
                _button.ItemText = _buttonText;

                _button.LargeImage = ImageUtils.ConvertImageSource(_icon);
                _button.Image = ImageUtils.ConvertImageSource(_icon);
            }
        }

        /// <summary>
        /// For example, Open becomes Collapsed and the button then reads "Show Dock". The next call
        /// returns it to Open and "Hide Dock".
        /// </summary>
        public void Toggle()
        {
            if (_toggleState == ToggleStatus.Open)
            {
                _toggleState = ToggleStatus.Collapsed;

                SwitchButtonContent();
            }
            else
            {
                _toggleState = ToggleStatus.Open;

                SwitchButtonContent();
            }
        }

        /// <summary>
        /// When the pane cannot be found, nothing is shown or hidden. Exceptions are swallowed.
        /// </summary>
        public void ToggleDockVisibility()
        {
            try
            {
                if (_uiaApp != null)
                {
                    var dock = _uiaApp.GetDockablePane(_dockablePaneId);
                    if (dock != null && dock.IsShown() == true)
                    {
                        // Hide  
                        dock.Hide();
                    }
                    else
                    {
                        // Show  
                        dock?.Show();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// A missing pane counts as Collapsed.
        /// </summary>
        public void ToggleStatusDependentOnDockVisibility()
        {
            try
            {
                if (_uiaApp != null)
                {
                    var dock = _uiaApp.GetDockablePane(_dockablePaneId);
                    if (dock != null && dock.IsShown())
                        _toggleState = ToggleStatus.Open;
                    else
                        _toggleState = ToggleStatus.Collapsed;

                    SwitchButtonContent();
                }
            }
            catch
            {

            }
        }

        public void UnRegisterEvents(UIControlledApplication uiApp)
        {
            // Removing a new delegate works because delegates compare equal when they share the
            // same target and method.
            uiApp.Idling -= new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.application_Idling);
        }

        /// <summary>
        /// Runs on every Revit idle. It checks only when a document is active and the pane is
        /// registered, and it resyncs only on a mismatch, so the button images are not rewritten on
        /// every idle.
        /// </summary>
        private void application_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs args)
        {
            try
            {
                var uiapp = sender as UIApplication;
                if (uiapp != null)
                {
                    // This is the only place _uiaApp is assigned.
                    _uiaApp = uiapp;

                    if (_uiaApp.ActiveUIDocument != null)
                    {
                        if (DockablePane.PaneIsRegistered(_dockablePaneId))
                        {
                            DockablePane inspectDockPane = _uiaApp.GetDockablePane(_dockablePaneId);

                            if (inspectDockPane != null)
                            {
                                var dockVisible = inspectDockPane.IsShown();

                                // Change the toggle status if windows status has been changed
                                if ((dockVisible == true && ToggleState == ToggleStatus.Collapsed) ||
                                    (dockVisible == false && ToggleState == ToggleStatus.Open))
                                {
                                    ToggleStatusDependentOnDockVisibility();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        // Properties
        public ToggleStatus ToggleState
        {
            get
            {
                return _toggleState;
            }
            set
            {
                // Assigning through the property refreshes the button at once, while Toggle writes
                // the field and calls SwitchButtonContent itself.
                _toggleState = value;

                SwitchButtonContent();
            }
        }
    }
}
