/*
 * Produces display headers for session elements by adding the name of the caller who performed
 * them, and copies element data between instances. The converter resolves the caller SID through
 * ServiceUtils, and GetHeader reuses one shared converter instance outside of bindings.
 */
using System;
using System.Windows.Data;
using ALTool.ALService;
using ALTool.Clients;
namespace ALTool.Utils
{
    [ValueConversion(typeof(SessionElemData), typeof(string))]
    class SessionElemTitleConverter : IValueConverter
    {
        /// <summary>
        /// Any exception during resolution is swallowed, and the raw SID is returned instead.
        /// </summary>
        public string GetCallerName(string sid)
        {
            var name = sid;
            try
            {
                name = ServiceUtils.ResolveSID(sid);
            }
            catch { }

            return name;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is SessionElemData))
                return null;
            var data = value as SessionElemData;
            if (string.IsNullOrEmpty(data.CallerSid))
                return data.Text;
            var name = GetCallerName(data.CallerSid);
            // Non-top-level text that already contains "from" is returned unchanged, even though
            // the caller name has already been resolved.
            if (data.Text != null && (!data.IsTopLevel && data.Text.Contains("from")))
                return data.Text;
            if (data is InvestigationResultData)
            {
                // The clause is inserted before every closing parenthesis, so "Scan (disk)"
                // becomes "Scan (disk, performed by NAME)"; text with no closing parenthesis is
                // returned unchanged.
                if (!string.IsNullOrEmpty(data.Text))
                    return data.Text.Replace(")", ", performed by " + name + ")");
                else
                    return "";
            }
            // A null Text yields only the appended clause, since string concatenation treats null
            // as empty.
            return data.Text + " (Performed by " + name + ")";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    static class SessionDataExtensions
    {
        static SessionElemTitleConverter converter = new SessionElemTitleConverter();

        public static void CopyDataFrom(this SessionElemData target, SessionElemData source)
        {
            // Locking the target matches the lock FlowDocumentFormatter.GetReport takes on a
            // report while it reads InnerResults, so a report being rendered there is not
            // overwritten midway.
            lock (target)
            {
                target.Id = source.Id;
                target.IsTopLevel = source.IsTopLevel;
                target.CallerSid = source.CallerSid;
                target.ComputerName = source.ComputerName;
                target.Description = source.Description;
                target.ErrorText = source.ErrorText;
                target.FinishTime = source.FinishTime;
                target.SID = source.SID;
                target.StartTime = source.StartTime;
                target.Status = source.Status;
                target.Type = source.Type;
                target.Text = source.Text;
                // The result-specific fields are copied only when both sides are
                // InvestigationResultData; otherwise only the common fields change.
                if (target is InvestigationResultData && source is InvestigationResultData)
                {
                    var targetResult = target as InvestigationResultData;
                    var sourceResult = source as InvestigationResultData;

                    targetResult.ExceptionMessage = sourceResult.ExceptionMessage;
                    // The collection reference is shared, not copied, so later changes made
                    // through either object are seen by both.
                    targetResult.InnerResults = sourceResult.InnerResults;
                    targetResult.IsShown = sourceResult.IsShown;
                    targetResult.ParentID = sourceResult.ParentID;

                }
            }
        }

        public static string GetHeader(this SessionElemData el)
        {
            return converter.Convert(el, null, null, null) as string;
        }
    }
}
