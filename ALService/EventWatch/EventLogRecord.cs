/*
 * Records a position in an event log as a data contract: a record number and the time it was
 * generated, stored in UTC.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceProcess;

namespace ALService.EventWatch
{
    [DataContract]
    class EventLogRecord
    {
        [DataMember]
        public uint RecordNumber { get; set; }
        [DataMember]
        public DateTime TimeGenerated { get; set; }

        public EventLogRecord(uint recordNumber, DateTime timeGenerated)
        {
            RecordNumber = recordNumber;
            TimeGenerated = timeGenerated.ToUniversalTime();
        }

        public EventLogRecord()
        {
            RecordNumber = 0;
            // Parse yields the 'Z' instant as local time, and ToUniversalTime turns it back into
            // 1970-01-01 00:00 UTC.
            TimeGenerated = DateTime.Parse("1970-01-01T00:00:00.0000000Z").ToUniversalTime(); // UNIX Epoch
        }
    }
}
