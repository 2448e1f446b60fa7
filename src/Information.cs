/*
 * Exposes the application name as a public compile-time constant.
 */
namespace Obdalia.ArchiveTester.Core
{
    public sealed class Information
    {
        public const string ApplicationName = "Archive tester";
    }
}
