/*
 * Plain data record for one directory user; OSInfo.GetADUsers fills it, putting the mail and
 * display name joined by '^' into Email.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Cryptography;
using System.Management;
using System.Xml.Serialization;

namespace Ixroro
{
    class ADUser
    {
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public bool isMapped { get; set; }
        public string UserName { get; set; }
    }
}
