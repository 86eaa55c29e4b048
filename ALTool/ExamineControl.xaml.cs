/*
 * Shows one object's examination sessions in a list, with a report for the selected session beside
 * it. The constructor puts an empty report in column 1 of groupGrid and hides the control.
 * LoadDetails then fetches the SessionModel on a pool thread and passes it to OnLoad on the UI
 * thread, which shows the control, binds the list and subscribes to model updates. Each update
 * goes through Update: while WaitForObject is set it may select the element named by the parent
 * id, and then it either refreshes the current report or rebuilds it from the selection. The
 * button handlers set WaitForObject before starting an action, and UpdateButtons recomputes which
 * buttons are enabled.
 */
using ALTool.ALService;
using ResStrings;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ALTool.Examination;
using ALTool.Examination.Reporting;
using ALTool.Examination.TreeView;
using ALTool.Clients;
using System.Threading;
using System.Windows.Controls.Primitives;

namespace ALTool {
    public partial class ExamineControl : UserControl {
        
        ExaminationClient client;
        IControlReportCreator reportCreator;
        MainWindow window;

        public ALObjData AlObj { get; private set; }

        /// <summary>
        /// Returns FullName; if reading it throws, logs the exception and returns Sid instead.
        /// </summary>
        public string Title {

            get {
                try {
                    return AlObj.FullName;
                }
                catch (Exception ex) {
                    Trace.TraceInformation("{0}\n{1}", ex.Message, ex.StackTrace);
                    return AlObj.Sid;
                }
            }
        }

        /// <summary>
        /// Guards _selectedElement in SynchronizedSelectedElement.
        /// </summary>
        readonly private Object selectedElLock = new Object();

        internal ExamineControl(ExaminationClient client, ALObjData alObj,
            MainWindow mainWindow, IControlReportCreator reportCreator) {
            this.InitializeComponent();
            this.client = client;
            this.AlObj = alObj;
            this.reportCreator = reportCreator;
            this.window = mainWindow;
            // The report always sits at child index 1 of groupGrid; Update and
            // ListViewSelectionChanged use that index to reach or replace it.
            FrameworkElement emptyReport = reportCreator.GetEmptyReport();
            Grid.SetColumn(emptyReport, 1);
            groupGrid.Children.Insert(1, emptyReport);
            // Stays hidden until OnLoad receives the session model.
            this.Visibility = Visibility.Collapsed;
            LoadDetails();
            // Set so the first update whose parent id matches a listed element selects that
            // element.
            WaitForObject = true;
            FirstRun = true;
        }

        /// <summary>
        /// Same as the main constructor, with a new ReportCreator building the reports.
        /// </summary>
        internal ExamineControl(ExaminationClient client, ALObjData alObj,
            MainWindow mainWindow)
            : this(client, alObj, mainWindow, new ReportCreator()) 
        {
        }

        /// <summary>
        /// Examines on the object's own workstation; the overload below lets the caller name the
        /// computer.
        /// </summary>
        internal void Examine() {
            client.Examine(AlObj.Sid, AlObj.Workstation);
        }

        internal void Examine(string compName) {
            client.Examine(AlObj.Sid, compName);
        }

        internal void LoadDetails() {
            // GetSessionElems runs on a pool thread so the call does not block the UI thread; the
            // model is then handed back through Dispatcher.Invoke because listView may only be
            // touched on the UI thread.
            ThreadPool.QueueUserWorkItem((o) => {
                SessionModel model = client.GetSessionElems(AlObj.Sid);
                Dispatcher.Invoke(
                    new Action(() => {
                        OnLoad(model);
                    })
                );
            });
        }

        private void OnLoad(SessionModel model) {
            try {
                Visibility = Visibility.Visible;

                listView.ItemsSource = model;
                // Selects the model's last element, chosen before the sort below is applied to the
                // view.
                SessionElemData lastOne = model.LastOrDefault();
                listView.SelectedItem = lastOne;

                model.OnUpdate += model_OnUpdate;
                var view = CollectionViewSource.GetDefaultView(listView.ItemsSource);
                // The view shows the newest session first; the underlying model order is
                // unchanged.
                view.SortDescriptions.Add(new SortDescription("StartTime", ListSortDirection.Descending));
            }
            catch (Exception ex) {
                // Any failure is only logged, and the control stays visible with whatever was
                // already applied.
                Trace.TraceWarning(ex.ToString());
            }
        }

        void model_OnUpdate(object sender, SessionElemChangedEventArgs ea) {
            Update(ea.ParentId, ea.Id, ea.ChangeType, ea.Element);
        }

        bool FirstRun { get; set; }
        public bool WaitForObject { get; set; }

        /// <summary>
        /// Example: after the examine button sets WaitForObject, an update with parentId 7 selects
        /// the listed element with Id 7 and clears the flag, so later updates no longer move the
        /// selection. The buttons are refreshed on every update.
        /// </summary>
        private void Update(int parentId, int id,
            SessionChangeTypes changeType, SessionElemData updatedElement) {
            if (WaitForObject) {
                SessionElemData element = listView.Items.Cast<SessionElemData>().FirstOrDefault(x => x.Id == parentId);
                if (element != null) {
                    InvokeInGuiThread(() => {
                        listView.SelectedIndex = listView.Items.IndexOf(element);
                        ListViewSelectionChanged(this, null);
                        WaitForObject = false;
                    });
                }
            }

            // True both for a null element and for any element that is not an investigation
            // result; in that case the selected report is rebuilt, otherwise the existing report
            // at index 1 is updated in place.
            if (updatedElement as InvestigationResultData == null) {
                InvokeInGuiThread(() => {
                    ListViewSelectionChanged(this, null);
                });
            }
            else {
                reportCreator.UpdateReport(groupGrid.Children[1], null, updatedElement as InvestigationResultData);
            }
            UpdateButtons();
        }

        private void InvokeInGuiThread(Action action) {
            Dispatcher.Invoke(action);
        }

        SessionElemData _selectedElement = null;
        SessionElemData SynchronizedSelectedElement {
            get {
                lock (selectedElLock) {
                    return _selectedElement;
                }
            }
            set {
                lock (selectedElLock) {
                    _selectedElement = value;
                }
            }
        }

        /// <summary>
        /// Also called directly from Update with null event args.
        /// </summary>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e) {
            SessionElemData el = listView.SelectedItem as SessionElemData;
            SynchronizedSelectedElement = el;

            if (el == null) {
                return;
            }
            // GetReport may take time; if the selection has changed meanwhile, the stale report is
            // dropped instead of replacing the newer one.
            FrameworkElement report = reportCreator.GetReport(el);
            if (el != (listView.SelectedItem as SessionElemData)) {
                return;
            }
            // Removing and inserting at index 1 keeps the report position that Update relies on.
            groupGrid.Children.RemoveAt(1);
            Grid.SetColumn(report, 1);
            groupGrid.Children.Insert(1, report);
            UpdateButtons();
        }

        internal void UpdateButtons() {

            InvokeInGuiThread(() => {
                examineButton.IsEnabled = window.IsExamineAvailable(AlObj.Sid);
                unlockButton.IsEnabled = window.IsUnlockAvailable(AlObj.Sid);
                SessionElemData element = listView.SelectedItem as SessionElemData;
                // Cancel is enabled only for a selected session with no finish time, where either
                // null or default(DateTime) counts as unfinished.
                if (element == null)
                    cancelButton.IsEnabled = false;
                else if (element.FinishTime == default(DateTime) || !element.FinishTime.HasValue)
                    cancelButton.IsEnabled = true;
                else
                    cancelButton.IsEnabled = false;
            });
        }

        /// <summary>
        /// The flag lets the next matching update select the newly started examination.
        /// </summary>
        private void examineButton_Click(object sender, RoutedEventArgs e) {
            WaitForObject = true;
            Examine();
        }

        private void unlockButton_Click(object sender, RoutedEventArgs e) {
            WaitForObject = true;
            window.ButtonUnlockClick(this, e);
        }

        private void resetButton_Click(object sender, RoutedEventArgs e) {
            WaitForObject = true;
            window.ButtonResetPasswordClick(this, e);
        }

        /// <summary>
        /// Hides the TabItem that hosts this control and asks the main window to return to the
        /// previous tab.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e) {
            (this.Parent as TabItem).Visibility = Visibility.Collapsed;
            window.SwitchToPreviousTab(this.Parent as TabItem);
        }

        /// <summary>
        /// Cancels the selected session, then refreshes the buttons so Cancel reflects its new
        /// state.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            if (listView.SelectedItem != null)
                client.Cancel((listView.SelectedItem as SessionElemData));
            UpdateButtons();
        }

    }
}
