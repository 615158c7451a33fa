/*
 * Page that shows the bundle's application data folders, which are listed for the user to confirm
 * before they are deleted.
 */
using Alrinor.Setup.Captivate.Mba.Models;
using System.Collections.Generic;

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class CleanupConfirmationViewModel : ViewModelBase
	{
		public CleanupConfirmationViewModel(CaptivateBundle bundle)
			: base(bundle) { }

		public CleanupConfirmationViewModel(RootViewModel rootViewModel)
			: base(rootViewModel) { }

		public List<string> FoldersToBeDeleted => Bundle.ApplicationDataFolders;
	}
}
