/*
 * Renders an investigation result tree as indented plain text, one line per shown result, then
 * turns embedded ##ticks## markers into local date strings. GetReport starts CreateReport at level
 * 0, which recurses into shown inner results and asks HasNoInnerWarnings whether to append the OK
 * text; ExpandDateTimes then runs once over the finished text.
 */
using System;


using System.Globalization;

using System.Linq;



using ALTool.ALService;

using System.Text.RegularExpressions;



namespace ALTool.Examination.Reporting

{
    class TxtFormatter: IReportFormatter

    {

        public object GetReport(InvestigationResultData report)

        {

            var result = CreateReport(report, 0);

            result = ExpandDateTimes(result);

            return result;

        }



        /// <summary>
        /// True when no inner result is shown, or when every shown inner result is Done and each of
        /// them passes the same test in turn, so one unfinished or failed shown descendant anywhere
        /// below suppresses the OK mark.
        /// </summary>
        bool HasNoInnerWarnings(InvestigationResultData result)

        {

            lock(result)

            {

                var warns = result.InnerResults.Where(x => x.IsShown);

                return warns.Count() == 0 || warns.All(x => (x.Status == TaskStatuses.Done) && warns.All(HasNoInnerWarnings));

            }

        }

        

        public String CreateReport(InvestigationResultData result, int level)

        {
            // One tab per depth: level 0 gives no indent, level 2 gives two tabs.
            var prefix = new String(Enumerable.Repeat('\t', level).ToArray());
            string resultLine = string.IsNullOrEmpty(result.Description) ? result.Text : result.Description;

            resultLine = prefix + resultLine;
            if(result.Status == TaskStatuses.Error)
            {
                resultLine += " " + string.Format(ResStrings.ExaminationStrings.ResultError, result.ExceptionMessage);
            }

            if(result.Status == TaskStatuses.Done)
            {
                // The OK text needs a recorded finish time, a result that is not top-level and a
                // clean subtree, so top-level lines never get it.
                if(result.FinishTime != null && !result.IsTopLevel && HasNoInnerWarnings(result) && result.Status != TaskStatuses.Text)
                    resultLine += " " + ResStrings.ExaminationStrings.ResultOk;
            }
            // Children are rendered depth-first at level + 1 and each is joined to this line with
            // a newline, so a subtree's lines stay together beneath its parent.
            return result.InnerResults
                          .Where(x => x.IsShown)
                          .Select(x => { return CreateReport(x, level + 1); })
                          .Aggregate(resultLine, (acc, x) => acc + Environment.NewLine + x);

        }



        static string GetDateTimeFromTicksString(Match match)

        {

            // get value of named group "ticks" in matched string (named group is coded as ?<ticks>)
            string value = match.Groups["ticks"].Value;           
            long valueInTicks;

            // try parse value to long datatype value
            if (!Int64.TryParse(value, out valueInTicks))
            {
                // return matched value if parsing to long fails 
                return match.Value; 
            }

            // get DateTime from ticks
            // NOTE: dates are stored in UTC format, so they must be converted to local time
            DateTime date = new DateTime(valueInTicks, DateTimeKind.Utc);

            // return current culture date format string
            return date.ToLocalTime().ToString(CultureInfo.CurrentCulture.DateTimeFormat);
        }



        static string ExpandDateTimes(string text)

        {

            const string REGEXP_FIND_TICKS = @"##(?<ticks>\d+)##";

            Regex findTicksRegExp = new Regex (REGEXP_FIND_TICKS); 



            return findTicksRegExp.Replace(text, GetDateTimeFromTicksString); 

        }

    }

}
