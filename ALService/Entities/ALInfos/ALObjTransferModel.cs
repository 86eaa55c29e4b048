using System.Runtime.Serialization;

namespace ALService.Entities.ALInfos
{
    /// <summary>
    /// Carries one page of objects to clients; which count fields are filled depends on the
    /// constructor, and the rest stay 0.
    /// </summary>
    [DataContract]
    public class ALObjTransferModel
    {
        public ALObjTransferModel(ALObjData[] objects, int count)
        {
            Objects = objects;
            TotalCount = count;
        }
        public ALObjTransferModel(ALObjData[] objects, int lockedCount, int notlockedCount)
        {
            Objects = objects;
            LockedCount = lockedCount;
            NotLockedCount = notlockedCount;
        }

        #region Members
        [DataMember]
        public ALObjData[] Objects { get; set; }
        [DataMember]
        public int TotalCount { get; set; }
        [DataMember]
        public int LockedCount { get; set; }
        [DataMember]
        public int NotLockedCount { get; set; }
        #endregion Members
    }
}
