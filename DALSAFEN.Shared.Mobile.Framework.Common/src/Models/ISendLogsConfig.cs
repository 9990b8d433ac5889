/*
 * SMTP settings for sending logs by email. They cover the sender, server, port and credentials,
 * plus the default recipient address and name and the default subject.
 */
namespace DALSAFEN.Shared.Mobile.Framework.Common.Models
{
    public interface ISendLogsConfig
    {
        string SMTP_SenderAddress { get; }
        string SMTP_Server { get; }
        int SMTP_Port { get; }
        string SMTP_UserName { get; }
        string SMTP_Password { get; }
        string SMTP_DefaultToAddress { get; }
        string SMTP_DefaultToName { get; }
        string SMTP_DefaultSubject { get; }
    }
}
