using System;
using System.Threading;
using System.Threading.Tasks;

namespace ECOPES.Model.Utility;

/// <summary>
/// Executes an action and ignore consecutive calls of it until a period after the last call.
/// </summary>
public class DebounceHelper {
    CancellationTokenSource cancellationTokenSource = new();

    public TimeSpan delay { get; set; } = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Each call cancels the previous wait, so only the last call within delay runs. Being async
    /// void, exceptions thrown by action are raised on the caller's synchronization context, not
    /// returned.
    /// </summary>
    public async void Debounce(Action action) {
        cancellationTokenSource.Cancel();
        cancellationTokenSource.Dispose();
        cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = cancellationTokenSource.Token;

        try {
            // Wait for the delay period
            await Task.Delay(delay, cancellationToken);

            // If not cancelled, execute the action
            if (!cancellationToken.IsCancellationRequested) {
                action.Invoke();
            }
        }
        catch (TaskCanceledException) {
            // Do nothing as the task was cancelled
        }
    }
}
