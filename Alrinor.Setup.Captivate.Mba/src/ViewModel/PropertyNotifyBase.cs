using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	/// <summary>
	/// Raises PropertyChanged for the view models' setters.
	/// </summary>
	internal abstract class PropertyNotifyBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Stores a new value in the field and notifies; an equal value changes nothing.
		/// </summary>
		protected bool SetProperty<T>(T value, string propertyName, ref T field)
		{
			return SetProperty(value, propertyName, ref field, null);
		}

		/// <summary>
		/// As above, then calls after once the change is notified.
		/// </summary>
		protected bool SetProperty<T>(T value, string propertyName, ref T field, Action after)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}

			field = value;
			OnPropertyChanged(propertyName);
			after?.Invoke();
			return true;
		}

		/// <summary>
		/// For a value stored elsewhere: hands it to the setter, notifies, then calls after.
		/// </summary>
		protected void SetProperty<T>(T value, string propertyName, Action<T> setter, Action after)
		{
			setter(value);
			OnPropertyChanged(propertyName);
			after?.Invoke();
		}
	}
}
