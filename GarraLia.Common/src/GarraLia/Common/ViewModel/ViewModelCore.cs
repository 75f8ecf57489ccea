using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace GarraLia.Common.ViewModel
{
    /// <summary>
    /// Root of the view models: property change notification and the dispatcher of the thread
    /// that created the view model (null when that thread has none).
    /// </summary>
    public abstract class ViewModelCore : INotifyPropertyChanged
    {
        protected readonly Dispatcher _dispatcher;

        protected ViewModelCore()
        {
            _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while the view model is created by a XAML designer.
        /// </summary>
        public static bool IsInDesignMode
        {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        /// <summary>
        /// Raises PropertyChanged; an empty name tells bindings that every property changed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(GetMemberName(property.Body));
        }

        /// <summary>
        /// Stores the value and raises the calling property when it differs from the field.
        /// Returns whether the value changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, new[] { propertyName });
        }

        /// <summary>
        /// Stores the value and raises each of the given properties when it differs from the
        /// field. Returns whether the value changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            foreach (var propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
            }
            return true;
        }

        /// <summary>
        /// Stores the value and, when it differs from the field, raises the property named by the
        /// expression and then each of the other given properties. Returns whether the value
        /// changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property, params string[] alsoChanged)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(GetMemberName(property.Body));
            foreach (var propertyName in alsoChanged)
            {
                OnPropertyChanged(propertyName);
            }
            return true;
        }

        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return SetProperty(ref field, value, property, new string[0]);
        }

        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property, params Expression<Func<object>>[] alsoChanged)
        {
            var names = new string[alsoChanged.Length];
            for (int i = 0; i < alsoChanged.Length; i++)
            {
                names[i] = GetMemberName(alsoChanged[i].Body);
            }
            return SetProperty(ref field, value, property, names);
        }

        /// <summary>
        /// Sets a property of another object (the model behind this view model) when its value
        /// differs, then raises the calling property and, if given, one more property of this
        /// view model. Returns whether the value changed.
        /// </summary>
        protected bool SetProperty<TTarget, TValue>(TTarget target, Expression<Func<TTarget, TValue>> targetProperty, TValue value,
            Expression<Func<object>> alsoChanged = null, [CallerMemberName] string propertyName = null)
        {
            var property = (PropertyInfo)((MemberExpression)targetProperty.Body).Member;
            if (EqualityComparer<TValue>.Default.Equals((TValue)property.GetValue(target), value))
                return false;

            property.SetValue(target, value);
            OnPropertyChanged(propertyName);
            if (alsoChanged != null)
                OnPropertyChanged(GetMemberName(alsoChanged.Body));
            return true;
        }

        private static string GetMemberName(System.Linq.Expressions.Expression body)
        {
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
