using System.Reactive.Linq;
using System.Threading.Tasks;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Model
{
    public sealed class GrandCollectionTestInProcess
    {
        private readonly int[]? _takeIdsToPlay;

        public GrandCollectionTestInProcess( int[]? takeIdsToPlay)
        {
            _takeIdsToPlay = takeIdsToPlay;
        }

        /// <summary>
        /// Takes are played one at a time in array order. An empty array still returns true, while
        /// null returns false so the caller goes on normally.
        /// </summary>
        public async Task<bool> TestTakePlaybackAsync(IWorkModel workModel, IPlaybackVM playback)
        {
            // Check if any args were specified to test playback.  This is a one-time test that plays back specified takes then returns true to the model
            //  signifying no further processing is required.
            if (_takeIdsToPlay is not null)
            {
                foreach (var takeId in _takeIdsToPlay)
                {
                    await TestTakePlaybackAsync(workModel, playback, takeId);
                }

                return true;
            }

            return false;
        }

        private async Task TestTakePlaybackAsync(IWorkModel workModel, IPlaybackVM playback, int takeId)
        {
            // The false argument and the first viewport are passed the same way for every take.
            await workModel.OpenTakeAsync(TelnoRen.Model.Interfaces.ViewPort.A, takeId, false);

            playback.LoopPlayback = false;
            playback.TogglePlayCommand.Execute(null);

            // Waits for the first false from IsPlaying, so the next take opens only once this one
            // has stopped; with looping on it would never stop.
            await playback.IsPlaying.FirstAsync(isPlaying => !isPlaying);
        }
    }
}
