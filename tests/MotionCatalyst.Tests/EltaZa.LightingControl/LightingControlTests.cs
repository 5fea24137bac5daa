using EltaZa.LightingControl;
using Xunit;

namespace MotionCatalyst.Tests.EltaZaLightingControl
{
    // LightingControl builds and opens a real SerialPort inside every command and has no seam
    // for a test double (and a Linux pseudo-terminal refuses the DTR line it sets), so these
    // tests cover the rules that run without a port: argument checks, and how a send that
    // cannot reach a port is reported.
    public class LightingControlTests
    {
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void Connect_rejects_an_empty_port_name(string portName)
        {
            var control = new LightingControl();
            Assert.Throws<ArgumentException>(() => control.Connect(portName));
            Assert.Null(control.ComPort);
        }

        [Fact]
        public void An_unknown_transition_throws_before_anything_is_sent()
        {
            var control = new LightingControl();
            var errors = new List<LightingControlErrorEventArgs>();
            control.Error += (s, e) => errors.Add(e);

            Assert.Throws<NotImplementedException>(() => control.LightsOn((LightingTransition)7));
            Assert.Throws<NotImplementedException>(() => control.LightsOff((LightingTransition)7));
            Assert.Empty(errors);
        }

        // A send that cannot reach a port reports the error through the Error event, not by
        // throwing, and raises no trigger change.
        [Fact]
        public void A_failed_send_raises_an_error_and_returns_false()
        {
            var control = new LightingControl();
            var errors = new List<LightingControlErrorEventArgs>();
            var triggers = new List<TriggerEnabledChangedEventArgs>();
            control.Error += (s, e) => errors.Add(e);
            control.TriggerEnabledChanged += (s, e) => triggers.Add(e);

            Assert.False(control.ToggleTrigger1(true));

            var error = Assert.Single(errors);
            Assert.True(error.IsError);
            Assert.Null(error.PortName);
            Assert.Contains("not connected", error.ErrorMessage);
            Assert.NotNull(error.Exception);
            Assert.Empty(triggers);
            Assert.False(control.IsConnected);
        }

        [Fact]
        public void A_throwing_error_handler_does_not_break_a_send()
        {
            var control = new LightingControl();
            control.Error += (s, e) => throw new InvalidOperationException("handler");

            Assert.False(control.LightsDimToPercentage(50));
        }
    }
}
