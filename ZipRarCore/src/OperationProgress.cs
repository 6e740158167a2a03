namespace ZipRar.Core;

using System;

/// <summary>
/// Bytes processed out of the total, and the entry being worked on.
/// </summary>
public readonly record struct OperationProgress(long Processed, long Total, string? Current);

/// <summary>
/// Counts processed bytes and passes them on at most every IntervalMs, so a run over
/// many small entries does not flood the UI.
/// </summary>
internal sealed class ProgressThrottle(IProgress<OperationProgress>? progress, long total)
{
    private const long IntervalMs = 100;
    private long _lastReport;
    private string? _current;

    public long Processed { get; private set; }

    public void SetCurrent(string current)
    {
        _current = current;
        Report();
    }

    public void Add(long bytes)
    {
        Processed += bytes;
        Report();
    }

    private void Report()
    {
        var now = Environment.TickCount64;
        if (progress == null || now - _lastReport < IntervalMs)
        {
            return;
        }

        _lastReport = now;
        progress.Report(new OperationProgress(Processed, total, _current));
    }
}
