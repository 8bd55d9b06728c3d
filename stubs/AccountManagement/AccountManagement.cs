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
        /// <summary>
        /// The stub ignores both arguments and binds to nothing, unlike the library, where the
        /// context type and name choose the store that later lookups query.
        /// </summary>
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        public void Dispose()
        {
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

        // Each line of /etc/group is "name:password:gid:member1,member2"; the result maps each
        // group's name to its members.
        static Dictionary<string, string[]> ReadGroups()
        {
            var groups = new Dictionary<string, string[]>();
            foreach (string[] fields in File.ReadAllLines("/etc/group").Select(line => line.Split(':')).Where(fields => fields.Length >= 4))
                groups[fields[0]] = fields[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return groups;
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string[] memberNames;
            return ReadGroups().TryGetValue(identityValue, out memberNames) ? new GroupPrincipal(identityValue, memberNames) : null;
        }

        public IEnumerable<Principal> Members
        {
            get
            {
                var groups = ReadGroups();
                return MemberNames.Select(member => groups.ContainsKey(member) ? (Principal)new GroupPrincipal(member, groups[member]) : new UserPrincipal(member)).ToList();
            }
        }
    }
}
