using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The full state of one device, a row of DeviceStates: id, last update, company, current,
    /// error and download states, start time, and its extra state (Extra) stored as XML in
    /// StateData. Setting StateData reads Extra from the XML; UpdateExtraState writes Extra back
    /// into StateData.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class DeviceState
    {
        private static XmlSerializer extraSerializer = new XmlSerializer(typeof(ExtraDeviceState));
        private string stateData;

        public int DeviceId { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int CompanyId { get; set; }
        public string CurrentState { get; set; }
        public string ErrorState { get; set; }
        public string DownloadState { get; set; }
        public DateTime StartTime { get; set; }
        public ExtraDeviceState Extra { get; set; }

        public string StateData
        {
            get { return stateData; }
            set
            {
                stateData = value;
                Extra = null;
                if (!string.IsNullOrEmpty(value))
                {
                    using (StringReader reader = new StringReader(value))
                    {
                        Extra = (ExtraDeviceState)extraSerializer.Deserialize(reader);
                    }
                }
                if (Extra == null)
                {
                    Extra = new ExtraDeviceState();
                }
            }
        }

        public DeviceState()
        {
            Extra = new ExtraDeviceState();
        }

        /// <summary>
        /// Writes Extra as XML into StateData (null when there is no Extra).
        /// </summary>
        public void UpdateExtraState()
        {
            if (Extra == null)
            {
                stateData = null;
                return;
            }
            using (StringWriter writer = new StringWriter())
            {
                extraSerializer.Serialize(writer, Extra);
                stateData = writer.ToString();
            }
        }
    }

    /// <summary>
    /// The extra state of a device, kept as XML (root ExtraDeviceState) in DeviceStates.StateData:
    /// device type, room, schedule level and notification status (the SQL reads them in the XML),
    /// and the command waiting for the device with the time it was set.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ExtraDeviceState
    {
        public int DeviceType { get; set; }
        public int RoomId { get; set; }
        public int scheduleLevel { get; set; }
        public int NotificationStatus { get; set; }
        public string PendingCommand { get; set; }
        public DateTime CommandTime { get; set; }

        public ExtraDeviceState()
        {
        }
    }
}
