using System;
using System.Reflection;
using ReactiveUI;
using Splat;

namespace TalveTro.Droid.Navigation
{
	public sealed class AndroidViewLocator : IAndroidViewLocator
	{
		public AndroidViewLocator(
			Func<Type, Type> viewModelToViewFunc,
			Func<Type, Type> viewModelToModalFunc)
		{
			ViewModelToViewFunc = viewModelToViewFunc;
			ViewModelToModalFunc = viewModelToModalFunc;
		}

		public Func<Type, Type> ViewModelToViewFunc { get; set; }

		public Func<Type, Type> ViewModelToModalFunc { get; set; }

		/// <summary>
		/// Tries four candidates in order: the runtime type, the declared T, then the
		/// interface/class counterpart of each. The first non-null wins; null if none map.
		/// </summary>
		public Type ResolveViewType<T>(T viewModel, string contract = null)
			where T : class
		{
			var viewType = AttemptViewTypeResolutionFor(viewModel.GetType(), contract);
			if (viewType != null)
			{
				return viewType;
			}

			// Differs from the first try only when T is a base type or interface of the runtime
			// type.
			viewType = AttemptViewTypeResolutionFor(typeof(T), contract);
			if (viewType != null)
			{
				return viewType;
			}

			viewType = AttemptViewTypeResolutionFor(ToggleViewModelType(viewModel.GetType()), contract);
			if (viewType != null)
			{
				return viewType;
			}

			viewType = AttemptViewTypeResolutionFor(ToggleViewModelType(typeof(T)), contract);
			if (viewType != null)
			{
				return viewType;
			}

			return null;
		}

		/// <summary>
		/// Maps IFooViewModel to FooViewModel and FooViewModel to IFooViewModel in the same
		/// assembly; returns null for an interface not starting with "I" or if the counterpart is
		/// not found.
		/// </summary>
		private static Type ToggleViewModelType(Type viewModelType)
		{
			var viewModelTypeName = viewModelType.AssemblyQualifiedName;

			if (viewModelType.GetTypeInfo().IsInterface)
			{
				if (viewModelType.Name.StartsWith("I", StringComparison.Ordinal))
				{
					var deinterfaceifiedInterfaceName = DeinterfaceifyTypeName(viewModelTypeName);
					return Reflection.ReallyFindType(deinterfaceifiedInterfaceName, false);
				}
			}
			else
			{
				// NB: If viewModelType isn't an interface, look for the interface
				// that it implements.
				var interfaceifiedVmName = InterfaceifyTypeName(viewModelTypeName);
				return Reflection.ReallyFindType(interfaceifiedVmName, false);
			}

			return null;
		}

		private static string DeinterfaceifyTypeName(string typeName)
		{
			// Takes a type name like IFooViewModel, Version=1.1.0.0, Culture=neutral, PublicKeyToken=aabbccddeeff

			// Strip the assembly name inormation
			int assyIndex = typeName.IndexOf(",", 0, StringComparison.Ordinal);

			// Find the index of the final dot before the assembly name
			int dotIndex = typeName.LastIndexOf('.', assyIndex - 1);

			// Build a new type name by removing the I from the IFooViewModel and re-joining with the assembly name
			string originalTypeName = typeName.Substring(0, dotIndex + 1) + typeName.Substring(dotIndex + 2);
			return originalTypeName;
		}

		private static string InterfaceifyTypeName(string typeName)
		{
			// Takes a type name like FooViewModel, Version=1.1.0.0, Culture=neutral, PublicKeyToken=aabbccddeeff

			// Strip the assembly name inormation
			int assyIndex = typeName.IndexOf(",", 0, StringComparison.Ordinal);

			// Find the index of the final dot before the assembly name
			int dotIndex = typeName.LastIndexOf(".", assyIndex - 1, StringComparison.Ordinal);

			// Build a new type name by adding an I in front of FooViewModel, keeping the assembly name
			string originalTypeName = typeName.Insert(dotIndex + 1, "I");
			return originalTypeName;
		}

		/// <summary>
		/// The contract is ignored; resolution depends only on ViewModelToViewFunc.
		/// </summary>
		private Type AttemptViewTypeResolutionFor(Type viewModelType, string contract)
		{
			if (viewModelType == null)
			{
				return null;
			}

			return ViewModelToViewFunc.Invoke(viewModelType);
		}

		/// <summary>
		/// Same four-step order as ResolveViewType, but returns an instance from Splat's locator
		/// instead of a type.
		/// </summary>
		public IViewFor ResolveModal<T>(T viewModel, string contract = null)
			where T : class
		{
			var modalView = AttemptModalResolutionFor(viewModel.GetType(), contract);
			if (modalView != null)
			{
				return modalView;
			}

			modalView = AttemptModalResolutionFor(typeof(T), contract);
			if (modalView != null)
			{
				return modalView;
			}

			modalView = AttemptModalResolutionFor(ToggleViewModelType(viewModel.GetType()), contract);
			if (modalView != null)
			{
				return modalView;
			}

			modalView = AttemptModalResolutionFor(ToggleViewModelType(typeof(T)), contract);
			if (modalView != null)
			{
				return modalView;
			}

			return null;
		}

		private IViewFor AttemptModalResolutionFor(Type viewModelType, string contract)
		{
			if (viewModelType == null)
			{
				return null;
			}

			var modalTypeName = ViewModelToModalFunc.Invoke(viewModelType);

			// The mapped dialog type is only used if Splat can create it and it implements
			// IViewFor.
			var viewForModal = modalTypeName != null ? AttemptModalResolution(modalTypeName.AssemblyQualifiedName, contract) : null;

			if (viewForModal != null)
			{
				return viewForModal;
			}

			// NB: Look for IViewFor{Modal}<VM> and return that instead
			var iviewforViewModelName = typeof(IViewFor<>)
				.MakeGenericType(viewModelType)
				.AssemblyQualifiedName;

			viewForModal = AttemptModalResolution(iviewforViewModelName, contract);

			if (viewForModal != null)
			{
				return viewForModal;
			}

			return null;
		}

		private IViewFor AttemptModalResolution(string viewTypeName, string contract)
		{
			try
			{
				var viewType = Reflection.ReallyFindType(viewTypeName, false);
				if (viewType == null)
				{
					return null;
				}

				// Null when nothing is registered for this type and contract in Splat, which ends
				// the search for this candidate.
				var viewInstance = Locator.Current.GetService(viewType, contract);
				if (viewInstance == null)
				{
					return null;
				}

				var viewModal = viewInstance as IViewFor;
				if (viewModal == null)
				{
					return null;
				}

				return viewModal;
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
