using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DALSAFEN.Shared.Mobile.Framework
{
    /// <summary>
    /// Raises PropertyChanged for properties kept in a backing field (SetValue with ref) or in the
    /// property bag (GetValue/SetValue by caller name); a bag SetValue can name further properties
    /// to raise after the changed one.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            return _values.TryGetValue(propertyName, out var value) && value is T typed ? typed : default(T);
        }

        protected bool SetValue<T>(T value, [CallerMemberName] string propertyName = null, params string[] additionalPropertyInvalidations)
        {
            if (_values.TryGetValue(propertyName, out var current) && EqualityComparer<T>.Default.Equals((T)current, value))
            {
                return false;
            }

            _values[propertyName] = value;
            OnPropertyChanged(propertyName);
            foreach (var otherProperty in additionalPropertyInvalidations ?? new string[0])
            {
                OnPropertyChanged(otherProperty);
            }
            return true;
        }
    }
}
