/*
 * Holds the editable distributor address, starting from the saved one. SaveCommand stores it and
 * is enabled only while UriUtils accepts the address, which is checked again after each change.
 */
using System.Windows.Input;
using ValtaLor.T4RDock.Models.BaseClasses;
using ValtaLor.Utilities;

namespace ValtaLor.T4RDock.Activation.NLM
{
    /// <summary>
    /// The form for the network licence server's (distributor's) address
    /// </summary>
    public class NLMViewModel : ModelBase
    {
        private string _distributorUrl;

        public NLMViewModel()
        {
            _distributorUrl = DistributorConfigurationRepository.Load();
            // Save receives the whole view model, not just the address string.
            SaveCommand = new RelayCommand(o => DistributorConfigurationRepository.Save(this), HasValidDistributorUrl);
        }

        public string DistributorUrl
        {
            get => _distributorUrl;
            set
            {
                _distributorUrl = value;
                // Raising CanExecuteChanged next makes bound buttons call HasValidDistributorUrl
                // again.
                OnPropertyChanged("DistributorUrl");
                ((RelayCommand)SaveCommand).OnCanExecuteChanged();
            }
        }

        public ICommand SaveCommand { get; }

        public bool HasValidDistributorUrl(object parameter)
        {
            return UriUtils.IsValidDistributorUrl(DistributorUrl);
        }
    }
}
