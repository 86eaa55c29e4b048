/*
 * Carries one serializable chunk of UserActivity records, with IsLast set by whoever builds it to
 * say whether this chunk ends the report.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ALService.Contracts.SessionExtensions
{
    [DataContract]
    public class ReportPart
    {
        [DataMember]
        public bool IsLast { get; set; }

        [DataMember]
        public IEnumerable<UserActivity> Data { get; set; }

        public ReportPart(IEnumerable<UserActivity> data, bool isLast)
        {
            IsLast = isLast;
            Data = data;
        }
    }
}
