using System.Windows;

namespace Xceed.Wpf.ListBox
{
  /// <summary>
  /// Animates a double dependency property of TargetObject from From to To.
  /// </summary>
  internal class MutableDoubleAnimation : MutableAnimation
  {
    internal double? From { get; set; }
    internal double? To { get; set; }

    internal DependencyObject TargetObject { get; set; }
    internal DependencyProperty TargetProperty { get; set; }

    protected override void Apply( double progress )
    {
      if( ( this.TargetObject == null ) || ( this.TargetProperty == null ) || !this.To.HasValue )
        return;

      double from = this.From ?? ( double )this.TargetObject.GetValue( this.TargetProperty );

      this.TargetObject.SetValue( this.TargetProperty, from + ( ( this.To.Value - from ) * progress ) );
    }
  }
}
