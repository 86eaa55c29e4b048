/*
 * Holds the window's tab pages, starting with the main tab, and keeps one ExamineControl per
 * object Sid in examineControls. ActivateExamineControl creates a control and its ExamineTabItem
 * on first use and otherwise shows that Sid's tabs again. LastItem tracks the tab to select next,
 * and SwitchToUser selects it in the TabControl. RemoveDetails drops both the map entry and that
 * Sid's tabs.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using System.Collections.ObjectModel;

using System.Linq;


using System.Windows;

using System.Windows.Controls;



using ALTool.ALService;






using ALTool.Examination;

using ALTool.Clients;





namespace ALTool

{
    class TabCollection : System.Collections.ObjectModel.ObservableCollection<System.Windows.Controls.TabItem>

    {

        // key - sid, value - control

        readonly Dictionary<string, ExamineControl> examineControls = new Dictionary<string, ExamineControl>();

        readonly ExaminationClient client;
        readonly MainWindow window;
        readonly TabControl tabControl;

        public TabCollection(ExaminationClient client, MainWindow window, TabControl tabControl)

        {

            this.client = client;
            this.window = window;

            this.Add(window.MainTab);

            this.LastItem = window.MainTab;
            this.tabControl = tabControl;
        }



        public TabItem LastItem {get; set;}



        /// <summary>
        /// In both branches WaitForObject is set to true on the control that is returned.
        /// </summary>
        public ExamineControl ActivateExamineControl(ALObjData alObj)

        {
            if (!examineControls.ContainsKey(alObj.Sid))
            {
                ExamineControl newControl = new ExamineControl(client, alObj, window);
                this.AddControl(newControl);
                examineControls.Add(alObj.Sid, newControl);
            }
            else
                this.ActivateUsersTabs(alObj.Sid);



            examineControls[alObj.Sid].WaitForObject = true;

            return examineControls[alObj.Sid];

        }



        public IEnumerable<ExamineControl> GetControlsBySid(string sid)

        {

            return examineControls.Where(x => x.Key == sid).Select(x => x.Value);
        }



        /// <summary>
        /// Last() expects at least one ExamineTabItem for a registered sid, which AddControl
        /// supplies when the control is created; for an unknown sid, LastItem is returned
        /// unchanged.
        /// </summary>
        public TabItem ActivateUsersTabs (string sid)

        {



            if (examineControls.ContainsKey(sid))

            {

                LastItem = this.Where(x => (x is ALTool.Examination.ExamineTabItem) && (x as ALTool.Examination.ExamineTabItem).Sid.Equals(sid)).ToList().Last();

                List<TabItem> userTabs = this.Where(x => (x is ALTool.Examination.ExamineTabItem) && (x as ALTool.Examination.ExamineTabItem).Sid.Equals(sid)).ToList();

                userTabs.ForEach(x => x.Visibility = System.Windows.Visibility.Visible);

            }

            return LastItem;

        }



        public void SwitchToUser(string sid)

        {

            // ReSharper disable once SuspiciousTypeConversion.Global
            TabItem lastItem = this.ActivateUsersTabs(sid);

            // Selects the tab only if the TabControl actually holds it.
            if (tabControl.Items.Contains(lastItem))

                tabControl.SelectedItem = lastItem;
        }



        /// <summary>
        /// Wraps control in a tab and makes that tab LastItem. ExamineControl titles have their
        /// underscores doubled because WPF header text treats a single underscore as an access-key
        /// marker; other controls get a plain TabItem with no header.
        /// </summary>
        public void AddControl(Control control)

        {
            // ReSharper disable once MergeConditionalExpression

            var newExamineTab = control is ExamineControl ? new ExamineTabItem((control as ExamineControl).AlObj) { Header = (control as ExamineControl).Title.Replace("_", "__") } : new TabItem();

            newExamineTab.Content = control;
            LastItem = newExamineTab;

            this.Add(newExamineTab);

        }



        public void RemoveDetails(string sid)

        {
            lock (tabControl)
            {
                if (!examineControls.ContainsKey(sid))
                    return;

                examineControls.Remove(sid);

                // Matching uses the TabControl's items and each control's AlObj.Sid; if the
                // selected tab is among them, selection moves to the first tab before the matches
                // are removed from this collection.
                var toRemoveLst = tabControl.Items.OfType<TabItem>().Where(x => x.Content is ExamineControl && string.Compare((x.Content as ExamineControl).AlObj.Sid, sid) == 0).ToList();
                if (toRemoveLst.Contains((TabItem)tabControl.SelectedItem))
                    tabControl.SelectedIndex = 0;


                toRemoveLst.ForEach(
                    x =>
                        {
                            this.Remove(x);
                        });
            }
        }



        public void  OnALObjChanged(string sid)

        {

            if (!examineControls.ContainsKey(sid))

                return;

            examineControls[sid].UpdateButtons();

        }

    }

}
