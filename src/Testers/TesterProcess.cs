/*
 * Process that records, in two public flags, when its disposal begins and when it has finished.
 */
using System.Diagnostics;

namespace Obdalia.ArchiveTester.Core.Testers {
    class TesterProcess : Process {
        public bool IsDispoding { get; set; }

        public bool IsDispoded { get; set; }

        protected override void Dispose(bool disposing) {
            IsDispoding = true;
            base.Dispose(disposing);
            IsDispoded = true;
        }
    }
}
