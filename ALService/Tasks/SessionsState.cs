/*
 * Holds the persisted session state: lists of session elements grouped under string keys, plus an
 * integer session ID. Both the constructor and the deserialization callback make sure the
 * dictionary is never left null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ALService.Tasks
{
    [DataContract]
    class SessionsState : IDeserializationCallback
    {
        [DataMember]
        public Dictionary<string, List<SessionElem>> SessionElems { get; set; }

        [DataMember]
        public int SessionID { get; set; }

        #region IDeserializationCallback Members

        /// <summary>
        /// DataContract deserialization skips constructors, so this callback restores an empty
        /// dictionary when the stored data has no SessionElems.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (this.SessionElems == null)
            {
                this.SessionElems = new Dictionary<string, List<SessionElem>>();
            }
        }

        #endregion

        public SessionsState()
        {
            SessionElems = new Dictionary<string, List<SessionElem>>();
        }
    }

}
