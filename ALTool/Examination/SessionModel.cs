/*
 * Observable list of top-level session elements that merges incoming elements by Id, and lets
 * listeners subscribe to per-element update notifications that callers fire through RaiseOnUpdate.
 */
using System;

using System.Collections.Generic;

using System.Collections.ObjectModel;

using System.Linq;




using ALTool.ALService;




using ALTool.Examination;

using ALTool.Utils;



namespace ALTool.Examination

{
    class SessionModel : ObservableCollection<SessionElemData>

    {

        public SessionModel() { }



        public SessionModel (IEnumerable<SessionElemData> elems)

        {

            elems.ToList().ForEach(Add);

        }



        private event EventHandler<SessionElemChangedEventArgs> onUpdate;

        public event EventHandler<SessionElemChangedEventArgs> OnUpdate

        {

            add { onUpdate += value; }

            remove { onUpdate -= value; }

        }



        public void RaiseOnUpdate(int parentId, ALService.SessionElemData elem, ALService.SessionChangeTypes changeType)

        {

            if (onUpdate != null)

                onUpdate(this, new SessionElemChangedEventArgs() { ChangeType = changeType, Element = elem, ParentId = parentId });

        }



        /// <summary>
        /// Elements that are not top-level are dropped; an element whose Id is already present is
        /// copied into the existing instance, so references to that instance see the new data;
        /// otherwise it is appended.
        /// </summary>
        internal void AddElement(SessionElemData element)

        {

            if (!element.IsTopLevel)

                return;

            var existedElement = this.FirstOrDefault(x => x.Id == element.Id);

            if (existedElement != null)

                existedElement.CopyDataFrom(element);

            else

                Add(element);

        }



        internal void UpdateFinishTime(int id, DateTime? time)

        {

            // Expects id to be in the collection; FirstOrDefault yields null when it is not.
            var elem = this.FirstOrDefault(x => x.Id == id);

            elem.FinishTime = time;

        }

    }

}
