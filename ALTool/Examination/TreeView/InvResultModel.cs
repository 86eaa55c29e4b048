/*
 * Builds the observable tree the examination view binds to, with one model per investigation
 * result. A static registry keyed by record id and guarded by csObj lets models be found again and
 * lets each model locate its parent by ParentID. Children attach themselves to the parent's
 * InnerModels when they become visible, and a parent adopts visible children that were registered
 * before it. Setters that raise change notifications marshal onto the UI dispatcher, and Update
 * refreshes an existing model from newer service data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ALTool.ALService;
using System.Text.RegularExpressions;
using System.Globalization;
namespace ALTool.Examination.TreeView
{
    public class InvResultModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Entries are only ever added, so a model for a given id is created once and then reused.
        /// </summary>
        private static readonly Dictionary<int, InvResultModel>
            allResults =
                new Dictionary<int, InvResultModel>();
        private static object csObj = new object();

        private const int expandLevel = 3;

        public static InvResultModel GetInvResultModelForResultData(InvestigationResultData result)
        {
            // Models are built on the UI thread, so csObj is never held by a thread that waits
            // for the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
                return Application.Current.Dispatcher.Invoke(() => GetInvResultModelForResultData(result));
            lock (csObj)
            {
                // A repeated id returns the registered model without refreshing its data; Update
                // does that.
                if (allResults.ContainsKey(result.Id))
                    return allResults[result.Id];
                return new InvResultModel(result)
                {
                    Visible = result.IsShown
                };
            }
        }

        public int RecordID { get; set; }
        public int ParentID { get; set; }

        private string text;
        public string Text
        {
            get { return this.text; }
            set
            {
                DoInGUIThread(() =>
                {
                    this.text = ExpandDateTimes(value ?? string.Empty);
                    this.RaisePropertyChanged("Text");
                });

            }
        }
        private string errorText;
        public string ErrorText
        {
            get { return this.errorText; }
            set
            {
                DoInGUIThread(() =>
                {
                    this.errorText = ExpandDateTimes(value ?? string.Empty);
                    this.RaisePropertyChanged("ErrorText");
                });
            }
        }
        private bool isError;
        public bool IsError
        {
            get { return this.isError; }
            set
            {
                DoInGUIThread(() =>
                {
                    if (this.isError == value)
                        return;
                    this.isError = value;
                    this.RaisePropertyChanged("IsError");
                });
            }
        }
        private bool isReason;
        public bool IsReason
        {
            get { return this.isReason; }
            set
            {
                DoInGUIThread(() =>
                {
                    if (this.isReason == value)
                        return;
                    this.isReason = value;
                    this.RaisePropertyChanged("IsReason");
                });
            }
        }
        private bool nothingFound;
        public bool NothingFound
        {
            get { return this.nothingFound; }
            set
            {
                DoInGUIThread(() =>
                {
                    // NothingFound is forced false while the entry is an error or a reason, so
                    // IsError and IsReason must be set before it, as the constructor and Update
                    // do. For example, a Done entry with no visible children and neither flag set
                    // gives true.
                    var newValue = value && !this.IsError && !this.IsReason;
                    if (this.nothingFound == newValue)
                        return;
                    this.nothingFound = newValue;
                    this.RaisePropertyChanged("NothingFound");
                });
            }
        }

        private int GetLevel()
        {
            // Depth counts registered ancestors: a model whose parent is not registered is level
            // 0, its child is level 1, and so on.
            if (allResults.ContainsKey(ParentID))
                return 1 + allResults[ParentID].GetLevel();
            return 0;
        }

        private bool expanded;
        public bool Expanded
        {
            get { return this.expanded; }
            set
            {
                this.expanded = value;
                this.RaisePropertyChanged("Expanded");
            }
        }

        public bool Finished { get; set; }

        private bool visible;
        public bool Visible
        {
            get { return this.visible; }
            set
            {
                // A new model starts hidden, so the first assignment of true attaches it to its
                // parent; no PropertyChanged is raised for this property.
                if (this.visible == value) return;

                this.visible = value;

                if (this.visible)
                    AddChild(this);
                else
                    RemoveChild(this);


            }
        }

        private static void RemoveChild(InvResultModel child)
        {
            child.DoWithParent(parent =>
            {
                var childRecord = parent.InnerModels.FirstOrDefault(x => x.RecordID == child.RecordID);
                if (childRecord != null)
                    parent.InnerModels.Remove(childRecord);
            });
        }

        private static void AddChild(InvResultModel child)
        {
            child.DoWithParent(parent =>
            {
                // Matching by RecordID keeps a child from appearing twice in its parent's list.
                var childRecord = parent.InnerModels.FirstOrDefault(x => x.RecordID == child.RecordID);
                if (childRecord == null)
                    parent.InnerModels.Add(child);
            });
        }

        private void DoInGUIThread(Action action)
        {
            // Dispatcher.Invoke runs the action synchronously, so a setter returns only after the
            // field is updated and listeners are notified.
            Application.Current.Dispatcher.Invoke(action);
        }

        private void DoWithParent(Action<InvResultModel> action)
        {
            // The parent is looked up under the registry lock, which is released before the UI
            // thread runs the action.
            InvResultModel parent;
            lock (csObj)
            {
                // With no registered parent the action is skipped. This is the case for top-level
                // results and for children built before their parent.
                if (!allResults.ContainsKey(ParentID))
                    return;
                parent = allResults[ParentID];
            }
            DoInGUIThread(() => action(parent));
        }

        public ObservableCollection<InvResultModel> InnerModels { get; set; }

        private static string GetDateTimeFromTicksString(Match match)
        {
            var ticksString = match.Groups["ticks"].Value;
            var ticks = 0L;
            // A marker whose digits do not fit in a long is left as it is.
            if (!long.TryParse(ticksString, out ticks))
                return match.Value;
            var dateTime = new DateTime(ticks, DateTimeKind.Utc);
            return dateTime.ToLocalTime().ToString(CultureInfo.CurrentCulture.DateTimeFormat);
        }
        private static string ExpandDateTimes(string text)
        {
            var regex = new Regex("##(?<ticks>\\d+)##");
            return regex.Replace(text, GetDateTimeFromTicksString);
        }

        private InvResultModel()
        {
            InnerModels = new ObservableCollection<InvResultModel>();
        }

        private InvResultModel(InvestigationResultData invResult)
            : this()
        {
            RecordID = invResult.Id;
            ParentID = invResult.ParentID;
            Text = invResult.Text;
            ErrorText = invResult.ExceptionMessage;
            IsReason = invResult.Status == TaskStatuses.Warning;
            IsError = invResult.Status == TaskStatuses.Error;

            lock (csObj)
            {
                // Children can be registered before their parent, and their own Visible setter
                // then found no parent to attach to, so those already visible are adopted here.
                var children = allResults.Values.Where(x => x.ParentID == this.RecordID && x.Visible);
                foreach (var child in children)
                {
                    DoInGUIThread(() => InnerModels.Add(child));
                }
            }

            // Registration must come before the children are built below, so that each child's
            // Visible setter finds this model as its parent and attaches itself.
            allResults.Add(RecordID, this);

            foreach (var element in invResult.InnerResults)
            {
                if (!element.IsShown) continue;
                GetInvResultModelForResultData(element);
            }

            // Attaches this model to its parent's InnerModels when the parent is registered and
            // the result is shown.
            Visible = invResult.IsShown;

            // This is computed after the children were built above, so InnerModels already
            // reflects the shown children.
            NothingFound = invResult.Status == TaskStatuses.Done && InnerModels.All(x => !x.Visible);
            Finished = invResult.Status == TaskStatuses.Done;
            // With expandLevel at 3, levels 0 to 2 start expanded and deeper levels start
            // collapsed.
            Expanded = GetLevel() < expandLevel;
        }

        #region INotifyPropertyChanged
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this.propertyChanged += value; }
            remove { this.propertyChanged -= value; }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.propertyChanged != null)
                this.propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        internal void Update(InvestigationResultData result)
        {
            // The field holds the date-expanded form, so raw text containing ## markers differs on
            // every call and is reassigned and notified again.
            if (this.text != result.Text)
                this.Text = result.Text;
            if (this.errorText != result.ExceptionMessage)
                this.ErrorText = result.ExceptionMessage;
            IsReason = result.Status == TaskStatuses.Warning;
            IsError = result.Status == TaskStatuses.Error;
            // Hiding removes this model from its parent's list and showing adds it back;
            // NothingFound is then recomputed from the children's current visibility.
            this.Visible = result.IsShown;
            this.Finished = result.Status == TaskStatuses.Done;
            NothingFound = result.Status == TaskStatuses.Done && InnerModels.All(x => !x.Visible);
        }
    }

}
