/*
 * Turns an investigation result tree into WPF flow content. The root becomes a paragraph followed
 * by a List, and Loop recursively turns each shown child into a ListItem holding its own paragraph
 * and, when it has shown children, a nested List. Paragraph text comes from FormatStr, which
 * colours warnings and errors and appends an OK mark only for finished entries whose shown
 * descendants all finished cleanly. Child collections are enumerated while a lock on their owner
 * is held, and the recursion also runs inside that lock because AddRange consumes the Select
 * there.
 */
using System;
using System.Linq;
using System.Windows.Documents;
using ALTool.ALService;

namespace ALTool.Examination.Reporting
{
    class FlowDocumentFormatter : IReportFormatter
    {
        public object GetReport(InvestigationResultData report)
        {
            List innerList = new List();

            lock (report)
            {
                // Unlike in Loop, the root's direct children are not filtered by IsShown.
                var innerResults = report.InnerResults.ToList();
                innerList.ListItems.AddRange(innerResults.Select(Loop));
            }
            return new FlowDocument { Blocks = { FormatStr(report), innerList } };
        }

        public void GetReport(InvestigationResultData report, FlowDocument document)
        {
            List innerList = new List();

            lock (report)
            {
                var innerResults = report.InnerResults.ToList();
                innerList.ListItems.AddRange(innerResults.Select(Loop));
            }
            document.Blocks.Add(FormatStr(report));
            document.Blocks.Add(innerList);
        }

        private ListItem Loop(InvestigationResultData result)
        {
            var li = new ListItem();
            li.Blocks.Add(FormatStr(result));
            // A leaf, or an entry whose children are all hidden, gets only its paragraph and no
            // empty nested list.
            if (result.InnerResults == null ||
                result.InnerResults.Where(x => x.IsShown).Count() == 0)
                return li;

            List innerList = new List();
            lock (result.InnerResults)
            {
                var innerResults = result.InnerResults.ToArray();
                innerList.ListItems.AddRange(innerResults.Where(x => x.IsShown).Select(Loop));
            }
            li.Blocks.Add(innerList);
            innerList.Margin = new System.Windows.Thickness(Double.NaN, 1, Double.NaN, Double.NaN);
            return li;
        }

        private bool HasNoInnerWarnings(InvestigationResultData result)
        {
            if (result.InnerResults == null)
                return true;
            lock (result)
            {
                var warns = result.InnerResults.Where(x => x.IsShown).ToList();
                // Yields true only when every shown child is Done and every shown child
                // recursively passes the same test; for example, a single shown child with Warning
                // status makes the parent false.
                return warns.Count() == 0 || warns.All(x => x.Status == TaskStatuses.Done && warns.All(HasNoInnerWarnings));
            }
        }

        private static string GetDateTimeFromTicksString(System.Text.RegularExpressions.Match match)
        {
            var ticksString = match.Groups["ticks"].Value;
            var ticks = 0L;
            // A digit run too long to fit in a long fails to parse, and the marker is left in the
            // text unchanged.
            if (!long.TryParse(ticksString, out ticks))
                return match.Value;
            // The number is read as UTC DateTime ticks and shown in local time using the current
            // culture's date format.
            var dateTime = new DateTime(ticks, DateTimeKind.Utc);
            return dateTime.ToLocalTime().ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat);
        }
        private static string ExpandDateTimes(string text)
        {
            var regex = new System.Text.RegularExpressions.Regex("##(?<ticks>\\d+)##");
            return regex.Replace(text, GetDateTimeFromTicksString);
        }

        private Paragraph FormatStr(InvestigationResultData result)
        {

            var p = new Paragraph();
            Run textRun = new Run(ExpandDateTimes(result.Text));
            // A non-empty Description replaces the text outright and is used without expanding
            // date markers.
            if (!string.IsNullOrEmpty(result.Description))
                textRun = new Run(result.Description);

            if (result.Status == TaskStatuses.Warning)
                textRun.Foreground = System.Windows.Media.Brushes.Red;
            p.Inlines.Add(textRun);

            if (result.Status == TaskStatuses.Error)
            {
                p.Inlines.Add("   ");
                var run = new Run(string.Format(ResStrings.ExaminationStrings.ResultError, result.ExceptionMessage));
                run.Foreground = System.Windows.Media.Brushes.Orange;
                p.Inlines.Add(run);
            }
            if (result.Status == TaskStatuses.Done)
            {
                // Top-level results never get the OK mark, and neither do results without a finish
                // time.
                if (result.FinishTime.HasValue &&
                    !result.IsTopLevel &&
                    HasNoInnerWarnings(result) &&
                    result.Status != TaskStatuses.Text)
                {
                    p.Inlines.Add("   ");
                    p.Inlines.Add(new Run(ResStrings.ExaminationStrings.ResultOk) { Foreground = System.Windows.Media.Brushes.Green });
                }
            }
            return p;
        }
    }
}
