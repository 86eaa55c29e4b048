/*
 * Event data for a session element change: the kind of change, the element, and a parent id
 * supplied by the raiser.
 */
using System;







using ALTool.ALService;



namespace ALTool.Examination

{
    class SessionElemChangedEventArgs : EventArgs

    {

        public ALService.SessionChangeTypes ChangeType { get;  set; }

        public ALService.SessionElemData Element { get;  set; }

        public int Id { get { return Element.Id; } }

        public int ParentId { get; set; } 

    }



}
