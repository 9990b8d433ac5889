/*
 * Supplies the mail settings used to send logs. Recipient name, address and subject come from
 * three static maps keyed by the environment manager's current environment. Server and port are
 * chosen by whether that environment is Local. Each property reads the current environment on
 * every access, so a change of environment takes effect without rebuilding this object. Sender,
 * user name and password are fixed values that do not depend on the environment.
 */
using System.Collections.Generic;
using DALSAFEN.Shared.Mobile.Framework.Common.Models;
using DALSAFEN.Shared.Mobile.Framework.Common.Services;

namespace DALSAFEN.Mobile.InTheField.Business.Models
{
    internal class SendLogsConfig : ISendLogsConfig
    {
        /// <summary>
        /// All three maps share the same five keys. An environment missing from any of them would
        /// make the matching property throw KeyNotFoundException when read.
        /// </summary>
        private static readonly Dictionary<DalsafenEnvironment, string> SendToAddressEnvironmentMap = new Dictionary<DalsafenEnvironment, string>
        {
            { DalsafenEnvironment.Development, "InTheFieldLogs-Dev@fleetsuite.example" },
            { DalsafenEnvironment.QA, "InTheFieldLogs-QA@fleetsuite.example" },
            { DalsafenEnvironment.Staging, "InTheFieldLogs@fleetsuite.example" },
            { DalsafenEnvironment.Production, "InTheFieldLogs@fleetsuite.example" },
            { DalsafenEnvironment.Local, "InTheFieldLogs-Local@localhost" }
        };
        /// <summary>
        /// Staging and Production send to the same address but use different display names.
        /// </summary>
        private static readonly Dictionary<DalsafenEnvironment, string> SendToNameEnvironmentMap = new Dictionary<DalsafenEnvironment, string>
        {
            { DalsafenEnvironment.Development, "DEV In The Field Logs" },
            { DalsafenEnvironment.QA, "QA In The Field Logs" },
            { DalsafenEnvironment.Staging, "Staging In The Field Logs" },
            { DalsafenEnvironment.Production, "Help Desk" },
            { DalsafenEnvironment.Local, "Local In The Field Logs" },
        };
        private static readonly Dictionary<DalsafenEnvironment, string> SubjectEnvironmentMap = new Dictionary<DalsafenEnvironment, string>
        {
            { DalsafenEnvironment.Development, "User sent InTheField DEV logs"},
            { DalsafenEnvironment.QA, "User sent InTheField QA logs"},
            { DalsafenEnvironment.Staging, "User sent InTheField Staging logs"},
            { DalsafenEnvironment.Production, "User sent InTheField logs"},
            { DalsafenEnvironment.Local, "User sent InTheField Local logs"},
        };
        private readonly IDalsafenEnvironmentManager _dalsafenEnvironmentManager;

        /// <summary>
        /// The sender and credentials are the same for every environment; the recipient and subject
        /// change with it, and Local sends to the mail receiver on this machine (port 2520 + API instance).
        /// </summary>
        public string SMTP_SenderAddress { get; private set; } = "postmaster@mailhost.example";
        /// <summary>
        /// These are computed properties with no caching, so each read does a fresh dictionary
        /// lookup.
        /// </summary>
        public string SMTP_DefaultToName => SendToNameEnvironmentMap[_dalsafenEnvironmentManager.CurrentEnvironment];
        public string SMTP_DefaultToAddress => SendToAddressEnvironmentMap[_dalsafenEnvironmentManager.CurrentEnvironment];
        public string SMTP_DefaultSubject => SubjectEnvironmentMap[_dalsafenEnvironmentManager.CurrentEnvironment];
        /// <summary>
        /// Only Local switches to the local machine's mail receiver. Every other environment uses
        /// the shared remote host.
        /// </summary>
        public string SMTP_Server => _dalsafenEnvironmentManager.CurrentEnvironment == DalsafenEnvironment.Local ? "localhost" : "smtp.mailgun.org";
        /// <summary>
        /// Local adds the API instance to 2520, so ApiInstance 2 gives port 2522. All other
        /// environments use 465.
        /// </summary>
        public int SMTP_Port => _dalsafenEnvironmentManager.CurrentEnvironment == DalsafenEnvironment.Local ? 2520 + _dalsafenEnvironmentManager.ApiInstance : 465;
        public string SMTP_UserName { get; private set; } = "postmaster@mailhost.example";
        public string SMTP_Password { get; private set; } = "YOUR_SMTP_PASSWORD";

        /// <summary>
        /// The environment manager is kept and read on each property access, not copied at
        /// construction.
        /// </summary>
        public SendLogsConfig(IDalsafenEnvironmentManager dalsafenEnvironmentManager)
        {
            _dalsafenEnvironmentManager = dalsafenEnvironmentManager;
        }
    }
}
