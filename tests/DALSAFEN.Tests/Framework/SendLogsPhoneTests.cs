using System.Linq;
using DALSAFEN.StubDevice;
using DALSAFEN.Tests.Support;
using Xunit;

namespace DALSAFEN.Tests.Framework
{
    /// <summary>
    /// Send logs on the phone: the menu item e-mails the app's log files (zipped) to the phone's stub server's mail
    /// receiver, over implicit TLS under the server's certificate, which the phone trusts; the mail says when the app was
    /// installed.
    /// </summary>
    [Collection(PhoneCollection.Name)]
    public class SendLogsPhoneTests
    {
        private readonly Phone _phone = AppPhone.Start();

        [Fact]
        public void SendLogs_MailsTheLogsToTheServer()
        {
            AppPhone.SignIn(_phone, "1111", "1234");
            var mailsBefore = AppPhone.Server.Store.All("mails").Count;
            _phone.Tap("Operator Safety");
            _phone.WaitFor("Menu: Send logs", AppPhone.Timeout);

            _phone.Tap("Send logs");
            var screen = _phone.WaitUntil(s => s.Contains("=== SendLogsPopupPage ===") && !s.Contains("Sending logs..."), AppPhone.Timeout, "finish sending the logs");
            _phone.Tap("OK");

            Assert.Contains("The logs were sent.", screen);
            var mails = AppPhone.Server.Store.All("mails");
            Assert.Equal(mailsBefore + 1, mails.Count);
            var attachment = Assert.Single(mails.Last()["Attachments"]);
            Assert.EndsWith(".zip", (string)attachment["FileName"]);
            Assert.True((long)attachment["Size"] > 0);
            Assert.Matches(@"Installed on: \d", (string)mails.Last()["Body"]);
        }
    }
}
