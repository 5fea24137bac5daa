/*
 * Plays a supplied list of takes in order, one at a time. The public method awaits a private
 * per-take routine for each id, which opens the take on viewport A, turns looping off, starts
 * playback and waits until IsPlaying reports false, so takes never overlap.
 */
using System.Reactive.Linq;
using System.Threading.Tasks;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel
{

    public class GrandCollectionTestInProcess
    {
        private readonly int[] _takeIdsToPlay;

        public GrandCollectionTestInProcess(int[] takeIdsToPlay)
        {
            _takeIdsToPlay = takeIdsToPlay;
        }

        public async Task<bool> TestTakePlaybackAsync(IWorkModel workModel, IPlaybackVM playback)
        {
            // A null list plays nothing and yields false; an empty list also plays nothing but
            // yields true.
            if (_takeIdsToPlay != null) {
                foreach (var takeId in _takeIdsToPlay) {
                    await TestTakePlaybackAsync(workModel, playback, takeId);
                }
                return true;
            }

            return false;
        }

        private async Task TestTakePlaybackAsync(IWorkModel workModel, IPlaybackVM playback, int takeId)
        {
            // Load take for playback.
            await 
                workModel.OpenTakeAsync(ViewPort.A, takeId, false);

            // Make sure the playback isn't looping.
            playback.LoopPlayback = false;

            // Start playback.
            playback.TogglePlayCommand.Execute(null);

            // Wait till it stops.
            await playback.IsPlaying.FirstAsync(isPlaying => !isPlaying);
        }
    }
}
