/*
 * Joins two unit values into one display string of the form "left / right", where each side
 * appears only if it is visible. Changing LeftVisible or RightVisible also raises a change for
 * ConcatenatedLeftRight, which is rebuilt through ToString, so bindings to it refresh.
 */
using System;
using System.Text;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
	public class UnitValueLeftRightVM : ReactiveObject
	{
		public IUnitValueVM Left { get; }
		public IUnitValueVM Right { get; }

		public UnitValueLeftRightVM(IUnitValueVM left, IUnitValueVM right)
		{
			Left = left ?? throw new ArgumentNullException("left");
			Right = right;
		}

		/// <summary>
		/// Null or empty parts are dropped, and the separator appears only between two non-empty
		/// parts. For example, ("a","b") gives "a / b", ("","b") gives "b", and (null,null) gives
		/// an empty string.
		/// </summary>
		public static string ConcatenateWithSlash(string str1, string str2)
		{
			var builder = new StringBuilder();

			if (!string.IsNullOrEmpty(str1))
				builder.Append(str1);

			if (!string.IsNullOrEmpty(str2))
			{
				if (builder.Length > 0)
					builder.Append(" / ");

				builder.Append(str2);
			}

			return builder.ToString();
		}

		private static bool IsTimeUnit(IUnitValueVM unit) => unit is IUnitValueVM<TimeSpan>;

		private bool _leftVisible;

		public bool LeftVisible
		{
			get => _leftVisible;
			set
			{
				// Returning early on an unchanged value skips both the property notice and the
				// derived ConcatenatedLeftRight notice.
				if (value == _leftVisible)
					return;
				this.RaiseAndSetIfChanged(ref _leftVisible, value);
				this.RaisePropertyChanged(nameof(ConcatenatedLeftRight));
			}
		}
		private bool _rightVisible;

		public bool RightVisible
		{
			get => _rightVisible;
			set
			{
				if (value == _rightVisible)
					return;
				this.RaiseAndSetIfChanged(ref _rightVisible, value);
				this.RaisePropertyChanged(nameof(ConcatenatedLeftRight));
			}
		}

		public override string ToString()
		{
			var leftVal = Left.Value;
			// A time-valued left side is shown even when LeftVisible is false. Right may be null,
			// in which case the null-conditional makes it a dropped part.
			if (!LeftVisible && !IsTimeUnit(Left))
				leftVal = null;

			var rightVal = RightVisible ?
				Right?.Value : null;

			return ConcatenateWithSlash(leftVal, rightVal);
		}

		public string ConcatenatedLeftRight => ToString();
	}
}
