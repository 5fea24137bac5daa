/*
 * Adapts a supplied delegate into a streamer factory: the constructor rejects a null delegate, and
 * each TryCreateStreamer call passes the identifier to it and returns whatever it produces,
 * including null.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core
{
    public sealed class HardwareSystemStreamerFactoryGeneric<TId, TStreamer> : IHardwareSystemStreamerFactory<TId, TStreamer>
    {
        private readonly Func<TId, TStreamer> _createFunc;

        public HardwareSystemStreamerFactoryGeneric(Func<TId, TStreamer> createFunc)
        {
            _createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
        }

        public TStreamer TryCreateStreamer(TId identifier)
        {
            return _createFunc(identifier);
        }
    }
}
