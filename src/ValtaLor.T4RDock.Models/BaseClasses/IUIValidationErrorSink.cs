namespace ValtaLor.T4RDock.Models.BaseClasses
{
    /// <summary>
    /// An interface which defines validation methods in ViewModel
    /// for validation errors on UI to support that was added by 
    /// View control "Validation.ErrorTemplate"
    /// </summary>
    public interface IUIValidationErrorSink
    {
        /// <summary>
        /// Adds or updates ui error by property path
        /// </summary>
        /// <param name="propertyPath">property path like "Options.ProxyAddress"</param>
        /// <param name="errorContent">error to display near property</param>
        void AddUIValidationError(string propertyPath, string errorContent);

        /// <summary>
        /// Removes ui error by property path
        /// </summary>
        /// <param name="propertyPath">property path like "Options.ProxyAddress"</param>
        void RemoveUIValidationError(string propertyPath);
    }
}
