using System;
using System.Linq;
using System.Reactive;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using MotionCatalyst.Logging;
using ReactiveUI;
using System.ComponentModel;
using TelnoRen.Licensing.Core.Infralution;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Licensing;

/// <summary>
/// Handles screen for displaying license dialog screen, which enables the user to paste in and apply a license key to enable features
/// </summary>
public sealed partial class LicenseDialogNewScreenVM : ReactiveObject, ILicenseDialogNewScreenVM, IDataErrorInfo
{
    /// <summary>
    /// Observable result if the specified license can be used
    /// </summary>
    private bool _isLicenseValid = false;

    /// <summary>
    /// Field backing <see cref="LicenseKey"/>
    /// </summary>
    private string _licenseKey;

    /// <summary>Set when the last load action failed, cleared when the key changes</summary>
    private string _inputError;

    private ICommand _loadFromFileCommand;
    private ICommand _okButtonCommand;
    private ICommand _pasteFromClipboardCommand;

    /// <summary>
    /// Anything bigger than this is not a license, and reading without a bound happily takes
    /// a gigabyte string to reject it
    /// </summary>
    internal const long MaxLicenseFileBytes = 64 * 1024;

    private static Regex _keyValidationRegex;

    /// <summary>
    /// Validates the license key html-form data
    /// </summary>
    /// <param name="key">The html-form key data</param>
    public static bool LicenseKeyPerhapsValid(string key, out string errMsg)
    {
        if (string.IsNullOrEmpty(key))
        {
            errMsg = "Empty key";
            return false;
        }

        // This is a single line input, not a text area
        if (key.Contains('\r') || key.Contains('\n'))
        {
            errMsg = "Line breaks are not allowed";
            return false;
        }

        key = key.Trim();

        // The key must be groups of four hex digits joined by single dashes, e.g. "1A2B-3C4D". An
        // empty or whitespace-only string after trimming fails.
        if (!KeyValidationRegex.IsMatch(key))
        {
           errMsg = "Invalid key format\nHint: are you sure the license key was copied correctly?";
           return false;
        }

        try
        {
            // The decoded result is discarded. Any exception while decoding counts as a format
            // error.
            LicenseUtilities.DecodeFromText(key);
            errMsg = null;
            return true;
        }
        catch
        {
            errMsg = "Invalid key format\nHint: are you sure the license key was copied correctly?";
            return false;
        }
    }

    /// <summary>
    /// Result if the specified license can be used
    /// </summary>
    public bool IsLicenseValid
    {
        get => _isLicenseValid;
        set => this.RaiseAndSetIfChanged(ref _isLicenseValid, value);
    }

    /// <summary>
    /// Key pasted into the application
    /// </summary>
    public ICommand PasteFromClipboardCommand => _pasteFromClipboardCommand ??= ReactiveCommand.Create(PasteFromClipboard);

    /// <summary>
    /// Load a license key from a file the user selected, for machines with no access to the activation site
    /// </summary>
    public ICommand LoadFromFileCommand => _loadFromFileCommand ??= ReactiveCommand.Create(LoadFromFile);

    /// <summary>
    /// Text input
    /// </summary>
    public string LicenseKey
    {
        get => _licenseKey;
        set
        {
            // Typing clears a stale load error. Raising the property means the key is revalidated
            // even when the set does not change the value and would otherwise not be raised
            if (_inputError != null)
            {
                _inputError = null;
                if (value == _licenseKey)
                {
                    this.RaisePropertyChanged();
                }
            }
            this.RaiseAndSetIfChanged(ref _licenseKey, value);
            // Raised on every set, including unchanged values and null.
            LicenseKeyChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// Raised when the OK button is pressed
    /// </summary>
    public event Action OkButtonClicked;

    /// <summary>
    /// Ok button pressed, validate license
    /// </summary>
    public ICommand OKButtonCommand
        => _okButtonCommand ??= ReactiveCommand.Create(() =>
        {
            OkButtonClicked?.Invoke();
            // Cleared after handlers run, so OkButtonClicked handlers still see the entered key.
            LicenseKey = null;
            IsLicenseValid = false;
        });

    private void PasteFromClipboard()
    {
        string text;
        try
        {
            // Clipboard.GetText needs an STA thread and returns an empty string when the clipboard
            // holds no text.
            text = Clipboard.GetText();
        }
        catch (System.Runtime.InteropServices.ExternalException e)
        {
            // Another application holds the clipboard open and lost the race. Not fatal
            Log.Licensing.Warn(e, "Could not read the clipboard");
            ShowInputError("Could not read the clipboard, try again");
            return;
        }

        LicenseKey = text;
    }

    private void LoadFromFile()
    {
        var path = ShowSelectLicenseFilePicker?.Invoke();
        // Cancelling the picker, or having no handler attached, leaves the current key untouched.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        string text;
        try
        {
            // Bounded read and share read, so a huge file cannot exhaust memory and a file
            // another process reads at the same time can still be opened
            using var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            // Length is in bytes, so the 64 KiB cap is checked before any decoding.
            if (fs.Length > MaxLicenseFileBytes)
            {
                Log.Licensing.Warn($"License file is {fs.Length} bytes, more than the {MaxLicenseFileBytes} byte limit");
                ShowInputError("The file is too large to be a license file");
                return;
            }

            using var reader = new System.IO.StreamReader(fs);
            // Read as is, validation trims what it keeps
            text = reader.ReadToEnd();
        }
        catch (Exception e) when (e is System.IO.IOException or UnauthorizedAccessException or NotSupportedException or ArgumentException)
        {
            Log.Licensing.Warn(e, "Could not read the license file");
            ShowInputError("Could not read the file\n" + e.Message);
            return;
        }

        LicenseKey = text;
    }

    private void ShowInputError(string message)
    {
        // Clear first, a failed load must not leave a key the user did not intend to accept
        // sitting selected and ready to Enter past. The message goes through IDataErrorInfo
        LicenseKey = null;
        // Set after the key is cleared, because the LicenseKey setter wipes _inputError.
        _inputError = message;
        this.RaisePropertyChanged(nameof(LicenseKey));
    }

    /// <summary>
    /// Raised to show the operating system file dialog, the view model has no dependency on WPF.
    /// Returns the chosen path, or null when cancelled
    /// </summary>
    public event Func<string> ShowSelectLicenseFilePicker;

    /// <summary>
    /// Callback for when license key text box has text change
    /// </summary>
    public event Action<string> LicenseKeyChanged;

    /// <inheritdoc />
    public string this[string columnName]
    {
        get
        {
            if (columnName == nameof(LicenseKey))
            {
                // A load failure wins over the generic format message, and names what actually went
                // wrong (unreadable, too large, not a licence)
                if (_inputError != null)
                {
                    return _inputError;
                }
                // An empty box shows no error, so the field is not flagged before the user has
                // typed anything.
                if (string.IsNullOrEmpty(LicenseKey))
                {
                    return string.Empty;
                }
                // Returns null when the key is valid, which IDataErrorInfo treats as no error.
                LicenseKeyPerhapsValid(LicenseKey, out string errorMessage);
                return errorMessage;
            }

            return string.Empty;
        }
    }

    /// <inheritdoc />
    public string Error => string.Empty;

    /// <summary>
    /// Lazily created and cached. A concurrent first access may call the factory twice, and either
    /// instance works.
    /// </summary>
    private static Regex KeyValidationRegex
        => _keyValidationRegex ??= RegexKeyValidation();

    [GeneratedRegex(@"^([0-9a-fA-F]{4})(-[0-9a-fA-F]{4})*$")]
    private static partial Regex RegexKeyValidation();
}
