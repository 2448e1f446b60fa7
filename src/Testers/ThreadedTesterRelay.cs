/*
 * Declares an internal relay class whose constructor and its Skip, Stop and Dispose methods all
 * have empty bodies.
 */
namespace Obdalia.ArchiveTester.Core.Testers
{
    internal class ThreadedTesterRelay
    {
        public ThreadedTesterRelay()
        {
        }

        public void Skip()
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
