/*
 * Defines the WCF data contract for one session element and explicit conversions to and from
 * SessionElem. The eleven shared fields are copied one to one in both directions. IsTopLevel
 * exists only on this contract: it is not passed to SessionElem, and it is set to true when coming
 * from one. The KnownType attribute lets InvestigationResultData instances be sent where this base
 * type is declared.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using ALService.Tasks;
using ALService.Infrastructure;
using ALService.Examination.Results;

namespace ALService.Contracts
{
	[DataContract]
	[KnownType(typeof(SessionExtensions.InvestigationResultData))]
	public class SessionElemData
	{
		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public DateTime? StartTime { get; set; }

		[DataMember]
		public TaskStatuses Status { get; set; }

		[DataMember]
		public DateTime? FinishTime { get; set; }

		[DataMember]
		public string ErrorText { get; set; }

		[DataMember]
		public TaskTypes Type { get; set; }

		[DataMember]
		public string ComputerName { get; set; }

		/// <summary>
		/// Set to true by both conversions from the domain side, and cleared by
		/// InvestigationResultData for results that have a parent.
		/// </summary>
		[DataMember]
		public bool IsTopLevel { get; set; }

		[DataMember]
		public string SID { get; set; }

		[DataMember]
		public string CallerSid { get; set; }

		[DataMember]
		public string Text { get; set; }
		
		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// IsTopLevel is not copied, so a round trip through SessionElem resets it to true.
		/// </summary>
		public static explicit operator SessionElem(SessionElemData data)
		{
			return new SessionElem
			{
				Id = data.Id,
				SID = data.SID,
				CallerSid = data.CallerSid,
				ComputerName = data.ComputerName,
				Description = data.Description,
				ErrorText = data.ErrorText,
				FinishTime = data.FinishTime,
				StartTime = data.StartTime,
				Status = data.Status,
				Text = data.Text,
				Type = data.Type,
			};
		}

		public static explicit operator SessionElemData(SessionElem elem)
		{
			return new SessionElemData
			{
				Id = elem.Id,
				SID = elem.SID,
				CallerSid = elem.CallerSid,
				ComputerName = elem.ComputerName,
				Description = elem.Description,
				ErrorText = elem.ErrorText,
				FinishTime = elem.FinishTime,
				StartTime = elem.StartTime,
				Status = elem.Status,
				Text = elem.Text,
				Type = elem.Type,
				IsTopLevel = true
			};
		}
	}
}
