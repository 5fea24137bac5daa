/*
 * Wraps an HSettingAction as a bindable setting that triggers an action instead of holding a
 * value. DoCommand, the Value delegate and direct calls all lead to Do, which logs failures rather
 * than throwing.
 */
using System;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;
#pragma warning disable CA1031

public sealed class HalconSettingActionVM : HalconSettingVM, ISettingExValueActionVM
{
    private readonly HSettingAction _setting;

    private System.Windows.Input.ICommand? _doCommand;

    public HalconSettingActionVM(HSettingAction setting) : base(setting)
    {
        _setting = setting;
    }

    /// <summary>
    /// Created on first access and cached, so every binding shares one command instance.
    /// </summary>
    public System.Windows.Input.ICommand DoCommand => _doCommand ??= ReactiveCommand.Create(Do);

    public Action Value
    {
        get { return Do; }
        set { }
    }

    public void Do()
    {
        try
        {
            _setting.Do();
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed");
        }
    }
}
