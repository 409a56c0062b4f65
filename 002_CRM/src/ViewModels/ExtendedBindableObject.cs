/*
 * Bindable base whose SetProperty assigns a backing field and raises change notification only when
 * the value differs, returning whether it did.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CRM.ViewModels
{
	public class ExtendedBindableObject: BindableObject
	{
		protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "")
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
