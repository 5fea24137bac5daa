/*
 * Funnels error text from every overload into the three-argument Show, which joins the message
 * with any exception text and opens MessageDialog's error dialog, starting a new STA thread when
 * the calling thread is not STA.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using TelnoRen.Present.Dialogs;

namespace TelnoRen.Present.Common
{
  public static class ErrorBox
  {
    [DllImport("user32")]
    public static extern int MessageBox(int hWnd, String pText, String pCaption, int uType);

    public static void Show(string message)
    {
      ErrorBox.Show("Error", message);
    }
    public static void Show(Exception e)
    {
      ErrorBox.Show("Exception", e.Message);
    }
    public static void Show(string caption, string message)
    {
      ErrorBox.Show(caption, message, null);
    }
    /// <summary>
    /// Unlike the three-argument overload, this appends the whole e.ToString(), stack trace
    /// included, then passes no exception onward.
    /// </summary>
    public static void Show(string message, Exception e)
    {
      string exMsg = string.Empty;
      if (e != null)
      {
        exMsg = "\n" + e.ToString();
      }
      ErrorBox.Show("Exception", message + exMsg);
    }
    public static void Show(string caption, string message, Exception e)
    {
      string exMsg = string.Empty;
      if (e != null)
      {
        // Only the exception's Message is appended here, on its own line.
        exMsg = "\n" + e.Message;
      }
      Action msgBox = () => MessageDialog.ShowErrorDialog(caption, message + exMsg);
      // Show the window on a separate thread
      if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
      {
        // The thread is never joined, so Show returns before the dialog closes.
        Thread t1 = new Thread(new ThreadStart(msgBox));
        t1.SetApartmentState(ApartmentState.STA);
        t1.Start();
      }
      else // single threaded apartment
      {
        msgBox();
      }
    }
  }
}
