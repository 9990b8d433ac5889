/*
 * Builds folder paths under the user's documents folder, one for install history named after the
 * product and one for captured photos.
 */
using System;
using System.IO;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
	class ConfigurationService : IConfigurationService
	{
		public string GetInstallHistoryPath(string productName)
		{
			// For product "Foo" the folder is named "Foo-Version"; nothing is created on disk
			// here.
			var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), productName + "-Version");
			return folder;
		}

		public string GetPhotoCapturePath()
		{
			var photosPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Photos");
			return photosPath;
		}
	}
}
