using System.ComponentModel;

namespace ValtaLor.T4RDock.Models.BaseClasses
{
    /// <summary>
    /// A base class for models and view models that notify about changed properties
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged(string propertyName)
        {
            // Nothing happens without subscribers. The name is passed as given, so a misspelled
            // name updates no binding.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
