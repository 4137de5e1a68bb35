/*
 * Contract for reporting progress on a task, by increment or absolute value, with completion and a
 * cancellation token.
 */
using System.Threading;

namespace NGPR.Helpers
{
    public interface IProgressReporter
    {
        void AddProgress(double progress);
        void Complete();
        CancellationToken CancellationToken { get; }
        void SetProgress(double progress);
    }
}
