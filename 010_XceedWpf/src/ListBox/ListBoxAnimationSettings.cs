/*
 * Holds the animation timing for a list box as WPF dependency properties: one required default
 * duration and one default easing function, plus optional per-operation overrides. Each internal
 * Get method resolves one operation's value by returning its override when set and falling back to
 * the default otherwise. Durations come back as whole milliseconds in an int, and easing functions
 * as the chosen object. Only the three scrolling kinds (page, line and thumb) have an easing
 * override; loading, adding, removing, view changing and item size changing only override the
 * duration.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Xceed.Wpf.ListBox
{
	/// <summary>
	/// Derives from DependencyObject so each setting can be set in XAML, bound or styled, and is
	/// read back through GetValue in the accessors below.
	/// </summary>
	public class ListBoxAnimationSettings : DependencyObject
	{
		/// <summary>
		/// The one non-nullable duration, registered with a 750 ms default; every duration override
		/// falls back to it.
		/// </summary>
		public static readonly DependencyProperty DefaultDurationProperty;

		/// <summary>
		/// Fallback easing for the three scrolling kinds; its default instance comes from property
		/// metadata, so every settings object that never sets its own value shares that same
		/// PowerEase object.
		/// </summary>
		public static readonly DependencyProperty DefaultEasingFunctionProperty;

		/// <summary>
		/// This and the other TimeSpan? duration properties default to null, which means "use
		/// DefaultDuration"; a non-null value replaces the default for that operation only.
		/// </summary>
		public static readonly DependencyProperty PageScrollingDurationProperty;

		/// <summary>
		/// This and the other easing overrides default to null, which means "use
		/// DefaultEasingFunction".
		/// </summary>
		public static readonly DependencyProperty PageScrollingEasingFunctionProperty;

		public static readonly DependencyProperty LineScrollingDurationProperty;

		public static readonly DependencyProperty LineScrollingEasingFunctionProperty;

		public static readonly DependencyProperty ThumbScrollingDurationProperty;

		public static readonly DependencyProperty ThumbScrollingEasingFunctionProperty;

		public static readonly DependencyProperty LoadingDurationProperty;

		public static readonly DependencyProperty AddingItemDurationProperty;

		public static readonly DependencyProperty RemovingItemDurationProperty;

		public static readonly DependencyProperty ViewChangingDurationProperty;

		public static readonly DependencyProperty ItemSizeChangingDurationProperty;

		/// <summary>
		/// Registers every property once per type. Each accessor and Get method reads through these
		/// fields, so they must be assigned here before any instance is used.
		/// </summary>
		static ListBoxAnimationSettings()
		{
			// new TimeSpan(0, 0, 0, 0, 750) is days, hours, minutes, seconds, milliseconds, giving
			// 750 ms. The change callback is attached only to this property.
			ListBoxAnimationSettings.DefaultDurationProperty = DependencyProperty.Register("DefaultDuration", typeof(TimeSpan), typeof(ListBoxAnimationSettings), new PropertyMetadata(new TimeSpan(0, 0, 0, 0, 750), new PropertyChangedCallback(ListBoxAnimationSettings.OnDefaultDurationChanged)));

			ListBoxAnimationSettings.PageScrollingDurationProperty = DependencyProperty.Register("PageScrollingDuration", typeof(TimeSpan?), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.PageScrollingEasingFunctionProperty = DependencyProperty.Register("PageScrollingEasingFunction", typeof(EasingFunctionBase), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.LineScrollingDurationProperty = DependencyProperty.Register("LineScrollingDuration", typeof(TimeSpan?), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.LineScrollingEasingFunctionProperty = DependencyProperty.Register("LineScrollingEasingFunction", typeof(EasingFunctionBase), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.ThumbScrollingDurationProperty = DependencyProperty.Register("ThumbScrollingDuration", typeof(TimeSpan?), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.ThumbScrollingEasingFunctionProperty = DependencyProperty.Register("ThumbScrollingEasingFunction", typeof(EasingFunctionBase), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.LoadingDurationProperty = DependencyProperty.Register("LoadingDuration", typeof(TimeSpan?), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.AddingItemDurationProperty = DependencyProperty.Register("AddingItemDuration", typeof(TimeSpan?), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.RemovingItemDurationProperty = DependencyProperty.Register("RemovingItemDuration", typeof(TimeSpan?), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.ViewChangingDurationProperty = DependencyProperty.Register("ViewChangingDuration", typeof(TimeSpan?), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			ListBoxAnimationSettings.ItemSizeChangingDurationProperty = DependencyProperty.Register("ItemSizeChangingDuration", typeof(TimeSpan?), typeof(ListBoxAnimationSettings), new PropertyMetadata(null));

			// Power 3 with EaseOut starts fast and slows near the end. Nothing in this type
			// rejects a null value here, so if it is set to null, any easing getter whose override
			// is also null returns null.
			ListBoxAnimationSettings.DefaultEasingFunctionProperty = DependencyProperty.Register("DefaultEasingFunction", typeof(EasingFunctionBase), typeof(ListBoxAnimationSettings), new PropertyMetadata(new PowerEase
			{
				Power = 3.0,
				EasingMode = EasingMode.EaseOut
			}));
		}

		/// <summary>
		/// Change callback for DefaultDuration: throws ArgumentNullException, naming the property,
		/// when the new value is null, and accepts every other value unchanged.
		/// </summary>
		private static void OnDefaultDurationChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue == null)
			{
				throw new ArgumentNullException("DefaultDuration");
			}
		}

		/// <summary>
		/// Not nullable, unlike the per-operation durations, because it is the last fallback for
		/// all of them. No range check is applied, so zero or negative spans are stored as given.
		/// </summary>
		public TimeSpan DefaultDuration
		{
			get
			{
				return (TimeSpan)base.GetValue(ListBoxAnimationSettings.DefaultDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.DefaultDurationProperty, value);
			}
		}

		public EasingFunctionBase DefaultEasingFunction
		{
			get
			{
				return (EasingFunctionBase)base.GetValue(ListBoxAnimationSettings.DefaultEasingFunctionProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.DefaultEasingFunctionProperty, value);
			}
		}

		/// <summary>
		/// Null means fall back to DefaultDuration in GetPageScrollingDuration. A value of
		/// TimeSpan.Zero is not null, so it overrides the default with 0 ms.
		/// </summary>
		public TimeSpan? PageScrollingDuration
		{
			get
			{
				return (TimeSpan?)base.GetValue(ListBoxAnimationSettings.PageScrollingDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.PageScrollingDurationProperty, value);
			}
		}

		public EasingFunctionBase PageScrollingEasingFunction
		{
			get
			{
				return (EasingFunctionBase)base.GetValue(ListBoxAnimationSettings.PageScrollingEasingFunctionProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.PageScrollingEasingFunctionProperty, value);
			}
		}

		public TimeSpan? LineScrollingDuration
		{
			get
			{
				return (TimeSpan?)base.GetValue(ListBoxAnimationSettings.LineScrollingDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.LineScrollingDurationProperty, value);
			}
		}

		public EasingFunctionBase LineScrollingEasingFunction
		{
			get
			{
				return (EasingFunctionBase)base.GetValue(ListBoxAnimationSettings.LineScrollingEasingFunctionProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.LineScrollingEasingFunctionProperty, value);
			}
		}

		public TimeSpan? ThumbScrollingDuration
		{
			get
			{
				return (TimeSpan?)base.GetValue(ListBoxAnimationSettings.ThumbScrollingDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.ThumbScrollingDurationProperty, value);
			}
		}

		public EasingFunctionBase ThumbScrollingEasingFunction
		{
			get
			{
				return (EasingFunctionBase)base.GetValue(ListBoxAnimationSettings.ThumbScrollingEasingFunctionProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.ThumbScrollingEasingFunctionProperty, value);
			}
		}

		public TimeSpan? LoadingDuration
		{
			get
			{
				return (TimeSpan?)base.GetValue(ListBoxAnimationSettings.LoadingDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.LoadingDurationProperty, value);
			}
		}

		public TimeSpan? AddingItemDuration
		{
			get
			{
				return (TimeSpan?)base.GetValue(ListBoxAnimationSettings.AddingItemDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.AddingItemDurationProperty, value);
			}
		}

		public TimeSpan? RemovingItemDuration
		{
			get
			{
				return (TimeSpan?)base.GetValue(ListBoxAnimationSettings.RemovingItemDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.RemovingItemDurationProperty, value);
			}
		}

		public TimeSpan? ViewChangingDuration
		{
			get
			{
				return (TimeSpan?)base.GetValue(ListBoxAnimationSettings.ViewChangingDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.ViewChangingDurationProperty, value);
			}
		}

		public TimeSpan? ItemSizeChangingDuration
		{
			get
			{
				return (TimeSpan?)base.GetValue(ListBoxAnimationSettings.ItemSizeChangingDurationProperty);
			}
			set
			{
				base.SetValue(ListBoxAnimationSettings.ItemSizeChangingDurationProperty, value);
			}
		}

		/// <summary>
		/// Resolves the line-scroll duration in milliseconds. For example, LineScrollingDuration =
		/// 200 ms gives 200; left null, it gives DefaultDuration, which is 750 with the default
		/// value.
		/// </summary>
		internal int GetLineScrollingDuration()
		{
			if (this.LineScrollingDuration != null)
			{
				// The cast truncates fractional milliseconds toward zero, so 1.9 ms becomes 1 and
				// 0.5 ms becomes 0. Only spans up to int.MaxValue milliseconds, about 24.8 days,
				// fit in the int result.
				return (int)this.LineScrollingDuration.Value.TotalMilliseconds;
			}
			return (int)this.DefaultDuration.TotalMilliseconds;
		}

		/// <summary>
		/// Same resolution as GetLineScrollingDuration, but for PageScrollingDuration.
		/// </summary>
		internal int GetPageScrollingDuration()
		{
			if (this.PageScrollingDuration != null)
			{
				return (int)this.PageScrollingDuration.Value.TotalMilliseconds;
			}
			return (int)this.DefaultDuration.TotalMilliseconds;
		}

		/// <summary>
		/// Same resolution as GetLineScrollingDuration, but for ThumbScrollingDuration.
		/// </summary>
		internal int GetThumbScrollingDuration()
		{
			if (this.ThumbScrollingDuration != null)
			{
				return (int)this.ThumbScrollingDuration.Value.TotalMilliseconds;
			}
			return (int)this.DefaultDuration.TotalMilliseconds;
		}

		/// <summary>
		/// Returns the override object itself, not a copy. When both the override and
		/// DefaultEasingFunction are null, the result is null.
		/// </summary>
		internal EasingFunctionBase GetLineScrollingEasingFunction()
		{
			if (this.LineScrollingEasingFunction != null)
			{
				return this.LineScrollingEasingFunction;
			}
			return this.DefaultEasingFunction;
		}

		/// <summary>
		/// Same fallback as GetLineScrollingEasingFunction, but for PageScrollingEasingFunction.
		/// </summary>
		internal EasingFunctionBase GetPageScrollingEasingFunction()
		{
			if (this.PageScrollingEasingFunction != null)
			{
				return this.PageScrollingEasingFunction;
			}
			return this.DefaultEasingFunction;
		}

		/// <summary>
		/// Same fallback as GetLineScrollingEasingFunction, but for ThumbScrollingEasingFunction.
		/// </summary>
		internal EasingFunctionBase GetThumbScrollingEasingFunction()
		{
			if (this.ThumbScrollingEasingFunction != null)
			{
				return this.ThumbScrollingEasingFunction;
			}
			return this.DefaultEasingFunction;
		}

		/// <summary>
		/// Duration-only setting: it has no easing override and no easing getter in this type. It
		/// uses the same override-or-default rule and millisecond truncation as the scrolling
		/// getters.
		/// </summary>
		internal int GetLoadingDuration()
		{
			if (this.LoadingDuration != null)
			{
				return (int)this.LoadingDuration.Value.TotalMilliseconds;
			}
			return (int)this.DefaultDuration.TotalMilliseconds;
		}

		/// <summary>
		/// Resolves AddingItemDuration the same way, falling back to DefaultDuration when it is
		/// null.
		/// </summary>
		internal int GetAddingItemDuration()
		{
			if (this.AddingItemDuration != null)
			{
				return (int)this.AddingItemDuration.Value.TotalMilliseconds;
			}
			return (int)this.DefaultDuration.TotalMilliseconds;
		}

		/// <summary>
		/// Resolves RemovingItemDuration the same way, so adding and removing items can be timed
		/// independently.
		/// </summary>
		internal int GetRemovingItemDuration()
		{
			if (this.RemovingItemDuration != null)
			{
				return (int)this.RemovingItemDuration.Value.TotalMilliseconds;
			}
			return (int)this.DefaultDuration.TotalMilliseconds;
		}

		/// <summary>
		/// Resolves ViewChangingDuration the same way, as truncated milliseconds or the default.
		/// </summary>
		internal int GetViewChangingDuration()
		{
			if (this.ViewChangingDuration != null)
			{
				return (int)this.ViewChangingDuration.Value.TotalMilliseconds;
			}
			return (int)this.DefaultDuration.TotalMilliseconds;
		}

		/// <summary>
		/// Resolves ItemSizeChangingDuration the same way. With nothing set, it returns 750 like
		/// every other duration getter.
		/// </summary>
		internal int GetItemSizeChangingDuration()
		{
			if (this.ItemSizeChangingDuration != null)
			{
				return (int)this.ItemSizeChangingDuration.Value.TotalMilliseconds;
			}
			return (int)this.DefaultDuration.TotalMilliseconds;
		}
	}
}
