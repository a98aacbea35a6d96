/*
 * Supplies change notification for the data classes. SetProperty stores a new value only when
 * Object.Equals reports a difference, raises PropertyChanged with the property name, and returns
 * whether the value changed, which callers use to run dependent updates.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;


namespace AutotuningModule
{
	public class NotityPropertyBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected bool SetProperty<T>(ref T field, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (!Object.Equals(field, newValue)) {
				field = newValue;
				if (null != PropertyChanged) {
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same as above, with the property named by an expression such as () => Property.
		/// </summary>
		protected bool SetProperty<T>(ref T field, T newValue, Expression<Func<T>> property)
		{
			// Throws InvalidCastException when the lambda body is not a plain member access.
			return SetProperty(ref field, newValue, ((MemberExpression)property.Body).Member.Name);
		}
	}
}
