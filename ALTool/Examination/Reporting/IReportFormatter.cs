/*
 * Contract that turns investigation result data into a report object.
 */
using ALTool.ALService;
namespace ALTool.Examination.Reporting
{
    interface IReportFormatter {
        object GetReport(InvestigationResultData report);
    }
}
