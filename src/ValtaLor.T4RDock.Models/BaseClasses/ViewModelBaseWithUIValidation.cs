using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValtaLor.T4RDock.Models.BaseClasses
{
    /// <summary>
    /// A base class for ViewModels contains <see cref="IUIValidationErrorSink"/> implementation
    /// </summary>
    public class ViewModelBaseWithUIValidation : BindableBase, IUIValidationErrorSink
    {
        /// <summary>
        /// Keys are binding property paths. Only one message is kept per path, so a later add
        /// replaces the earlier one.
        /// </summary>
        protected Dictionary<string, string> _uiErrors = new Dictionary<string, string>();
        protected bool _hasErrors = false;

        /// <summary>
        /// Recomputed from the error count after every add or remove.
        /// </summary>
        public bool HasErrors { get => _hasErrors; set => SetProperty(ref _hasErrors, value); }

        public Dictionary<string, string> UiErrors { get => _uiErrors; set => SetProperty(ref _uiErrors, value); }

        public ContentControl ParentUIControl { get; set; }

        public Window ParentUIWindow { get; set; }

        /// <summary>
        /// Fires when the view needs to close
        /// </summary>
        public event Action<bool> Close;

        /// <summary>
        /// Fires when the view is loaded
        /// </summary>
        public virtual void ViewLoaded() { }

        /// <summary>
        /// Determines if a view can be closed or not. Default is true always.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>true or false</returns>
        public virtual bool CanClose(object parameter)
        {
            // By default closing is never blocked; derived view models override this to veto it.
            return true;
        }

        /// <summary>
        /// Closes a view
        /// </summary>
        /// <param name="result"></param>
        public void CloseView(bool result)
        {
            // Without a subscriber, CloseView does nothing.
            if (Close != null) 
                Close.Invoke(result);
        }

        /// <summary>
        /// Adds or updates ui error by property path
        /// </summary>
        /// <param name="propertyPath">property path like "Options.ProxyAddress"</param>
        /// <param name="errorContent">error to display near property</param>
        public virtual void AddUIValidationError(string propertyPath, string errorContent)
        {
            // Indexer assignment adds or replaces, so repeating an error for a path never throws.
            UiErrors[propertyPath] = errorContent;

            HasErrors = _uiErrors?.Count > 0;
        }

        /// <summary>
        /// Removes ui error by property path
        /// </summary>
        /// <param name="propertyPath">property path like "Options.ProxyAddress"</param>
        public virtual void RemoveUIValidationError(string propertyPath)
        {
            // Removing a path that has no error is a no-op. A null path throws
            // ArgumentNullException.
            UiErrors.Remove(propertyPath);
            // HasErrors turns false only once the last error is removed.
            HasErrors = _uiErrors?.Count > 0;
        }
    }
}
