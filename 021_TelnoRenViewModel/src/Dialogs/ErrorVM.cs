/*
 * Holds the header and message text of an error dialog for binding; both come from the
 * constructor, and either can be replaced later with a change notification.
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using TelnoRen.Common;
using TelnoRen.Model.State;
using TelnoRen.Common.Commands;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Dialogs
{
    public class ErrorVM : ViewModelBase, IErrorVM
    {
        private MessageBoxButton _buttons;
        private string _header;
        private MessageBoxResult _result;
        private string _text;

        /// <summary>
        /// Writes the fields directly, so no change notification is raised for the initial header
        /// and text.
        /// </summary>
        public ErrorVM(string header, string text)
        {
            _header = header;
            _text = text;
        }

        public string Header
        {
            get { return _header; }
            set { SetValue(ref _header, value); }
        }

        public string Text
        {
            get { return _text; }
            set { SetValue(ref _text, value); }
        }
    }
}
