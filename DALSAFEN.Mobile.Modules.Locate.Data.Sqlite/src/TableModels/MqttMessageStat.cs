/*
 * Row type that records MQTT message metadata: topic, OS and app versions, message id and creation
 * time.
 */
using System;
using DALSAFEN.Shared.Mobile.Framework.Common.Mqtt;

namespace DALSAFEN.Mobile.Modules.Locate.Data.Sqlite.TableModels
{
    class MqttMessageStat : IMqttMessage
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }

        public bool IsHttp { get; set; }

        public string Topic { get; set; }

        public string OsVersion { get; set; }

        public string AppVersion { get; set; }

        public string MessageID { get; set; }

        public DateTimeOffset Created { get; set; }

        /// <summary>
        /// The members marked Ignore are not columns, so the device id, JWT and payload are never
        /// stored and come back null when a row is read.
        /// </summary>
        [SQLite.Ignore]
        public string DeviceID { get; set; }

        [SQLite.Ignore]
        public string JWT { get; set; }

        [SQLite.Ignore]
        public object Data { get; set; }
    }
}
