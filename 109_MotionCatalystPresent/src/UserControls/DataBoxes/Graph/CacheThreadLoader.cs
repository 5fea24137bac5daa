using MotionCatalyst.Logging;
using MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph
{
    /// <summary>
    /// Builds the frame cache of a visual host for one render parameter (its render size) on a worker thread and
    /// keeps it until Reset or a Get with another parameter. Get never waits: it returns the cache built for that
    /// parameter, or null while it is loading (or when the factory made none). The renderer is created on the calling
    /// thread (it reads the host's properties), the cache from it on the worker thread, which with preGenerate also
    /// renders every frame ahead. isLoadingChanged is called from the worker thread when loading ends, from the caller's
    /// thread when it starts; a load made stale by Reset or another parameter is cancelled and its result dropped.
    /// </summary>
    public sealed class CacheThreadLoader<TCache, TRenderer, TRenderParam, TArt, TFrameData, TInterframeData>
        where TCache : GenericDrawingGroupFramesCacheEngine<TFrameData, TInterframeData, TArt, TRenderParam>
    {
        private readonly Func<TRenderParam, TRenderer> _createRenderer;
        private readonly Func<TRenderer, TRenderParam, CancellationToken, TCache> _createCache;
        private readonly Action<bool> _isLoadingChanged;
        private readonly object _lock = new object();

        private TCache _cache;
        private TRenderParam _cacheParam;
        private bool _hasCache;

        private bool _isLoading;
        private TRenderParam _loadingParam;
        private CancellationTokenSource _loadingCts;
        private Action _onLoaded;

        public CacheThreadLoader(Func<TRenderParam, TRenderer> createRenderer,
            Func<TRenderer, TRenderParam, CancellationToken, TCache> createCache,
            Action<bool> isLoadingChanged)
        {
            _createRenderer = createRenderer ?? throw new ArgumentNullException(nameof(createRenderer));
            _createCache = createCache ?? throw new ArgumentNullException(nameof(createCache));
            _isLoadingChanged = isLoadingChanged;
        }

        /// <summary>The cache for renderParam, or null while it loads; onLoaded runs (worker thread) once it is built.</summary>
        public TCache Get(TRenderParam renderParam, Action onLoaded) => Get(renderParam, false, onLoaded);

        /// <summary>The cache for renderParam, or null while it loads; preGenerate renders all frames while loading.</summary>
        public TCache Get(TRenderParam renderParam, bool preGenerate) => Get(renderParam, preGenerate, null);

        /// <summary>Drops the cache and cancels a load in progress; the next Get builds a new one.</summary>
        public void Reset() => Reset(false);

        /// <summary>
        /// Drops the cache and cancels a load in progress. preGenerate is the caller's cache mode; the next Get passes
        /// it again, which decides whether the frames are rendered ahead.
        /// </summary>
        public void Reset(bool preGenerate)
        {
            bool wasLoading;
            lock (_lock)
            {
                wasLoading = _isLoading;
                CancelLoading();
                _cache = null;
                _cacheParam = default;
                _hasCache = false;
            }
            if (wasLoading)
                _isLoadingChanged?.Invoke(false);
        }

        private TCache Get(TRenderParam renderParam, bool preGenerate, Action onLoaded)
        {
            CancellationToken token;
            lock (_lock)
            {
                if (_hasCache && EqualityComparer<TRenderParam>.Default.Equals(_cacheParam, renderParam))
                    return _cache;

                if (_isLoading && EqualityComparer<TRenderParam>.Default.Equals(_loadingParam, renderParam))
                {
                    if (onLoaded != null)
                        _onLoaded += onLoaded;
                    return null;
                }

                CancelLoading();
                _cache = null;
                _hasCache = false;
                _isLoading = true;
                _loadingParam = renderParam;
                _loadingCts = new CancellationTokenSource();
                _onLoaded = onLoaded;
                token = _loadingCts.Token;
            }

            _isLoadingChanged?.Invoke(true);
            TRenderer renderer;
            try
            {
                renderer = _createRenderer(renderParam);
            }
            catch (Exception e)
            {
                Log.Present.Error(e);
                Finish(token, renderParam, null);
                return null;
            }
            Task.Run(() => Load(renderer, renderParam, preGenerate, token), token);
            return null;
        }

        private void Load(TRenderer renderer, TRenderParam renderParam, bool preGenerate, CancellationToken token)
        {
            TCache cache = null;
            try
            {
                cache = _createCache(renderer, renderParam, token);
                if (preGenerate && cache != null)
                    cache.Pregenerate(renderParam, token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return;
            }
            catch (Exception e)
            {
                Log.Present.Error(e);
                cache = null;
            }
            Finish(token, renderParam, cache);
        }

        /// <summary>Keeps the result unless the load was cancelled meanwhile.</summary>
        private void Finish(CancellationToken token, TRenderParam renderParam, TCache cache)
        {
            Action onLoaded;
            lock (_lock)
            {
                if (token.IsCancellationRequested)
                    return;
                _cache = cache;
                _cacheParam = renderParam;
                _hasCache = true;
                _isLoading = false;
                _loadingCts?.Dispose();
                _loadingCts = null;
                onLoaded = _onLoaded;
                _onLoaded = null;
            }
            _isLoadingChanged?.Invoke(false);
            onLoaded?.Invoke();
        }

        private void CancelLoading()
        {
            _loadingCts?.Cancel();
            _loadingCts?.Dispose();
            _loadingCts = null;
            _isLoading = false;
            _onLoaded = null;
        }
    }
}
