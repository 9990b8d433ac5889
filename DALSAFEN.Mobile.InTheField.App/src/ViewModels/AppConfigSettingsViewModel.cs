/*
 * Backs the app settings screen, where the user picks an environment, API instance and log level
 * and can send diagnostics. One command serves both environment and log-level taps, and the
 * parameter's type picks the branch. The overridden property-change hook reacts to a changed API
 * instance selection and resizes the daily log file cap whenever the log level changes. The three
 * send handlers share the IsSendingLogs busy flag. They gather logs, data usage or database files,
 * send them through the log uploader or over SMTP, and end with an alert.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DALSAFEN.Mobile.InTheField.App.Views;
using DALSAFEN.Mobile.InTheField.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Logging;
using DALSAFEN.Shared.Mobile.Framework.Security;
using DALSAFEN.Shared.Mobile.Framework.Services;
using DALSAFEN.Shared.Mobile.Framework.StateMachines;
using DALSAFEN.Shared.Mobile.Framework.ViewModels;
using Xamarin.Forms;
using MailKit.Net.Smtp;
using MimeKit;

namespace DALSAFEN.Mobile.InTheField.App.ViewModels
{
    class AppConfigSettingsViewModel : BaseViewModel, IViewModelFor<AppConfigSettingsView>
    {
        /// <summary>
        /// Its parameter can be either an environment or a log level value; see
        /// ChangeEnvironment(object) for how each is handled.
        /// </summary>
        public ICommand ChangeEnvironmentCommand { get; private set; }
        public ICommand SendLogsCommand { get; private set; }
        public ICommand SendDataLogsCommand { get; private set; }
        public ICommand SendDatabasesCommand { get; private set; }
        public ICommand RecordFileSizesCommand { get; private set; }
        public ICommand ResetDataLogsCommand { get; private set; }

        /// <summary>
        /// Plain auto-property with no change notification, so every writer must raise
        /// OnPropertyChanged for it, and for AllowApiInstanceSelection, by hand.
        /// </summary>
        public DalsafenEnvironment CurrentEnvironment { get; set; }
        /// <summary>
        /// Reads the global logger level directly and stores nothing, so bindings update only when
        /// a CurrentLogLevel notification is raised.
        /// </summary>
        public LogEventLevel CurrentLogLevel { get => Log.LogLevel; }
        /// <summary>
        /// One busy flag shared by all three send handlers, so the view shows a single indicator
        /// whichever upload runs.
        /// </summary>
        public bool IsSendingLogs { get => GetValue<bool>(); set => SetValue(value); }

        /// <summary>
        /// Builds a fresh array holding 1 through 9 on every read.
        /// </summary>
        public int[] PossibleApiInstances { get => Enumerable.Range(1, 9).ToArray(); }
        /// <summary>
        /// Setting this runs the override below, which reapplies the current environment when the
        /// value differs from the manager's instance.
        /// </summary>
        public int API_Selected_Instance { get => GetValue<int>(); set => SetValue(value); }
        /// <summary>
        /// True only for Local and Development; Production and any other value hide the instance
        /// picker.
        /// </summary>
        public bool AllowApiInstanceSelection { get => CurrentEnvironment == DalsafenEnvironment.Local || CurrentEnvironment == DalsafenEnvironment.Development; }

        /// <summary>
        /// Daily log size caps in bytes: 5 × 1024 × 1024 = 5,242,880 and 10 × 1024 × 1024 =
        /// 10,485,760, chosen in OnPropertyChanged from the log level.
        /// </summary>
        const long _5_MB = 5L * 1024 * 1024;
        const long _10_MB = 10L * 1024 * 1024;

        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;
        private readonly ILogUploader _logUploader;
        private readonly IPopUpService _popUpService;
        private readonly IDataUsageService _dataUsageService;
        private readonly IStateMachine _stateMachine;
        private readonly IAppInfoService _appInfoService;
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly ISendLogsConfig _sendLogsConfig;

        public AppConfigSettingsViewModel(
            IDalsafenEnvironmentManager dalsafenEnvironmentManager,
            ILogUploader logUploader,
            IPopUpService popUpService,
            IDataUsageService dataUsageService,
            IStateMachine stateMachine,
            IAppInfoService appInfoService,
            ISecurityContextAccessor securityContextAccessor,
            ISendLogsConfig sendLogsConfig)
        {
            ChangeEnvironmentCommand = new Command<object>(ChangeEnvironment);
            SendLogsCommand = new Command(SendLogs);
            SendDataLogsCommand = new Command(SendDataLogs);
            SendDatabasesCommand = new Command(SendDatabases);
            RecordFileSizesCommand = new LoggingCommand(RecordFileSizes, "User tapped record file size", this);
            ResetDataLogsCommand = new Command(ResetDataLogs);

            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
            _logUploader = logUploader;
            _popUpService = popUpService;
            _dataUsageService = dataUsageService;
            _stateMachine = stateMachine;
            _appInfoService = appInfoService;
            _securityContextAccessor = securityContextAccessor;
            _sendLogsConfig = sendLogsConfig;
            Title = "App Settings";
            // Copied from the manager so the two start equal and the instance check in
            // OnPropertyChanged stays quiet until the user picks another value.
            API_Selected_Instance = _dalsafenEnvironmentManager.ApiInstance;
            CurrentEnvironment = _dalsafenEnvironmentManager.CurrentEnvironment;
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
            // Raising this on every appearance reruns the instance comparison in
            // OnPropertyChanged, reapplying the environment if the selection and the manager
            // disagree.
            OnPropertyChanged(nameof(API_Selected_Instance));
        }
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Only a selection that differs from the manager's instance triggers a reapply; an
            // equal value does nothing.
            if (propertyName == nameof(API_Selected_Instance))
            {
                if (API_Selected_Instance != _dalsafenEnvironmentManager.ApiInstance)
                {
                    // Reapplies the current environment, not a new one, which also forces Verbose
                    // logging outside Production.
                    ChangeEnvironment(CurrentEnvironment);
                }
            }
            // Both ChangeEnvironment overloads raise this after changing Log.LogLevel, so the file
            // cap follows every level switch made here.
            if (propertyName == nameof(CurrentLogLevel))
            {
                try
                {
                    // Levels that compare at or above Information get the 5 MB cap; anything below
                    // Information gets 10 MB.
                    if (Log.LogLevel >= LogEventLevel.Information)
                    {
                        Log.MaxDailyLogFileSize = _5_MB;
                    }
                    else
                    {
                        Log.MaxDailyLogFileSize = _10_MB;
                    }
                }
                catch (Exception e)
                {
                    // A failure while setting the cap is logged and swallowed, so the level change
                    // itself still stands.
                    Log.Error(e);
                }
            }
        }

        protected override void NavigateBack(object? args)
        {
            // Back goes to the root menu rather than the previous page; the transition task is
            // discarded, so the call returns at once.
            _ = _stateMachine.TransitionToRootMenuAsync();
        }

        private void ChangeEnvironment(object value)
        {
            // The parameter's runtime type picks the branch; any other type, or a log level equal
            // to the current one, is ignored.
            if (value is DalsafenEnvironment selectedEnvironment)
            {
                ChangeEnvironment(selectedEnvironment);
            }
            else if (value is LogEventLevel level && level != CurrentLogLevel)
            {
                Log.LogLevel = level;
                OnPropertyChanged(nameof(CurrentLogLevel));
            }
        }

        private void ChangeEnvironment(DalsafenEnvironment selectedEnvironment)
        {
            CurrentEnvironment = selectedEnvironment;
            // These notifications refresh bindings on the selected environment and on whether the
            // instance picker is shown.
            OnPropertyChanged(nameof(CurrentEnvironment));
            OnPropertyChanged(nameof(AllowApiInstanceSelection));

            // Every non-Production choice forces Verbose logging, and the CurrentLogLevel
            // notification then recomputes the daily file cap.
            if (CurrentEnvironment != DalsafenEnvironment.Production)
            {
                Log.LogLevel = LogEventLevel.Verbose;
                OnPropertyChanged(nameof(CurrentLogLevel));
            }
        }

        /// <summary>
        /// Whatever the outcome, the busy flag is cleared before the alert. A non-empty uploader
        /// result replaces the success text, and an exception shows a failure message.
        /// </summary>
        async private void SendLogs()
        {
            IsSendingLogs = true;
            string message = "Logs sent successfully";
            try
            {
                string result = await _logUploader.UploadAllLogsAsync();
                if (!string.IsNullOrEmpty(result))
                {
                    message = result;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                message = "Failed to send logs";
            }
            IsSendingLogs = false;
            await _popUpService.DisplayAlert("Sending Logs", message, "OK");
        }
        async private void SendDatabases()
        {
            // Uses the same busy flag as the other senders; unlike SendLogs, this method shows its
            // alert before clearing the flag.
            IsSendingLogs = true;
            string message = "Databases sent successfully";
            try
            {
                IInstallationInfo info = await _appInfoService.GetInstallationInfo();
                // Creates an empty temp file; the zip is written into it and later read back as
                // the attachment.
                string temp = Path.GetTempFileName();
                // The archive opens on the writer's base stream with leaveOpen set. The inner
                // using disposes the archive first, which writes the zip directory, and then the
                // writer closes the file, so the length read after the block is the finished size.
                using (StreamWriter sw = new StreamWriter(temp))
                using (ZipArchive zipper = new ZipArchive(sw.BaseStream, ZipArchiveMode.Create, true))
                {
                    // Scans the parent of the documents folder and all its subfolders, so files
                    // stored beside the documents folder are included too.
                    DirectoryInfo rootDir = new DirectoryInfo(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)));
                    foreach (FileInfo f in rootDir.EnumerateFiles("*", SearchOption.AllDirectories))
                    {
                        // Any full path ending in db3 is packed under its bare file name, so two
                        // such files with the same name in different folders become two entries
                        // sharing one name.
                        bool isSaveFile = f.FullName.EndsWith("db3");
                        if (isSaveFile)
                        {
                            zipper.CreateEntryFromFile(f.FullName, Path.GetFileName(f.FullName));
                        }
                    }
                }
                FileInfo tempInfo = new FileInfo(temp);
                Log.Verbose($"Database zip file size: {tempInfo.Length}");
                // The attachment name is the product name plus a local timestamp down to
                // hundredths of a second, in the form yyyyMMdd_HHmmssff.
                var logAttachment = new MimeKit.MimePart("application/zip")
                {
                    Content = new MimeKit.MimeContent(File.OpenRead(temp), ContentEncoding.Default),
                    ContentDisposition = new MimeKit.ContentDisposition(MimeKit.ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Binary,
                    FileName = $"{info.ProductName}_{DateTime.Now:yyyyMMdd_HHmmssff}.zip"
                };
                // The HTML body lists product, version and install date, then device details,
                // separated by HTML line breaks; the last-login line is added only when a user is
                // known, and its group name may be blank.
                string body = $"{info.ProductName} v{_appInfoService.FriendlyVersionString} Installed on: {info.InstallationDate}<br/>"
                            + $"Device {info.DeviceManufacturer} {info.DeviceModel} running {info.DevicePlatform} v{info.DeviceOsVersion}";
                if (_securityContextAccessor?.User != null)
                {
                    body += $"<br/>Last login: {_securityContextAccessor.User.Name} of {_securityContextAccessor.MobileGroup?.Name}";
                }
                var text = new MimeKit.TextPart("html")
                {
                    Text = body
                };

                var multipart = new MimeKit.Multipart("mixed");
                multipart.Add(text);
                multipart.Add(logAttachment);

                // create email
                var email = new MimeKit.MimeMessage();
                // The sender name falls back to the product name followed by " User" when there is
                // no user; addresses, recipient and subject all come from the send-logs config.
                email.From.Add(new MailboxAddress(_securityContextAccessor?.User?.Name ?? $"{info.ProductName} User", _sendLogsConfig.SMTP_SenderAddress));
                email.To.Add(new MimeKit.MailboxAddress(_sendLogsConfig.SMTP_DefaultToName, _sendLogsConfig.SMTP_DefaultToAddress));

                email.Subject = _sendLogsConfig.SMTP_DefaultSubject;
                email.Body = multipart;

                using (var client = new SmtpClient())
                {
                    // With MailKit's SmtpClient, the third argument turns on SSL for the
                    // connection.
                    client.Connect(_sendLogsConfig.SMTP_Server, _sendLogsConfig.SMTP_Port, true);

                    // Note: only needed if the SMTP server requires authentication
                    client.Authenticate(_sendLogsConfig.SMTP_UserName, _sendLogsConfig.SMTP_Password);

                    // The message is sent only when the client reports being both authenticated
                    // and connected; in either case it then disconnects, and the true argument
                    // makes it send QUIT first.
                    if (client.IsAuthenticated && client.IsConnected)
                    {
                        await client.SendAsync(email);
                    }

                    await client.DisconnectAsync(true);
                }

                await _popUpService.DisplayAlert("Sending Databases", message, "OK");
            }
            catch (Exception e)
            {
                // Any failure in the info lookup, zipping, message building or sending ends up
                // here and shows a fixed failure alert.
                Log.Error(e, "Failed to send databases");
                await _popUpService.DisplayAlert("Sending Databases", "Failed to send databses", "OK");
            }
            IsSendingLogs = false;
        }
        private void RecordFileSizes()
        {
            // The level is saved here so it can be restored once the scan is done.
            var saveLevel = Log.LogLevel;
            // Levels that compare above Debug are lowered to Debug so the size entries below get
            // written; lower levels are left unchanged.
            if (Log.LogLevel > LogEventLevel.Debug)
            {
                Log.LogLevel = LogEventLevel.Debug;
            }

            DirectoryInfo rootDir = new DirectoryInfo(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)));
            // Walks the same parent-of-documents folder with the same recursion as SendDatabases,
            // but lists every file.
            foreach (FileInfo f in rootDir.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                // The per-file try stops one unreadable file, such as one deleted after
                // enumeration, from ending the scan.
                try
                {
                    Log.Debug($"Application file '{f.FullName}' size: '{f.Length}' bytes.");
                }
                catch { }
            }

            Log.LogLevel = saveLevel;
        }
        async private void SendDataLogs()
        {
            IsSendingLogs = true;
            string message = "Logs sent successfully";
            // Stays null until a temp file is written, which tells the finally block whether there
            // is anything to delete.
            string? path = null;
            try
            {
                string htmlContent = await _dataUsageService.SummarizeDataUsage();
                if (!string.IsNullOrEmpty(htmlContent))
                {
                    // The tick count makes the name vary between exports, e.g.
                    // DataUsage_123456.html in the temp folder.
                    path = Path.Combine(Path.GetTempPath(), $"DataUsage_{Environment.TickCount}.html");
                    File.WriteAllText(path, htmlContent);
                    var result = await _logUploader.UploadLogFileAsync(path, "text/html");
                    if (!string.IsNullOrEmpty(result))
                    {
                        message = result;
                    }
                }
                else
                {
                    // An empty summary skips the upload entirely and reports that nothing was used
                    // since the last reset.
                    message = "No data used since last log reset";
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                message = "Failed to send logs";
            }
            finally
            {
                // Runs on success and failure alike, removing the temp HTML after the upload
                // finishes or fails.
                if (path != null && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            IsSendingLogs = false;
            await _popUpService.DisplayAlert("Sending Logs", message, "OK");
        }
        async private void ResetDataLogs()
        {
            try
            {
                // The two-button alert returns true for Yes, and only then is history purged;
                // Cancel leaves it untouched.
                if (await _popUpService.DisplayAlert("Confirm", "Are you sure you want to delete all data history?", "Yes", "Cancel"))
                {
                    await _dataUsageService.PurgeAllHistory();
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; the user sees no alert whether the purge succeeds or
                // fails.
                Log.Error(e);
            }
        }
    }
}
