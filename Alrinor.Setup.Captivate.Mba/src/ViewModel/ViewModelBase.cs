/*
 * Base class for wizard pages. It holds the shared bundle and the root view model, and supplies
 * default activation and Next hooks that pages override.
 */
using Alrinor.Setup.Captivate.Mba.Models;

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal abstract class ViewModelBase : PropertyNotifyBase
	{
		protected ViewModelBase(CaptivateBundle bundle)
		{
			// This constructor casts the instance itself to RootViewModel, so the object must be a
			// RootViewModel or the cast throws.
			Root = (RootViewModel)this;
			this.Bundle = bundle;
		}

		protected ViewModelBase(RootViewModel rootViewModel)
		{
			Root = rootViewModel;
			this.Bundle = rootViewModel.Bundle;
		}

		public CaptivateBundle Bundle { get; private set; }

		public RootViewModel Root { get; private set; }

		public virtual void Activate()
		{
		}

		public virtual bool CanExecuteNext()
		{
			return true;
		}

		public virtual bool ExecuteNext()
		{
			return true;
		}
	}
}
