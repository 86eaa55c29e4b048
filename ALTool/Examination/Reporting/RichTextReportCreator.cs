/*
 * Builds investigation reports as read-only RichTextBox controls whose FlowDocument is filled by a
 * FlowDocumentFormatter. A full report builds a new document. UpdateReport rebuilds the document
 * of an existing box. UpdateInvestigationReport formats the document at once but defers putting it
 * into the control, handing back an action that swaps the blocks in on the GUI thread.
 */
using ALTool.ALService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ALTool.Examination.Reporting
{
    class RichTextReportCreator: DefaultReportCreator
    {
        /// <summary>
        /// One formatter for each creator instance, reached through the Formatter property.
        /// </summary>
        FlowDocumentFormatter formatter = new FlowDocumentFormatter();
        /// <summary>
        /// Static, so this lock is shared by every creator instance. It guards only the formatter
        /// call in GetReport.
        /// </summary>
        static object csObj = new object();

        static Action<bool> idleAction;

        protected override FrameworkElement GetReport( InvestigationResultData result )
        {
            var rtb = new RichTextBox();
            rtb.IsReadOnly = true;
            rtb.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            lock ( csObj )
                rtb.Document = ( FlowDocument ) this.Formatter.GetReport( result );
            return rtb;
        }

        protected override FrameworkElement GetUnnamedEmptyReport()
        {
            return new RichTextBox() { IsReadOnly = true, Document = new FlowDocument() };
        }

        /// <summary>
        /// changedElement is not used. The whole document is replaced with a new one and filled
        /// again from result.
        /// </summary>
        public override void UpdateReport( UIElement control
                                         , InvestigationResultData result
                                         , InvestigationResultData changedElement
                                         )
        {
            var textbox = control as RichTextBox;
            textbox.Document = new FlowDocument();
            this.Formatter.GetReport( result, textbox.Document );
        }

        /// <summary>
        /// A null result gives a no-op action. Otherwise the formatting work happens now, on the
        /// calling thread, and only the block swap runs later on the GUI thread.
        /// </summary>
        protected override Action<bool> UpdateInvestigationReport( Func<UIElement> control
                                                                 , InvestigationResultData result
                                                                 )
        {
            if ( null == result )
                return x => { };

            var newDoc = ( FlowDocument ) Formatter.GetReport( result );

            // Passing true to the returned action skips the update. Passing false swaps the
            // content into the control that control() returns at the time the action runs, which
            // need not be the control that existed when the action was built.
            return dispose => AppMain.InvokeInGuiThread
                             (
                                new Action
                                    (
                                        () =>
                                        {
                                            if ( dispose ) return;
                                                var rtb = control() as RichTextBox;
                                                var document = rtb.Document;
                                                document.Blocks.Clear();
                                                // ToArray takes a fixed copy of the new document's
                                                // blocks before any of them are added to the live
                                                // document.
                                                document.Blocks.AddRange( newDoc.Blocks.ToArray() );
                                        }
                                    )
                             );
        }

        protected FlowDocumentFormatter Formatter { get { return formatter; } }
    }
}
