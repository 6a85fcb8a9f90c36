using System.ComponentModel;
using System.Windows.Threading;

namespace ValtaLor.T4RDock.Models.BaseClasses
{
    /// <summary>
    /// View models raise property changes for WPF bindings through INotifyPropertyChanged.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A reference to view dispatcher to be able run
        /// code from another threads
        /// </summary>
        Dispatcher ParentDispatcher { get; set; }
    }
}
