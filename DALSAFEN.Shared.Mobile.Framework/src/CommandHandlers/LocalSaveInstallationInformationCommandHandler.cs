/*
 * Saves installation information locally as JSON. When the command carries a product name, it
 * empties that product's install-history folder. It then writes the serialized info to a single
 * file named after the application version, holding a semaphore shared by every handler instance
 * while it writes.
 */
using System.Threading;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Commands;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Services;
using Newtonsoft.Json;
using System.IO;

namespace DALSAFEN.Shared.Mobile.Framework.CommandHandlers
{
    internal class LocalSaveInstallationInformationCommandHandler :
        ILocalCommandHandler<ISaveInstallationInformationCommand>
    {
        private readonly IConfigurationService _configService;
        public LocalSaveInstallationInformationCommandHandler(
            IConfigurationService configService)
        {
            _configService = configService;
        }

        public async Task HandleAsync(ISaveInstallationInformationCommand command)
        {
            // A null command, a null Info or an empty product name does nothing.
            if (!string.IsNullOrEmpty(command?.Info?.ProductName))
            {
                var installRecordsFolder = _configService?.GetInstallHistoryPath(command.Info.ProductName);
                var info = new DirectoryInfo(installRecordsFolder);
                // Clearing the folder first leaves it holding only the file written below.
                foreach (var file in info.EnumerateFiles())
                {
                    file.Delete();
                }

                string json = JsonConvert.SerializeObject(command.Info);
                await _writeLock.WaitAsync(5000);
                // The file name is the application version, and append: false replaces any content
                // already there.
                using (StreamWriter outputFile = new StreamWriter(Path.Combine(installRecordsFolder, command.Info.ApplicationVersion), append: false))
                {
                    try
                    {
                        await outputFile.WriteAsync(json);
                    }
                    catch (System.Exception ex)
                    {
                        // A failed write is logged and not rethrown, so the release below still
                        // runs.
                        Log.Error(ex);
                    }
                }

                _writeLock.Release();
            }
        }
        /// <summary>
        /// Static with a count of 1, so one write runs at a time across all instances.
        /// </summary>
        private static SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
    }
}
