// Stand-in for System.DirectoryServices.AccountManagement, which Mono does not have. It holds only
// the members that SE2DNesting.IsAdministrator calls and answers them from this machine's own
// groups in /etc/group.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        public void Dispose()
        {
        }

        // Each line of /etc/group is "name:password:gid:member1,member2".
        internal static string[] FindGroupLine(string groupName)
        {
            return File.ReadAllLines("/etc/group")
                .Select(line => line.Split(':'))
                .FirstOrDefault(fields => fields.Length >= 4 && fields[0] == groupName);
        }
    }

    public abstract class Principal
    {
        internal readonly string name;

        internal Principal(string name)
        {
            this.name = name;
        }

        public bool IsMemberOf(GroupPrincipal group)
        {
            return group.MemberNames.Contains(name);
        }
    }

    public class UserPrincipal : Principal
    {
        internal UserPrincipal(string name) : base(name)
        {
        }

        public static UserPrincipal Current
        {
            get { return new UserPrincipal(Environment.UserName); }
        }
    }

    public class GroupPrincipal : Principal
    {
        internal readonly string[] MemberNames;

        GroupPrincipal(string name, string[] memberNames) : base(name)
        {
            MemberNames = memberNames;
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string[] fields = PrincipalContext.FindGroupLine(identityValue);
            if (fields == null)
                return null;
            return new GroupPrincipal(fields[0], fields[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public IEnumerable<Principal> Members
        {
            get
            {
                foreach (string member in MemberNames)
                {
                    GroupPrincipal group = FindByIdentity(null, member);
                    yield return group != null ? (Principal)group : new UserPrincipal(member);
                }
            }
        }
    }
}
