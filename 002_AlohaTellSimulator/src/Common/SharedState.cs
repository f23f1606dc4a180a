/*
 * Holds the main window statically so HostSim service instances can reach it.
 */
namespace AlohaTellSimulator.Common
{
   class SharedState
   {
      public static MainWindow CurrentWindow;
   }
}
