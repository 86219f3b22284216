/*
 * Forget does nothing with the task; callers use it to leave a started task unawaited.
 */
using System.Threading.Tasks;

namespace SystemBrowser
{
  static class TaskExtensions
  {
    public static void Forget(this Task task)
    {
    }
  }
}
