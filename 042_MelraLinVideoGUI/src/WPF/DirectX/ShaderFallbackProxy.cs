/*
 * Hosts a DirectX shader control built from a template and swaps it for a fallback element when
 * shaders are unsuitable. On first load it picks the fallback at once in design mode, on battery
 * power, or when loading the template fails with a SharpDX error. Otherwise it shows the shader
 * control. On first render it measures this process's CPU use in the background, and if the median
 * is too high or the measurement fails, it fades to the fallback and disposes the shader control.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32;
using MelraLin.Win32.Interop;
using MelraLin.WpfFramework.Helpers;
using MathNet.Numerics.Statistics;
using MotionCatalyst.Logging;
using Vostok.Sys.Metrics.PerfCounters;

namespace MelraLin.Video.GUI.WPF.DirectX;

public sealed class ShaderFallbackProxy : ContentControl
{
  /// <summary>
  /// Its loaded content must be a DxShaderControl, because the Loaded handler casts it to that
  /// type.
  /// </summary>
  public static readonly DependencyProperty ShaderTemplateProperty = For<ShaderFallbackProxy>
    .Register(v => v.ShaderTemplateControl, null);

  /// <summary>
  /// Element shown in place of the shader control once fallback mode is taken.
  /// </summary>
  public static readonly DependencyProperty FallbackProperty = For<ShaderFallbackProxy>
    .Register(v => v.FallbackControl, null);
  
  public ShaderFallbackProxy()
  {
    Focusable = false;

    Loaded += ShaderFallbackProxy_Loaded;
  }

  private DxShaderControl? _shaderControl;
  /// <summary>
  /// Set on the first render so the CPU measurement starts only once, although OnRender runs on
  /// every render pass.
  /// </summary>
  private bool _samplingCpu;

  public DataTemplate ShaderTemplateControl
  {
    get => (DataTemplate) GetValue(ShaderTemplateProperty);
    set => SetValue(ShaderTemplateProperty, value);
  }

  public FrameworkElement FallbackControl
  {
    get => (FrameworkElement) GetValue(FallbackProperty);
    set => SetValue(FallbackProperty, value);
  }

  private void ShaderFallbackProxy_Loaded(object sender, RoutedEventArgs e)
  {
    // Unsubscribes so the setup runs only on the first Loaded event, even if the element is later
    // reattached.
    Loaded -= ShaderFallbackProxy_Loaded;
    
    if (DesignerProperties.GetIsInDesignMode(this))
    {
      SwitchToFallbackMode();
      return;
    }
    
    // Requires AC power to make sense to use hardware shaders
    if (!SystemPower.ACPowerPluggedIn())
    {
      SwitchToFallbackMode();
      return;
    }
    
    try
    {
      _shaderControl = (DxShaderControl) ShaderTemplateControl.LoadContent();
    }
    catch (System.Windows.Markup.XamlParseException ex)
    {
      // Only DirectX failures that surface through XAML parsing select the fallback; any other
      // parse error is rethrown.
      if (ex.InnerException is SharpDX.SharpDXException)
      {
        SwitchToFallbackMode();
        return;
      }

      throw;
    }

    Content = _shaderControl;
  }

  protected override void OnRender(DrawingContext drawingContext)
  {
    base.OnRender(drawingContext);

    StartCpuSampling();
  }

  private void StartCpuSampling()
  {
    if (_samplingCpu)
      return;

    _samplingCpu = true;

    // The measurement task is not awaited here; its own catch blocks turn failures into fallback
    // mode.
    var a = DisableShaderForWeakMachinesAsync().GetAwaiter();
    a.OnCompleted(() => { });
  }

  private async Task DisableShaderForWeakMachinesAsync()
  {
    try
    {
      var cpuCurrentProcessSamples = new List<double>(0);

      using var currentProcess = Process.GetCurrentProcess();
      using var cpuCounterCurrentProcess = PerfMapper.FromEnglish(
        "Process", "% Processor Time", currentProcess.ProcessName);

      // Waits five seconds before the first reading, and the value of that reading is discarded.
      await Task.Delay(5.s());
      
      cpuCounterCurrentProcess.Observe(); // first sample

      var timeToMeasure = 4.s();
      var interval = 500.ms();

      // i takes the values 0, 0.5, ... 3.5, so the loop runs eight times and collects eight
      // samples about 500 ms apart.
      for (var i = 0d; i < timeToMeasure.TotalSeconds; i += interval.TotalSeconds)
      {
        await Task.Delay(500.ms());
        var value = cpuCounterCurrentProcess.Observe();

        cpuCurrentProcessSamples.Add(value);
      }

      // For example, a median of 35 across the eight samples exceeds 30, so the control fades to
      // the fallback.
      if (Statistics.Median(cpuCurrentProcessSamples) > 30d)
      {
        SwitchToFallbackMode(true);
      }
    }
    catch (ArgumentException ex)
    {
      Log.Video.Warn(ex, "ShaderFallbackProxy.DisableShaderForWeakMachinesAsync: Unable to measure performance, switching to fallback mode");
      SwitchToFallbackMode(true);
    }
    catch (Exception ex)
    {
      Log.Video.Warn(ex, "ShaderFallbackProxy.DisableShaderForWeakMachinesAsync: Unable to measure performance, switching to fallback mode");
      SwitchToFallbackMode(true);
    }
  }

  private void SwitchToFallbackMode(bool fade = false)
  {
    if (!Dispatcher.CheckAccess()) // since this is used in a Task
    {
      Dispatcher.BeginInvoke(new Action<bool>(SwitchToFallbackMode), fade);
      return;
    }
    
    if (fade)
    {
      // Waits 2 s, then fades opacity from 1 to 0 over 0.5 s; FillBehavior.Stop restores opacity
      // afterwards, so the fallback appears fully opaque.
      var fadeOut = new DoubleAnimation
      {
        From = 1.0,
        To = 0.0,
        BeginTime = 2.s(),
        Duration = new Duration(0.5.s()),
        FillBehavior = FillBehavior.Stop,
      };

      var sb = new Storyboard();
      sb.Children.Add(fadeOut);
      Storyboard.SetTarget(fadeOut, this);
      Storyboard.SetTargetProperty(fadeOut, new PropertyPath(OpacityProperty));

      // The content swap and the disposal wait until the fade ends, so the shader stays visible
      // while it fades.
      sb.Completed += (a, _) =>
      {
        Content = FallbackControl;

        if (_shaderControl != null)
        {
          _shaderControl.Dispose();
          _shaderControl = null;
        }
      };

      sb.Begin();
    }
    else
    {
      // Immediate swap with no animation, used by the load-time checks.
      Content = FallbackControl;

      if (_shaderControl != null)
      {
        _shaderControl.Dispose();
        _shaderControl = null;
      }
    }
  }
}
