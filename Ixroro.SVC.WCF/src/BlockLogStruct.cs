/*
 * Pairs an integer id with a Reason in a serializable BlockLog, the element type of the list the
 * service keeps and persists as its block list; the parameterless constructor sets the reason to
 * Aucune.
 */
namespace Ixroro.SVC.WCF
{
   public enum Reason
   {
      Aucune,
      Maintenance,
      Masque
   }

   [System.Serializable]
   public class BlockLog
   {
      public int Id { get; set; }
      public Reason Motif { get; set; }

      public BlockLog()
      {
         Motif = Reason.Aucune;
      }

      public BlockLog(int id, Reason motif)
      {
         Id = id;
         Motif = motif;
      }
   }
}
