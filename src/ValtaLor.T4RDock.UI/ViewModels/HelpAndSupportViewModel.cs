/*
 * Collects an e-mail address, a chosen product and a message, and posts them with the activation
 * keys of the active licences to the store's support address, showing the reply or an error in
 * ResponseMessage. The product list fills the selection, and the longer constructor preselects the
 * product being viewed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Events;
using ValtaLor.T4RDock.Models;
using ValtaLor.T4RDock.Models.BaseClasses;
using ValtaLor.T4RDock.Mui;
using ValtaLor.T4RDock.Services.WebServices;
using ValtaLor.T4RDock.Themes;

namespace ValtaLor.T4RDock.UI.ViewModels
{
    /// <summary>
    /// Sends the user's question to the store's support
    /// </summary>
    public class HelpAndSupportViewModel : ModelBase, IViewModel
    {
        private readonly List<LicenseItemModel> _activeLicenses;
        private readonly IEmailService _emailService;
        private string _responseMessage;

        public HelpAndSupportViewModel(ProductModel product, List<string> productNameList, IEventAggregator eventAggregator, List<LicenseItemModel> activeLicenses, IEmailService emailService, ProductModel parentProduct)
            : this(eventAggregator, productNameList, activeLicenses, emailService)
        {
            // Runs after the other constructor: the parent's name wins, then the product's, else
            // the first list entry stays; for a product X in group G the selection is G.
            SelectedProduct = parentProduct?.Name ?? product?.Name ?? SelectedProduct;
        }

        public HelpAndSupportViewModel(IEventAggregator eventAggregator, List<string> productNameList, List<LicenseItemModel> activeLicenses, IEmailService emailService)
        {
            // Null lists become empty, so SelectedProduct starts null and the licence field is
            // sent empty.
            ProductNameList = productNameList ?? new List<string>();
            SelectedProduct = ProductNameList.FirstOrDefault();
            _activeLicenses = activeLicenses ?? new List<LicenseItemModel>();
            _emailService = emailService;
            SendCommand = new RelayCommand(Send);
        }

        public System.Windows.Threading.Dispatcher ParentDispatcher { get; set; }

        public List<string> ProductNameList { get; }

        public string SelectedProduct { get; set; }

        public string EmailAddress { get; set; }

        public string Message { get; set; }

        public string ResponseMessage
        {
            get => _responseMessage;
            set { _responseMessage = value; OnPropertyChanged("ResponseMessage"); }
        }

        public ICommand SendCommand { get; }

        private void Send(object obj)
        {
            // Nothing is sent without both an address and a message, and whitespace alone counts
            // as empty.
            if (string.IsNullOrWhiteSpace(EmailAddress) || string.IsNullOrWhiteSpace(Message))
            {
                ResponseMessage = MuiHelper.TranslateText("messageEnterEmailAndMessage", "Please enter your e-mail address and your message.");
                return;
            }
            // Each value is URL-escaped, so a space becomes %20 and the commas between keys become
            // %2C; the address is trimmed but the message is sent as typed.
            var data = "Email=" + Uri.EscapeDataString(EmailAddress.Trim()) +
                       "&Product=" + Uri.EscapeDataString(SelectedProduct ?? "") +
                       "&Licenses=" + Uri.EscapeDataString(string.Join(",", _activeLicenses.Select(l => l.ActivationKey))) +
                       "&Message=" + Uri.EscapeDataString(Message);
            try
            {
                // The response is disposed after reading; null shows the translated fallback text,
                // and an exception shows its own message.
                using (var response = _emailService.SendEmail(AppStoreSourceConstants.GetSupportUrl(), data))
                {
                    ResponseMessage = response == null
                        ? MuiHelper.TranslateText("messageSupportNotReached", "The support could not be reached.")
                        : new WebResponseReader().ReadResponseMessage(response);
                }
            }
            catch (Exception ex)
            {
                ResponseMessage = ex.Message;
            }
        }
    }
}
