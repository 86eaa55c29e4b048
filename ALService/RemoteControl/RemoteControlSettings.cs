/*
 * Data contract for remote control settings: protocol, server address, port, account and password,
 * a confirmation password and an on/off flag, all freely readable and writable.
 */
using System.Runtime.Serialization;

namespace ALService.RemoteControl
{
    [DataContract]
    public class RemoteControlSettings
    {
        [DataMember]
        public Protocol Type { get; set; }

        [DataMember]
        public string ConfirmationPassword { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public string ServerAddress { get; set; }

        [DataMember]
        public string Account { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }
    }
}
