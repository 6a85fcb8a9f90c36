using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ValtaLor.T4RDock.Models.BaseClasses
{
    /// <summary>
    /// A base class for view models that set their properties through <see cref="SetProperty{T}"/>
    /// </summary>
    public class BindableBase : ModelBase
    {
        /// <summary>
        /// Sets the property and raises PropertyChanged when the value changed
        /// </summary>
        /// <returns>true when the value changed</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values raise no event. For reference types, the type's Equals decides
            // equality.
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
