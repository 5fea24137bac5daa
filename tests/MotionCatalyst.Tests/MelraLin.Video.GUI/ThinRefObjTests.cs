using System;
using MelraLin.Video.GUI.WPF;
using Xunit;

namespace MotionCatalyst.Tests.VideoGUI
{
    // ThinRefObj<T> counts references to a disposable without WPF: the owner holds the first count, each Use adds one,
    // and the value is disposed once, on the last release.
    public class ThinRefObjTests
    {
        private sealed class Counted : IDisposable
        {
            public int DisposeCount { get; private set; }

            public void Dispose() => DisposeCount++;
        }

        [Fact]
        public void Value_is_disposed_once_after_the_owner_and_every_use_have_released_it()
        {
            var value = new Counted();
            var owner = new ThinRefObj<Counted>(value);
            var first = owner.Use();
            var second = owner.Use();

            owner.Dispose();
            owner.Dispose();
            first.Dispose();
            first.Dispose();
            Assert.Equal(0, value.DisposeCount);

            second.Dispose();
            Assert.Equal(1, value.DisposeCount);
        }

        [Fact]
        public void Use_after_the_last_release_hands_out_nothing_and_never_disposes_again()
        {
            var value = new Counted();
            var owner = new ThinRefObj<Counted>(value);
            owner.Dispose();
            Assert.Equal(1, value.DisposeCount);

            var late = owner.Use();
            Assert.Null(late.Value);
            late.Dispose();
            Assert.Equal(1, value.DisposeCount);
        }
    }
}
