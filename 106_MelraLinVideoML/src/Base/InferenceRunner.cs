namespace MelraLin.Video.ML.Base;

/// <summary>
/// Recovers from <see cref="InferenceSessionInvalidatedException"/> — the cached
/// inference session was freed before this run — by rebuilding once off
/// <paramref name="resolveSession"/> and retrying the run on the replacement.
/// The rebuild is bounded by a timeout.
/// </summary>
internal static class InferenceRunner
{
    /// <summary>
    /// How long the rebuild path is given before giving up on this run.
    /// </summary>
    internal static readonly TimeSpan DefaultRebuildTimeout = TimeSpan.FromSeconds(30);

    /// <param name="rebuildTimeout">
    /// Null means "use <see cref="DefaultRebuildTimeout"/>".
    /// </param>
    public static void RunWithSessionRebuild(
        Func<IInferenceSessionWrapper> resolveSession,
        Action<IInferenceSessionWrapper> run,
        Action<Exception> onInferenceFailed,
        string modelName,
        TimeSpan? rebuildTimeout = null)
    {
        // The first resolve runs on the caller's thread with no timeout. Only the rebuild after
        // invalidation is time-bounded.
        IInferenceSessionWrapper session = resolveSession();
        InferenceSessionInvalidatedException? invalidated = null;

        try
        {
            run(session);
            return; // Ran clean the first time — no rebuild needed.
        }
        catch (InferenceSessionInvalidatedException e)
        {
            // Fall through to the rebuild path below. This runs *outside* this
            // catch clause rather than inside it, so nothing in the rebuild
            // below can be mistaken for a failure of the original run.
            invalidated = e;
        }
        catch (Exception e)
        {
            // A real (non-invalidation) inference failure.
            onInferenceFailed(e);
            // Non-invalidation failures are reported once and then rethrown unchanged, with no
            // retry.
            throw;
        }

        TimeSpan budget = rebuildTimeout ?? DefaultRebuildTimeout;
        global::MotionCatalyst.Logging.Log.Video.Warn(
            invalidated,
            $"{modelName}: the inference session was freed before this run started. Rebuilding it and running again.");

        // There is only one rebuild attempt. A second invalidation on the replacement is not
        // retried.
        if (!TryResolveWithin(resolveSession, budget, out IInferenceSessionWrapper? resumed, out Exception? rebuildFailure))
        {
            if (rebuildFailure is null)
            {
                global::MotionCatalyst.Logging.Log.Video.Warn(
                    $"{modelName}: no replacement inference session within {budget.TotalSeconds:0.#} seconds. Giving up on this run rather than blocking the caller.");
            }
            else
            {
                global::MotionCatalyst.Logging.Log.Video.Warn(
                    rebuildFailure,
                    $"{modelName}: the replacement inference session could not be built. Giving up on this run.");
            }

            // The rebuild was triggered by an invalidated session, so report
            // that exception type.
            if (rebuildFailure is not null)
            {
                throw new InferenceSessionInvalidatedException(
                    $"{modelName}: the inference session was freed and could not be replaced " +
                    $"({rebuildFailure.GetType().Name}).",
                    rebuildFailure);
            }

            // On timeout the original invalidation is the inner exception, since no rebuild error
            // exists.
            throw new InferenceSessionInvalidatedException(
                $"{modelName}: the inference session was freed and no replacement was built " +
                $"within {budget.TotalSeconds:0.#} seconds.",
                invalidated);
        }

        try
        {
            // resumed is non-null here because TryResolveWithin returns true only after setting
            // it.
            run(resumed);
        }
        catch (Exception e)
        {
            onInferenceFailed(e);
            global::MotionCatalyst.Logging.Log.Video.Warn(
                e,
                $"{modelName}: the run on the replacement inference session failed as well. Giving up on this run.");

            // Every failure on the replacement surfaces as InferenceSessionInvalidatedException,
            // even a plain inference error, and onInferenceFailed has already been called for it.
            throw new InferenceSessionInvalidatedException(
                    $"{modelName}: the inference session was freed and the run on its replacement " +
                    $"failed ({e.GetType().Name}).",
                    e);
        }
    }

    /// <summary>
    /// Runs <paramref name="resolveSession"/> on a background task bounded by
    /// <paramref name="timeout"/>. On timeout, a continuation observes any later
    /// fault of the abandoned task. An <see cref="AggregateException"/> wrapper is
    /// unwrapped to its inner exception.
    /// </summary>
    private static bool TryResolveWithin(
        Func<IInferenceSessionWrapper> resolveSession,
        TimeSpan timeout,
        out IInferenceSessionWrapper? session,
        out Exception? rebuildFailure)
    {
        // Task.Run moves resolveSession off the caller's thread so the wait can be abandoned. On
        // timeout the resolve keeps running, and any session it later returns is not used here.
        Task<IInferenceSessionWrapper> resolveTask = Task.Run(resolveSession);

        bool completed;
        try
        {
            // Wait throws AggregateException when the task faults within the timeout.
            completed = resolveTask.Wait(timeout);
        }
        catch (AggregateException aggregate)
        {
            session = null;
            rebuildFailure = aggregate.InnerException ?? aggregate;
            return false;
        }

        if (!completed)
        {
            // Touching t.Exception marks the fault as observed, so a late failure of the abandoned
            // task does not surface as unobserved.
            _ = resolveTask.ContinueWith(
                static (Task<IInferenceSessionWrapper> t) => t.Exception,
                TaskContinuationOptions.OnlyOnFaulted);

            session = null;
            rebuildFailure = null;
            return false;
        }

        // Task has completed successfully here, so this does not block.
        session = resolveTask.GetAwaiter().GetResult();
        rebuildFailure = null;
        return true;
    }
}
