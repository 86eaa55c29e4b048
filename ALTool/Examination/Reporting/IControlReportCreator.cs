/*
 * Contract for building WPF report elements from session or investigation data, then refreshing
 * them directly or through a returned callback.
 */
using ALTool.ALService;
using System;
using System.Windows;
namespace ALTool.Examination.Reporting
{
    interface IControlReportCreator {
        FrameworkElement GetReport(SessionElemData element);
		Action<bool> AsyncUpdateReport(Func<UIElement> control, InvestigationResultData result);
		void UpdateReport(UIElement control, InvestigationResultData topElement, InvestigationResultData changedElement);
		FrameworkElement GetEmptyReport();
    }
}
