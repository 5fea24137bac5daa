/*
 * Pairs each sport value with a display text and keeps a fixed list of these pairs in Sports,
 * whose order is the UI order. Instances are created only inside this class, as the entries of
 * that list. Two instances count as equal when their Sport matches, whatever their text. The hash
 * code and both operators follow that same rule, so the type behaves consistently as a key in
 * hashed collections.
 */
using System;
using System.Collections.Generic;
using MelraLin.DomainModel.Core;

namespace TelnoRen.Common
{
	public class SportDescription : IEquatable<SportDescription>
	{
		/// <summary>
		/// Private, so no code outside this class can create an instance; the shown instances are
		/// the entries of Sports.
		/// </summary>
		private SportDescription(SportEnum sport, string description)
		{
			Sport = sport;
			Description = description;
		}

		public string Description { get; }

		public SportEnum Sport { get; }

		/// <summary>
		/// Compares by Sport alone and ignores Description, so two instances for Golf with
		/// different texts are equal. Null is never equal.
		/// </summary>
		public bool Equals(SportDescription other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return Sport == other.Sport;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requires the exact same runtime type, so an object of any other type, even one
			// derived from this class, is unequal before Sport is compared.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((SportDescription)obj);
		}

		/// <summary>
		/// Uses the enum's integer value, so objects that Equals treats as equal (same Sport)
		/// always get the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)Sport;
		}

		/// <summary>
		/// With two arguments, Equals here is the static object.Equals. It returns true for the
		/// same reference or two nulls, false if only one side is null, and otherwise calls
		/// left.Equals(object), which ends at the Sport comparison.
		/// </summary>
		public static bool operator ==(SportDescription left, SportDescription right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(SportDescription left, SportDescription right)
		{
			return !Equals(left, right);
		}

		/// <summary>
		/// Joins the enum name and the text, so the first entry of Sports gives "None - Other".
		/// </summary>
		public override string ToString()
		{
			return $"{Sport} - {Description}";
		}

		// IMPORTANT: Sport Natural Ordering is the UI order (DO NOT REMOVE THE COMMENT LINES UNTIL THE NEXT IMPORTANT COMMENT)
		public static readonly List<SportDescription> Sports = new List<SportDescription>
		{
			new SportDescription(
				SportEnum.None,
				"Other"),
			new SportDescription(
				SportEnum.Golf,
				"Golf"),
			new SportDescription(
				SportEnum.AmericanFootball,
				"American football"),
			new SportDescription(
				SportEnum.Archery,
				"Archery"),
			new SportDescription(
				SportEnum.Badminton,
				"Badminton"),
			new SportDescription(
				SportEnum.Baseball,
				"Baseball"),
			new SportDescription(
				SportEnum.Basketball,
				"Basketball"),
			new SportDescription(
				SportEnum.Bowling,
				"Bowling"),
			new SportDescription(
				SportEnum.Cheerleading,
				"Cheerleading"),
			new SportDescription(
				SportEnum.Cricket,
				"Cricket"),
			new SportDescription(
				SportEnum.Crossfit,
				"Crossfit"),
			new SportDescription(
				SportEnum.Cycling,
				"Cycling"),
			new SportDescription(
				SportEnum.DanceArtPerforming,
				"Dance and performance arts"),
			new SportDescription(
				SportEnum.Dart,
				"Dart"),
			new SportDescription(
				SportEnum.DiscusThrow,
				"Discus throw"),
			new SportDescription(
				SportEnum.Diving,
				"Diving"),
			new SportDescription(
				SportEnum.FigureSkating,
				"Figure skating"),
			new SportDescription(
				SportEnum.Football,
				"Fotball"),
			new SportDescription(
				SportEnum.Gymnastics,
				"Gymnastics"),
			new SportDescription(
				SportEnum.HammerThrow,
				"Hammer throw"),
			new SportDescription(
				SportEnum.HighJump,
				"High jump"),
			new SportDescription(
				SportEnum.IceHockey,
				"Ice hockey"),
			new SportDescription(
				SportEnum.Hurdles,
				"Hurdles"),
			new SportDescription(
				SportEnum.Javelin,
				"Javeling"),
			new SportDescription(
				SportEnum.Lacrosse,
				"Lacrosse"),
			new SportDescription(
				SportEnum.LongJump,
				"Long jump"),
			new SportDescription(
				SportEnum.Rowing,
				"Rowing"),
			new SportDescription(
				SportEnum.Rugby,
				"Rugby"),
			new SportDescription(
				SportEnum.Running,
				"Running"),
			new SportDescription(
				SportEnum.Skateboard,
				"Skateboard"),
			new SportDescription(
				SportEnum.Skiing,
				"Skiing"),
			new SportDescription(
				SportEnum.SkiJump,
				"Ski jump"),
			new SportDescription(
				SportEnum.Snowboard,
				"Snowboard"),
			new SportDescription(
				SportEnum.Softball,
				"Softball"),
			new SportDescription(
				SportEnum.Swimming,
				"Swimming"),
			new SportDescription(
				SportEnum.Tennis,
				"Tennis"),
			new SportDescription(
				SportEnum.TripleJump,
				"Triple jump"),
			new SportDescription(
				SportEnum.VerticalJump,
				"Vertical jump"),
			new SportDescription(
				SportEnum.Volleyball,
				"Volleyball"),
			new SportDescription(
				SportEnum.Weightlifting,
				"Weightlifting"),
			new SportDescription(
				SportEnum.Fitness,
				"Fitness"),
		};
		// IMPORTANT: Sport Natural Ordering is the UI order (DO NOT ADD COMMENT LINES BEFORE THIS NEXT IMPORTANT COMMENT)
	}
}
