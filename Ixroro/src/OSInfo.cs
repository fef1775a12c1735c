/*
 * Static queries about the running Windows machine: the 64-bit flag, the machine name, the OS
 * caption from WMI, the current user, and lists of users or groups. IsWindowsServer, a shlwapi
 * IsOS call, picks the source for each list. On a server, groups and group members come from the
 * domain through AccountManagement; otherwise UsersList() reads local accounts from WMI
 * Win32_UserAccount. Each list method returns an empty list when its branch does not apply, and
 * user names come back lowercased.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Management;
using System.Linq;
using System.DirectoryServices.AccountManagement;

namespace Ixroro
{
    public static class OSInfo
    {
        const int OS_ANYSERVER = 29;

        /// <summary>
        /// Both UsersList overloads replace this with a new list before filling and returning it,
        /// so a list returned earlier is not changed by later calls.
        /// </summary>
        static List<string> usersList;

        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        static extern bool IsOS(int os);

        public static bool Is64BitOS
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static string MachineName
        {
            get { return Environment.MachineName; }
        }

        public static string OSName
        {
            get
            {
                // Returns the Caption of the first Win32_OperatingSystem instance; with no
                // instance, ToString is called on null and throws.
                using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                using (var results = searcher.Get())
                    return (from x in results.Cast<ManagementObject>()
                            select x.GetPropertyValue("Caption")).FirstOrDefault().ToString();
            }
        }

        public static string UserName
        { get { return  Environment.UserName.ToLower(); } }

        /// <summary>
        /// Reads defaultNamingContext from RootDSE to bind to the domain root, then searches all
        /// person users. Any exception is swallowed, and the users gathered so far are returned,
        /// possibly none.
        /// </summary>
        static List<ADUser> GetADUsers()
        {
            var adUsersList = new List<ADUser>();
            try
            {
                DirectoryEntry DirRoot = new DirectoryEntry("LDAP://RootDSE");
                string DomaineName = DirRoot.Properties["defaultNamingContext"][0]?.ToString();
                using (DirectoryEntry Dir = new DirectoryEntry("LDAP://" + DomaineName))
                {
                    DirectorySearcher adSearch = new DirectorySearcher(Dir);
                    // Requiring objectCategory person as well as objectClass user leaves out
                    // computer accounts, which also have objectClass user.
                    adSearch.Filter = "(&(objectClass=user)(objectCategory=person))";
                    adSearch.PropertiesToLoad.Add("samaccountname");
                    adSearch.PropertiesToLoad.Add("mail");
                    adSearch.PropertiesToLoad.Add("usergroup");
                    adSearch.PropertiesToLoad.Add("displayname");

                    SearchResultCollection userToMap = adSearch.FindAll();

                    if (userToMap != null)
                    {
                        for (int counterUsers = 0; counterUsers < userToMap.Count; counterUsers++)
                        {
                            SearchResult result = userToMap[counterUsers];

                            // Entries that lack an account name, a mail or a display name are
                            // skipped.
                            if (result.Properties.Contains("samaccountname")
                                    && result.Properties.Contains("mail")
                                    && result.Properties.Contains("displayname"))
                            {
                                ADUser tmpADUser = new ADUser();
                                // Email holds the mail and the display name joined by '^': mail M
                                // with display name D gives "M^D".
                                tmpADUser.Email = (string)result.Properties["mail"][0] + "^" + (string)result.Properties["displayname"][0];
                                tmpADUser.UserName = (string)result.Properties["samaccountname"][0];
                                tmpADUser.DisplayName = (string)result.Properties["displayname"][0];
                                adUsersList.Add(tmpADUser);
                            }
                        }
                    }
                }
            }
            catch { }
            return adUsersList;
        }

        public static List<string> GetADGroups()
        {
            var groupsList = new List<string>();
            // On a non-server this returns an empty list. On a server, the blank GroupPrincipal
            // used as a query filter matches every domain group, and exceptions propagate.
            if (IsWindowsServer())
            {
                using (var ctx = new PrincipalContext(ContextType.Domain))
                using (var listGroupsDomain = new PrincipalSearcher(new GroupPrincipal(ctx)))
                    foreach (var res in listGroupsDomain.FindAll())
                        groupsList.Add(res.Name);
            }
            return groupsList;
        }

        public static bool IsWindowsServer()
        { return IsOS(OS_ANYSERVER); }

        public static List<string> UsersList()
        {
            usersList = new List<string>();
            if (!IsWindowsServer())
            {
                // Keeps enabled, unlocked local accounts whose SIDType is 1 (a user SID). It drops
                // a fixed set of names, compared case-sensitively, and this machine's VUSR_
                // account, then adds each remaining name lowercased.
                using (var usersListSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_UserAccount"))
                using (var users = usersListSearcher.Get())
                    users.Cast<ManagementObject>().Where(
                        u => (bool)u["LocalAccount"] &&
                            !(bool)u["Disabled"] && !(bool)u["Lockout"] && int.Parse(u["SIDType"].ToString())== 1 &&
                            u["Name"].ToString() != "HomeGroupUser$" && u["Name"].ToString() != "Invité"
                            && u["Name"].ToString() != "ASPNET" && u["Name"].ToString() != "VUSR_" + Environment.MachineName).ToList().
                            ForEach(u => usersList.Add(u["Name"].ToString().ToLower()));
            }
            return usersList;
        }

        public static List<string> UsersList(string groupName)
        {
            usersList = new List<string>();
            if (IsWindowsServer())
            {
                var ctx = new PrincipalContext(ContextType.Domain);
                var listGroupsDomain = new PrincipalSearcher(new GroupPrincipal(ctx));
                // The exact, case-sensitive Name check over every group returns an empty list for
                // an unknown group before FindByIdentity is tried.
                var groupFound = listGroupsDomain.FindAll().FirstOrDefault(g => g.Name == groupName);
                if (groupFound == null)
                    return usersList;
                var group = GroupPrincipal.FindByIdentity(ctx, groupName);
                // Members lists direct members only; each one is added by its lowercased
                // SamAccountName.
                foreach (var p in group.Members)
                {
                    usersList.Add(p.SamAccountName.ToLower());
                }
            }
            return usersList;
        }
    }
}
