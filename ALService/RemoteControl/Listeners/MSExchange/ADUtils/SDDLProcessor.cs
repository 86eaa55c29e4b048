using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ALService.RemoteControl.Listeners.MSExchange.ADUtils
{
    /// <summary>
    /// Edits the access list of a directory object's security descriptor through its SDDL form;
    /// SetTo writes the result back into the descriptor, which the caller then commits.
    /// </summary>
    public class SDDLProcessor
    {
        private readonly RawSecurityDescriptor pDescriptor;

        public SDDLProcessor(ActiveDirectorySecurity security)
        {
            pDescriptor = new RawSecurityDescriptor(security.GetSecurityDescriptorSddlForm(AccessControlSections.Access));
        }

        /// <summary>
        /// Removes the explicit ACEs of the SID; inherited ones stay, as they come from the parent.
        /// </summary>
        public void RemoveRules(SecurityIdentifier sid)
        {
            RawAcl acl = pDescriptor.DiscretionaryAcl;
            for (int i = acl.Count - 1; i >= 0; i--)
            {
                KnownAce ace = acl[i] as KnownAce;
                if (ace != null && !ace.IsInherited && ace.SecurityIdentifier == sid)
                    acl.RemoveAce(i);
            }
        }

        /// <summary>
        /// Adds one ACE given in SDDL without its parentheses, e.g. "A;CI;RPWP;;;S-1-5-...".
        /// Deny ACEs go first and allow ACEs before the inherited ones, keeping the canonical order.
        /// </summary>
        public void AddRule(string aceSddl)
        {
            GenericAce ace = new RawSecurityDescriptor("D:(" + aceSddl + ")").DiscretionaryAcl[0];
            if (pDescriptor.DiscretionaryAcl == null)
                pDescriptor.DiscretionaryAcl = new RawAcl(GenericAcl.AclRevisionDS, 1);
            RawAcl acl = pDescriptor.DiscretionaryAcl;
            bool deny = ace.AceType == AceType.AccessDenied || ace.AceType == AceType.AccessDeniedObject;
            int index = 0;
            while (index < acl.Count && !acl[index].IsInherited &&
                   (!deny || acl[index].AceType == AceType.AccessDenied || acl[index].AceType == AceType.AccessDeniedObject))
                index++;
            acl.InsertAce(index, ace);
        }

        public void SetTo(ActiveDirectorySecurity security)
        {
            security.SetSecurityDescriptorSddlForm(pDescriptor.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
        }
    }
}
