/*
 * Builds examination reports as tree views: an unnamed empty tree, or one tree for each top-level
 * result Id, cached so that repeat requests return the same control. Updates leave the control
 * alone and push the changed result into its InvResultModel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ALTool.ALService;
using ALTool.Examination.Reporting;

namespace ALTool.Examination.TreeView
{
    class ReportCreator : DefaultReportCreator
    {
        protected override FrameworkElement GetUnnamedEmptyReport()
        {
            return new ExaminationTreeView();
        }

        protected override FrameworkElement GetReport(InvestigationResultData result)
        {
            return GetOrCreateTreeForTopElement(result);
        }

        public override void UpdateReport(UIElement control, InvestigationResultData topElement, InvestigationResultData changedElement)
        {
            InvResultModel.GetInvResultModelForResultData(changedElement).Update(changedElement);
        }

        protected override Action<bool> UpdateInvestigationReport(Func<UIElement> control, InvestigationResultData result)
        {
            // The callback does nothing when disposing; otherwise it updates the model, passing
            // null as topElement, which UpdateReport ignores.
            return dispose => { if (!dispose) UpdateReport(control(), null, result); };
        }

        private static ExaminationTreeView GetOrCreateTreeForTopElement(InvestigationResultData topData)
        {
            // The lock stops two callers with the same Id from both adding, which would make Add
            // throw.
            lock (createdTrees)
            {
                if (createdTrees.ContainsKey(topData.Id))
                    return createdTrees[topData.Id];
                createdTrees.Add(topData.Id, new ExaminationTreeView(InvResultModel.GetInvResultModelForResultData(topData)));
                return createdTrees[topData.Id];
            }
        }

        /// <summary>
        /// No entries are removed here, so each tree stays cached for the process lifetime.
        /// </summary>
        private static readonly Dictionary<int, ExaminationTreeView> createdTrees = new Dictionary<int, ExaminationTreeView>();
    }
}
