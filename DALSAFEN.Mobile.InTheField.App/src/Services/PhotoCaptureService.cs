/*
 * Takes a photo through the media plugin, copies it with rotation applied into the configured
 * photo directory under a new GUID name, deletes the plugin's own file and returns the new path.
 * Camera and storage-write permissions are checked first, prompting the user when either is
 * missing. A null result covers every non-success case: no camera, permissions not granted, the
 * user cancelling the camera, or any exception during capture and copy. The storage check, storage
 * request and capture options are virtual so a subclass can replace them.
 */
using System;
using System.Threading.Tasks;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using Plugin.Media.Abstractions;
using System.IO;
using Xamarin.Essentials;
using DALSAFEN.Shared.Mobile.Framework.Services;

namespace DALSAFEN.Mobile.InTheField.App.Services
{
    public class PhotoCaptureService : IPhotoCaptureService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IMedia _media;
        private readonly IPermissionManager _permissionManager;
        private readonly IPlatformServices _platformServices;
        private readonly IPopUpService _popUpService;
        private readonly IFileSystem _fileSystem;

        public bool IsCameraAvailable => _media.IsCameraAvailable;

        public PhotoCaptureService(
            IConfigurationService configurationService, 
            IMedia media, 
            IPermissionManager permissionManager,
            IPopUpService popUpService,
            IPlatformServices platformServices,
            IFileSystem fileSystem)
        {
            _configurationService = configurationService;
            _media = media;
            _permissionManager = permissionManager;
            _popUpService = popUpService;
            _platformServices = platformServices;
            _fileSystem = fileSystem;
        }

        public async Task<string> StartPhotoCaptureAsync()
        {
            // The plugin is initialized on every call, before IsCameraAvailable is read.
            await _media.Initialize();

            if (!_media.IsCameraAvailable)
                return null;

            // This name is only used for the plugin's temporary file in "Photos". The returned
            // file gets a separate GUID name.
            var filename = $"{Guid.NewGuid()}.jpg";
            if(!await CheckPermissions())
            {
                return null;
            }

            try
            {
                var options = GetPhotoCaptureOptions(filename);

                var file = await _media.TakePhotoAsync(options);
                // A null file means the user left the camera without taking a photo.
                if (file == null)
                {
                    return null;
                }

                var basePath = _configurationService.GetPhotoCapturePath();
                // The directory is created before the copy, so the first capture works even if the
                // folder does not exist yet.
                _fileSystem.CreateDirectory(basePath);
                var rotatedFilename = Path.Combine(basePath, $"{Guid.NewGuid()}.jpg");

                // Both streams are disposed before the original is deleted, so the copy is
                // complete and the plugin's file is no longer held open.
                using (var originalStream = file.GetStreamWithImageRotatedForExternalStorage())
                using (var rotatedStream = _fileSystem.OpenFile(rotatedFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    await originalStream.CopyToAsync(rotatedStream);
                }

                // Removing the plugin's file leaves the rotated copy as the only stored image.
                if (_fileSystem.FileExists(file.Path))
                {
                    _fileSystem.DeleteFile(file.Path);
                }

                return rotatedFilename;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as null, so callers cannot tell a failure from a
                // cancel.
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// The photo is medium size at JPEG quality 90, and RotateImage is set so the plugin
        /// corrects its orientation.
        /// </summary>
        protected virtual StoreCameraMediaOptions GetPhotoCaptureOptions(string filename) => new StoreCameraMediaOptions
        {
            Directory = "Photos",
            Name = filename,
            PhotoSize = PhotoSize.Medium,
            CompressionQuality = 90,
            RotateImage = true
        };

        /// <summary>
        /// Returns true without any prompt when both permissions are already granted. Otherwise the
        /// alert's "Settings" button requests both permissions; if either is still denied, the
        /// app's permission settings are opened and false is returned, so the user must capture
        /// again after changing them. "Cancel" returns false at once.
        /// </summary>
        public async Task<bool> CheckPermissions()
        {
            var canUseCamera = await _permissionManager.CheckStatusAsync<Permissions.Camera>();
            var storagePermission = await CheckStoragePermission();

            if(canUseCamera != PermissionStatus.Granted || storagePermission != PermissionStatus.Granted)
            {
                var message = "Storage and camera access are required to capture photos";
                // The message names only what is missing, for example storage access when the
                // camera is granted but storage is denied.
                if( canUseCamera == PermissionStatus.Granted)
                {
                    message = "Storage access is required to save photos";
                }
                else if( storagePermission == PermissionStatus.Granted)
                {
                    message = "Camera access is required to capture photos";
                }

                if(await _popUpService.DisplayAlert("Permissions required", message, "Settings", "Cancel"))
                {
                    canUseCamera = await _permissionManager.RequestAsync<Permissions.Camera>();
                    storagePermission = await RequestStoragePermission();

                    if (canUseCamera == PermissionStatus.Granted && storagePermission == PermissionStatus.Granted)
                    {
                        return true;
                    }

                    _platformServices.OpenAppPermissions();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Storage access is checked and requested as StorageWrite; these virtual members let a
        /// subclass use a different storage permission.
        /// </summary>
        protected virtual Task<PermissionStatus> CheckStoragePermission() => _permissionManager.CheckStatusAsync<Permissions.StorageWrite>();

        protected virtual Task<PermissionStatus> RequestStoragePermission() => _permissionManager.RequestAsync<Permissions.StorageWrite>();
    }
}
