/*
 * Serializable containers for per-station access rights, where AutorisationPoste maps user names
 * to an AutorisationPosteUser and both hold their integer lists of software rights and status info
 * in collections the constructors create empty.
 */
using System.Collections.Generic;

namespace Ixroro.SVC.WCF
{
   [System.Serializable]
   public class AutorisationPosteUser
   {
      public List<int> DroitLogiciels { get; set; }
      public List<int> InfoStatus { get; set; }

      public AutorisationPosteUser()
      {
         DroitLogiciels = new List<int>();
         InfoStatus = new List<int>();
      }
   }

   [System.Serializable]
   public class AutorisationPoste
   {
      public Dictionary<string, AutorisationPosteUser> Users { get; set; }

      public AutorisationPoste()
      {
         Users = new Dictionary<string, AutorisationPosteUser>();
      }
   }
}
