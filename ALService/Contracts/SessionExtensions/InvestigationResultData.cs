/*
 * Converts a tree of InvestigationResult objects to the wire contract and back, recursing through
 * InnerResults. Going out, the object link to the parent becomes the ParentID number and
 * IsTopLevel is set to false. Coming back, ParentID is ignored and each child's Parent is rebuilt
 * from its position in the nesting.
 */
using System;

using ALService.Examination.Results;
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;

namespace ALService.Contracts.SessionExtensions
{
	[DataContract]
	public class InvestigationResultData : SessionElemData
	{
		/// <summary>
		/// Cached delegate that the outgoing operator passes to Select so that each inner result
		/// goes through this same operator, recursively.
		/// </summary>
		private static readonly Func<InvestigationResult, InvestigationResultData> Convertor = (x) => (InvestigationResultData)x;

		[DataMember]
		public List<InvestigationResultData> InnerResults { get; set; }

		[DataMember]
		public bool IsShown { get; set; }

		[DataMember]
		public string ExceptionMessage { get; set; }

		[DataMember]
		public int ParentID { get; set; }

		//Converter
		public static explicit operator InvestigationResultData(InvestigationResult res)
		{
			var ret = new InvestigationResultData
			{
				Id = res.Id,
				SID = res.SID,
				CallerSid = res.CallerSid,
				ComputerName = res.ComputerName,
				Description = res.Description,
				ErrorText = res.ErrorText,
				FinishTime = res.FinishTime,
				StartTime = res.StartTime,
				Status = res.Status,
				Text = res.Text,
				Type = res.Type,
				IsShown = res.IsShownResult,
				ExceptionMessage = res.ExceptionMessage,
				IsTopLevel = true,
			};
			// For example, a root with Id 7 and one child: the root stays IsTopLevel true with
			// ParentID 0, and the child gets IsTopLevel false with ParentID 7.
			if (res.Parent != null)
			{
				ret.ParentID = res.Parent.Id;
				ret.IsTopLevel = false;
			}
			// A null child list goes out as an empty list, so receivers always get a list.
			ret.InnerResults = res.InnerResults != null ? res.InnerResults.Select(Convertor).ToList() : new List<InvestigationResultData>();
			return ret;
		}

		public static explicit operator InvestigationResult(InvestigationResultData data)
		{
			var res = new InvestigationResult()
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
				IsShownResult = data.IsShown,
				ExceptionMessage = data.ExceptionMessage
			};
			// A null list can only come from a sender that omitted it, since the outgoing operator
			// always fills it. In that case the children are left unset and
			// OnDeserialization(null) runs instead.
			if (data.InnerResults == null)
			{
				res.OnDeserialization(null);
			}
			else
			{
				res.InnerResults = data.InnerResults.Select(x =>
				{
					var result = (InvestigationResult)x;
					// Restores the parent reference that the wire form holds only as ParentID.
					result.Parent = res;
					return result;
				}).ToList();
			}
			return res;
		}
	}
}
