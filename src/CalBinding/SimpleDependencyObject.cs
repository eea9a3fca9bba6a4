using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CalBinding
{
    /// <summary>
    /// Base of the workflow's view-models, windows and properties: keeps the values of its dependency properties (default from
    /// the registration, coerced, change callback, PropertyChanged raised under the property's name), their bindings, and
    /// a Dispose that detaches the bindings and calls the overridable DisposeManaged/DisposeNative.
    /// </summary>
    [Serializable]
    public class SimpleDependencyObject : INotifyPropertyChanged, IDisposable
    {
        private readonly Dictionary<SimpleDependencyProperty, object> _Values = new Dictionary<SimpleDependencyProperty, object>();

        [NonSerialized]
        private Dictionary<SimpleDependencyProperty, BindingExpression> _Bindings;

        private bool _Disposed;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region Values

        public object GetValue(SimpleDependencyProperty dp)
        {
            if (dp == null)
                throw new ArgumentNullException(nameof(dp));
            lock (_Values)
            {
                object value;
                if (_Values.TryGetValue(dp, out value))
                    return value;
            }
            return dp.DefaultValue;
        }

        /// <summary>
        /// Sets the value (coerced). If the property is bound, the binding stays and the value is also written back to the
        /// source's property when the path ends in a writable plain property.
        /// </summary>
        public void SetValue(SimpleDependencyProperty dp, object value)
        {
            SetValueCore(dp, value);
            BindingExpression binding = FindBinding(dp);
            if (binding != null)
                binding.UpdateSource(GetValue(dp));
        }

        /// <summary>
        /// Stores a value: coerces it, and if it differs from the current one raises OnPropertyChanging, the change callback
        /// and PropertyChanged. Used by SetValue and by bindings.
        /// </summary>
        internal bool SetValueCore(SimpleDependencyProperty dp, object value)
        {
            if (dp == null)
                throw new ArgumentNullException(nameof(dp));
            if (dp.CoerceValueCallback != null)
                value = dp.CoerceValueCallback(this, value);

            object oldValue = GetValue(dp);
            if (Equals(oldValue, value))
                return false;

            OnPropertyChanging(dp.Name);
            lock (_Values)
            {
                _Values[dp] = value;
            }
            dp.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, oldValue, value));
            OnPropertyChanged(dp.Name);
            return true;
        }

        #endregion

        #region Bindings

        /// <summary>
        /// Binds the property to binding.Path read from binding.Source; replaces an earlier binding of the same property.
        /// </summary>
        public void SetBinding(SimpleDependencyProperty dp, Binding binding)
        {
            if (dp == null)
                throw new ArgumentNullException(nameof(dp));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));

            ClearBinding(dp);
            BindingExpression expression = new BindingExpression(this, dp, binding);
            lock (_Values)
            {
                if (_Bindings == null)
                    _Bindings = new Dictionary<SimpleDependencyProperty, BindingExpression>();
                _Bindings[dp] = expression;
            }
            expression.Attach();
        }

        /// <summary>
        /// Removes the property's binding: its handlers leave the source objects; the property keeps its last value.
        /// </summary>
        public void ClearBinding(SimpleDependencyProperty dp)
        {
            BindingExpression expression = null;
            lock (_Values)
            {
                if (_Bindings != null && _Bindings.TryGetValue(dp, out expression))
                    _Bindings.Remove(dp);
            }
            if (expression != null)
                expression.Detach();
        }

        /// <summary>
        /// The type the bound path's last property declares, null without a binding.
        /// </summary>
        public Type GetBoundType(SimpleDependencyProperty dp)
        {
            return FindBinding(dp)?.LeafType;
        }

        private BindingExpression FindBinding(SimpleDependencyProperty dp)
        {
            lock (_Values)
            {
                BindingExpression expression;
                if (_Bindings != null && _Bindings.TryGetValue(dp, out expression))
                    return expression;
            }
            return null;
        }

        private void ClearAllBindings()
        {
            List<BindingExpression> all;
            lock (_Values)
            {
                if (_Bindings == null)
                    return;
                all = _Bindings.Values.ToList();
                _Bindings.Clear();
            }
            foreach (BindingExpression expression in all)
                expression.Detach();
        }

        #endregion

        #region Notification

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called before a dependency property takes a new value; classes that implement INotifyPropertyChanging raise it here.
        /// </summary>
        protected virtual void OnPropertyChanging(string propertyName)
        {
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (_Disposed)
                return;
            _Disposed = true;

            ClearAllBindings();
            DisposeManaged();
            DisposeNative();
            PropertyChanged = null;
        }

        /// <summary>
        /// Releases what the object holds of other managed objects (event handlers, child view-models).
        /// </summary>
        protected virtual void DisposeManaged()
        {
        }

        /// <summary>
        /// Releases the object's last resources and references, after DisposeManaged.
        /// </summary>
        protected virtual void DisposeNative()
        {
        }

        #endregion
    }
}
