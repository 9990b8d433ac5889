/*
 * Sends log files by e-mail over SMTP and returns a status string: empty on success, otherwise a
 * short text or the full exception text. UploadAllLogsAsync zips every .txt file in the registered
 * file sink's folder into a temporary file, attaches it under a product-and-time name, sends it
 * and deletes the temporary file. UploadLogFileAsync attaches a single given file. Both go through
 * SendEmail, which builds an HTML body from installation and login details plus CreateEmailBody
 * and sends it with the ISendLogsConfig settings.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MimeKit;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;
using DALSAFEN.Shared.Mobile.Framework.Security;

namespace DALSAFEN.Shared.Mobile.Framework.Services
{
    public class BaseLogUploader : ILogUploader
    {
        private readonly ISecurityContextAccessor _securityContextAccessor;
        private readonly IAppInfoService _appInfoService;
        private readonly ISendLogsConfig _sendLogsConfig;

        private readonly Logging.FileSink _fileLogger;

        public BaseLogUploader(ISecurityContextAccessor securityContextAccessor,
                               IAppInfoService appInfoService,
                               ISendLogsConfig sendLogsConfig)
        {
            _securityContextAccessor = securityContextAccessor;
            _appInfoService = appInfoService;
            _sendLogsConfig = sendLogsConfig;
            // Takes the first registered FileSink. Log.Initialize must run before this
            // constructor; otherwise no sink is found and UploadAllLogsAsync returns
            // "Configuration Error".
            _fileLogger = Log.RegisteredSinks?.FirstOrDefault(sink => sink is Logging.FileSink) as Logging.FileSink;
        }

        public async Task<string> UploadAllLogsAsync()
        {
            if (null == _fileLogger)
            {
                return "Configuration Error";
            }

            var info = await _appInfoService.GetInstallationInfo();

            var zipFile = Path.GetTempFileName();

            // The archive writes through the file's stream. Disposing the archive further down
            // writes the zip directory and closes that stream, which must happen before the file
            // is reopened for the attachment.
            var archive = new ZipArchive(new StreamWriter(zipFile).BaseStream, ZipArchiveMode.Create);

            var logFiles = Directory.GetFiles(_fileLogger.LogFolder, "*.txt");

            foreach (var logFile in logFiles)
            {
                // The current log may still be written to. Locking on the sink object keeps the
                // copy from overlapping any writer that locks the same object.
                if (_fileLogger?.IsCurrentLog(logFile) ?? false)
                {
                    lock (_fileLogger)
                    {
                        archive.CreateEntryFromFile(logFile, Path.GetFileName(logFile));
                    }
                }
                else
                {
                    archive.CreateEntryFromFile(logFile, Path.GetFileName(logFile));
                }
            }
            archive.Dispose();

            var attachment = new MimePart("application/zip")
            {
                Content = new MimeContent(File.OpenRead(zipFile)),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Binary,
                FileName = $"{info.ProductName}_{System.DateTime.Now:yyyyMMdd_HHmmssff}.zip",
            };

            var status = await SendEmail(attachment);

            File.Delete(zipFile);

            return status;
        }

        public Task<string> UploadLogFileAsync(string path, string mimeType)
        {
            var attachment = new MimePart(mimeType)
            {
                Content = new MimeContent(File.OpenRead(path)),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                ContentTransferEncoding = ContentEncoding.Binary,
                FileName = Path.GetFileName(path)
            };

            return SendEmail(attachment);
        }

        /// <summary>
        /// Subclass hook whose text is appended to the HTML body after the device and login lines;
        /// the default adds nothing.
        /// </summary>
        protected virtual Task<string> CreateEmailBody()
        {
            return Task.FromResult(string.Empty);
        }

        private async Task<string> SendEmail(MimePart attachment)
        {
            try
            {
                var info = await _appInfoService.GetInstallationInfo();
                var message = new MimeMessage();
                // When nobody is logged in, the sender name becomes "<ProductName> User". Because
                // ?? binds more loosely than +, the " User" suffix appears only in that fallback.
                message.From.Add(new MailboxAddress(_securityContextAccessor?.User?.Name ?? info.ProductName + " User",
                                                    _sendLogsConfig.SMTP_SenderAddress));
                message.To.Add(new MailboxAddress(_sendLogsConfig.SMTP_DefaultToName,
                                                  _sendLogsConfig.SMTP_DefaultToAddress));

                message.Subject = _sendLogsConfig.SMTP_DefaultSubject;

                var body = new StringBuilder(
                                             $"{info.ProductName} v{_appInfoService.FriendlyVersionString} Installed on: {info.InstallationDate}<br/>" +
                                             "Device " + info.DeviceManufacturer + " " + info.DeviceModel + " running " +
                                             info.DevicePlatform + " v" + info.DeviceOsVersion
                                            );

                if (_securityContextAccessor?.User != null)
                {
                    body.Append("<br/>Last login: " + _securityContextAccessor.User.Name + " of " +
                                _securityContextAccessor.MobileGroup?.Name);
                }

                body.Append(await CreateEmailBody());
                var bodytext = new TextPart("html")
                {
                    Text = body.ToString()
                };

                var multipart = new Multipart("mixed");
                multipart.Add(bodytext);

                if (null != attachment)
                {
                    multipart.Add(attachment);
                }

                message.Body = multipart;

                var client = new SmtpClient();
                // Connects with SSL on the configured port. Connect and Authenticate are
                // synchronous and throw on failure, and the catch blocks below turn those
                // exceptions into status strings.
                client.Connect(_sendLogsConfig.SMTP_Server, _sendLogsConfig.SMTP_Port, true);
                client.Authenticate(_sendLogsConfig.SMTP_UserName, _sendLogsConfig.SMTP_Password);
                // If either check fails, it returns "No connection" without disconnecting.
                if (client.IsAuthenticated && client.IsConnected)
                {
                    await client.SendAsync(message);
                }
                else
                {
                    return "No connection";
                }

                client.Disconnect(true);
                return string.Empty;
            }
            catch (System.AggregateException aggregate)
            {
                // A socket error wrapped in an AggregateException maps to the same "No connection"
                // text; any other exception returns its whole text. Callers can detect success
                // only by the empty string.
                if (aggregate.InnerException is System.Net.Sockets.SocketException)
                {
                    Log.Warning(aggregate.InnerException);
                    return "No connection";
                }
                Log.Warning(aggregate);
                return aggregate.ToString();
            }catch(System.Exception e)
            {
                Log.Warning(e);
                return e.ToString();
            }
        }
    }
}
