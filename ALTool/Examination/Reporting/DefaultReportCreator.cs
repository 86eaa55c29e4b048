/*
 * Base for report builders that turn session elements into WPF controls. GetReport and
 * GetEmptyReport both pass the control through SetReportParams, so every report gets the same
 * name, stretch and margins. Subclasses provide the investigation view, the empty view and the
 * update logic.
 */
using ALTool.ALService;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ALTool.Examination.Reporting
{
    abstract class DefaultReportCreator: IControlReportCreator
    {
        protected abstract FrameworkElement GetUnnamedEmptyReport();
        protected abstract FrameworkElement GetReport( InvestigationResultData result );

        /// <summary>
        /// An InvestigationResultData goes to the subclass's typed overload. Any other
        /// SessionElemData falls back to BaseControl, which shows its Description as wrapped text.
        /// </summary>
        public FrameworkElement GetReport( SessionElemData element )
        {
            FrameworkElement report;
            if ( element is InvestigationResultData )
                report = this.GetReport( element as InvestigationResultData );
            else
                report = this.BaseControl( element );

            this.SetReportParams( report );

            return report;
        }

        protected virtual FrameworkElement BaseControl(SessionElemData elem)
        {
            return new TextBlock() { TextWrapping = TextWrapping.Wrap, Text = elem.Description };
        }

        /// <summary>
        /// The layout is the same for every report. The Thickness arguments are left, top, right
        /// and bottom, so the report sits 170 units below the top of its container.
        /// </summary>
        private void SetReportParams( FrameworkElement report )
        {
            report.Name                = "Report";
            report.HorizontalAlignment = HorizontalAlignment.Stretch;
            report.VerticalAlignment   = VerticalAlignment.Stretch;
            report.Margin              = new Thickness( 12, 170, 9, 5 );
        }

        public FrameworkElement GetEmptyReport()
        {
            FrameworkElement report = GetUnnamedEmptyReport();
            this.SetReportParams( report );

            return report;
        }

        protected abstract Action<bool> UpdateInvestigationReport( Func<UIElement> control
                                                                 , InvestigationResultData result
                                                                 );

        /// <summary>
        /// Public entry point that forwards to the subclass. It returns whatever deferred update
        /// action the subclass builds.
        /// </summary>
        public Action<bool> AsyncUpdateReport( Func<UIElement> control
                                             , InvestigationResultData result
                                             )
        {
             return this.UpdateInvestigationReport( control, result );
        }

        public abstract void UpdateReport( UIElement control
                                         , InvestigationResultData topElement
                                         , InvestigationResultData updatedElement
                                         );
    }
}
