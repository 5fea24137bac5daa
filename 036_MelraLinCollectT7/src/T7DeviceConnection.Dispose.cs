namespace MelraLin.Collect.T7;

internal sealed partial class T7DeviceConnection
{
   private bool _isDisposed;

   /// <summary>
   /// Releases this connection's share of the device handle; the handle itself is closed when the
   /// last share is released.
   /// </summary>
   private void Dispose(bool disposing)
   {
      if (_isDisposed)
      {
         return;
      }

      _isDisposed = true;
      if (disposing)
      {
         _connection.Dispose();
      }
   }
}
