/*
 * Serializable record of one change to a security entity: the kind of change and the entity
 * affected.
 */
using System.Runtime.Serialization;
using ALService.Entities.ALInfos;

namespace ALService.Security {
    [DataContract]
    public class SecurityEntityChanging {

        [DataMemberAttribute]
        public CollectionChangeTypes ChangeType;
        [DataMemberAttribute]
        public SecurityEntity Entity;
    }

}
