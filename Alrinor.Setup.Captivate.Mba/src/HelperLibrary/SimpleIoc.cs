using System;
using System.Collections.Generic;

namespace Alrinor.Setup.HelperLibrary.Services
{
	/// <summary>
	/// Resolves a service by its type through the factory registered for it.
	/// </summary>
	public class SimpleIoc
	{
		private readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

		public static SimpleIoc Default { get; } = new SimpleIoc();

		/// <summary>
		/// A later registration for the same type replaces the earlier one.
		/// </summary>
		public void Register<T>(Func<T> factory)
		{
			lock (factories)
			{
				factories[typeof(T)] = () => factory();
			}
		}

		/// <summary>
		/// Calls the factory registered for T; throws when there is none.
		/// </summary>
		public T Get<T>()
		{
			Func<object> factory;
			lock (factories)
			{
				if (!factories.TryGetValue(typeof(T), out factory))
				{
					throw new InvalidOperationException($"No service registered for {typeof(T)}");
				}
			}
			return (T)factory();
		}
	}
}
