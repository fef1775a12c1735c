/*
 * Severity levels for info entries, from Information up to Urgent.
 */
namespace Ixroro.SVC.Update
{
    public enum InfoLevel
    {
        Information, Important, Urgent
    }
}
