using System.Windows.Controls;
using Autodesk.Revit.UI;
using Prism.Events;
using ValtaLor.T4RDock.Events;
using ValtaLor.T4RDock.Services;
using ValtaLor.T4RDock.UI.ViewModels;

namespace ValtaLor.T4RDock.UI.Views
{
    /// <summary>
    /// The dock pane: shows the main view model's current view and the errors that occur
    /// </summary>
    public partial class MainWindow : UserControl, IDockablePaneProvider
    {
        public MainWindow(MainViewModel viewModel, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            DataContext = viewModel;
            var messageService = new MessageService();
            eventAggregator.GetEvent<ErrorOccuredEvent>().Subscribe(e => Dispatcher.Invoke(() => messageService.ShowError(e.Message, "TOOLS 4 BIM Dock")), true);
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
        }
    }
}
