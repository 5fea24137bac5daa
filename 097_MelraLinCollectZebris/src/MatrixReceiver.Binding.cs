using Easy2AcquireCom;

namespace MelraLin.Collect.Zebris;

internal sealed partial class MatrixReceiver
{
    #region Methods

    /// <summary>
    /// Hooks the sender's events to this receiver's handlers and remembers the sender, so that
    /// Unbind can release it again.
    /// </summary>
    private void Bind(Sender sender)
    {
        _boundSender = sender;
        sender.OnActivate += Sender_OnActivate;
        sender.OnDeactivate += Sender_OnDeactivate;
        sender.OnDisconnect += Sender_OnDisconnect;
        sender.OnStart += Sender_OnStart;
        sender.OnStop += Sender_OnStop;
        sender.OnTransfer += Sender_OnTransfer;
    }

    /// <summary>
    /// Releases the handlers from the sender last bound; does nothing when none is bound.
    /// </summary>
    private void Unbind()
    {
        var sender = _boundSender;
        if (sender == null)
        {
            return;
        }

        _boundSender = null;
        sender.OnActivate -= Sender_OnActivate;
        sender.OnDeactivate -= Sender_OnDeactivate;
        sender.OnDisconnect -= Sender_OnDisconnect;
        sender.OnStart -= Sender_OnStart;
        sender.OnStop -= Sender_OnStop;
        sender.OnTransfer -= Sender_OnTransfer;
    }

    #endregion Methods

    #region Fields

    private Sender _boundSender;

    #endregion Fields
}
