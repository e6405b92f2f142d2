using System.Collections.Generic;
using System.ComponentModel;

namespace App
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the property that a setter changes.
    /// </summary>
    internal abstract class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises the change; returns false, raising nothing, when the value
        /// is equal to the one already held.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
