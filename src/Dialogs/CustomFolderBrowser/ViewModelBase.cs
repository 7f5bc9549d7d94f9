using System;
using System.ComponentModel;

namespace VMS.Dialogs.CustomFolderBrowser
{
    /// <summary>
    /// The base class for all ViewModel classes.
    /// It provides support for property change notifications.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        // Raised when a property on this object has a new value.
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        protected void OnPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
        {
            // Only a plain member access raises a notification: () => Name raises "Name"; any
            // other expression raises nothing.
            if (System.Linq.Expressions.ExpressionType.MemberAccess == propertyExpression.Body.NodeType)
            {
                var memberExpression = propertyExpression.Body as System.Linq.Expressions.MemberExpression;
                if (memberExpression != null)
                    OnPropertyChanged(memberExpression.Member.Name);
            }
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised when no handler is attached.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
