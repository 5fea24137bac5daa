/*
 * Backs a license-entry dialog whose key can be typed, pasted from the clipboard, or read from a
 * file whose path comes from the host through the ShowSelectLicenseFilePicker event. Every change
 * to LicenseKey raises LicenseKeyChanged, and WPF validation goes through the IDataErrorInfo
 * indexer, which calls LicenseKeyPerhapsValid. That check rejects empty keys, keys with line
 * breaks and keys that do not match the hex-group pattern, and then tries a real decode. The OK
 * command raises OkButtonClicked and then clears both the key and the validity flag.
 */
using MelraLin.WPF.VM;
using Microsoft.Win32;
using TelnoRen.Licensing.Core;
using TelnoRen.Licensing.Core.Infralution;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Licensing;

public sealed partial class LicenseDialogNewScreenVM : ViewModelBase, ILicenseDialogNewScreenVM, IDataErrorInfo
{
    private bool _isLicenseValid;
    private string? _licenseKey;
    private ICommand? _loadFromFileCommand;
    private ICommand? _okButtonCommand;
    private ICommand? _pasteFromClipboardCommand;
    private static Regex? _keyValidationRegex;

    /// <summary>
    /// The checks run cheapest first: empty, line breaks, regex on the trimmed key, then a full
    /// decode. Any decode exception is reported with the same message as a regex failure. For
    /// example, "AB12-cd34" passes the regex, but "AB12-cd3" fails because every group needs
    /// exactly four hex digits.
    /// </summary>
    public static bool LicenseKeyPerhapsValid(string key, out string? errMsg)
    {
        if (string.IsNullOrEmpty(key))
        {
            errMsg = "Empty key";
            return false;
        }
        // This runs before Trim, so a key with a trailing newline is rejected rather than having
        // the newline trimmed away.
        if (key.Contains('\r') || key.Contains('\n'))
        {
            errMsg = "Line breaks are not allowed";
            return false;
        }
        key = key.Trim();
        if (!KeyValidationRegex.IsMatch(key))
        {
            errMsg = "Invalid key format\nHint: are you sure the license key was copied correctly?";
            return false;
        }

        try
        {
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

    public bool IsLicenseValid
    {
        get => _isLicenseValid;
        set => SetValue(ref _isLicenseValid, value, false);
    }

    public ICommand PasteFromClipboardCommand => _pasteFromClipboardCommand ?? (_pasteFromClipboardCommand = new DelegateCommand(PasteFromClipboard));

    /// <summary>
    /// Nothing happens if no picker handler is attached, the returned path is empty, or the file
    /// does not exist. The whole file text becomes the key, so a file ending in a newline fails the
    /// line-break check.
    /// </summary>
    public ICommand LoadFromFileCommand => _loadFromFileCommand ?? (_loadFromFileCommand = new DelegateCommand(() =>
    {
        var v = ShowSelectLicenseFilePicker?.Invoke();
        if (!string.IsNullOrEmpty(v))
        {
            FileInfo fi = new FileInfo(v);
            if (!fi.Exists) return;

            string txt = File.ReadAllText(fi.FullName);
            LicenseKey = txt;
        }
    }));


    public string? LicenseKey
    {
        get => _licenseKey;
        set
        {
            // LicenseKeyChanged fires on every assignment, including the null set by the OK
            // command.
            SetValue(ref _licenseKey, value, false);
            LicenseKeyChanged?.Invoke(value);
        }
    }

    public ICommand OKButtonCommand => _okButtonCommand ?? (_okButtonCommand = new DelegateCommand(() =>
    {
        OkButtonClicked?.Invoke();
        // Clearing happens after subscribers have handled OkButtonClicked, so they still see the
        // entered key.
        LicenseKey = null;
        IsLicenseValid = false;
    }));

    public event Action? OkButtonClicked;

    private void PasteFromClipboard()
    {
        LicenseKey = System.Windows.Clipboard.GetText();
    }

    public event Func<string>? ShowSelectLicenseFilePicker;
    public event Action<string>? LicenseKeyChanged;

    public string this[string columnName]
    {
        get
        {
            switch (columnName)
            {
                case nameof(LicenseKey):
                    {
                        // A blank field shows no error. For any other key, errMsg is null when it
                        // is valid, so no error is shown.
                        if (string.IsNullOrEmpty(LicenseKey)) return string.Empty;
                        LicenseKeyPerhapsValid(LicenseKey, out string? errMsg);
                        return errMsg;
                    }
            }
            return string.Empty;
        }
    }

    public string Error => string.Empty;

    private static Regex KeyValidationRegex
    {
        get
        {
            // The generated regex is created on first use and cached in the static field.
            if (_keyValidationRegex is null) _keyValidationRegex = RegexKeyValidation();
            return _keyValidationRegex;
        }
    }

    /// <summary>
    /// Matches one or more four-digit hex groups joined by single hyphens, with no leading or
    /// trailing hyphen.
    /// </summary>
    [GeneratedRegex("^([0-9a-fA-F]{4})(-[0-9a-fA-F]{4})*$")]
    private static partial Regex RegexKeyValidation();
}
