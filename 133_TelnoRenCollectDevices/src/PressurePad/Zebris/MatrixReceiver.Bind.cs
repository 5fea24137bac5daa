using Easy2AcquireCom;

namespace TelnoRen.Collect.Devices.PressurePad.Zebris
{
	/// <summary>
	/// Attaches the Sender_On* handlers to the sender's events and detaches them again.
	/// </summary>
	internal partial class MatrixReceiver
	{
		private Sender _boundSender;

		/// <summary>
		/// Attaches the handlers to the given sender, after detaching them from any sender bound
		/// before, so events arrive only once and only from the current sender.
		/// </summary>
		private void Bind(Sender sender)
		{
			Unbind();
			if (sender == null)
				return;

			sender.OnActivate += Sender_OnActivate;
			sender.OnStart += Sender_OnStart;
			sender.OnTransfer += Sender_OnTransfer;
			sender.OnStop += Sender_OnStop;
			sender.OnDeactivate += Sender_OnDeactivate;
			sender.OnDisconnect += Sender_OnDisconnect;
			_boundSender = sender;
		}

		/// <summary>
		/// Detaches the handlers from the bound sender; does nothing when none is bound.
		/// </summary>
		private void Unbind()
		{
			var sender = _boundSender;
			if (sender == null)
				return;

			_boundSender = null;
			sender.OnActivate -= Sender_OnActivate;
			sender.OnStart -= Sender_OnStart;
			sender.OnTransfer -= Sender_OnTransfer;
			sender.OnStop -= Sender_OnStop;
			sender.OnDeactivate -= Sender_OnDeactivate;
			sender.OnDisconnect -= Sender_OnDisconnect;
		}
	}
}
