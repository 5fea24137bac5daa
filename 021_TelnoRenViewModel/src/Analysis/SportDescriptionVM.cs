/*
 * Wraps a SportDescription for the view, exposing its Description and Sport, a command that raises
 * SelectItemRequested with this view model as the argument, and equality and hashing based only on
 * the wrapped SportDescription, so two view models built from equal descriptions compare as equal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using TelnoRen.Utilities.Events;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

public sealed class SportDescriptionVM : ReactiveObject, ISportDescriptionVM
{
	private readonly SportDescription _sportDescription;
	private ICommand? _selectItemCommand;

	public SportDescriptionVM(SportDescription sportDescription)
	{
		_sportDescription = sportDescription;
	}

	public string? Description => _sportDescription.Description;

	public SportEnum Sport => _sportDescription.Sport;

	public event Action<ISportDescriptionVM>? SelectItemRequested;

	public ICommand SelectItemCommand
	{
		// Created on first access and then cached, so every later get returns the same command
		// instance; the command's parameter is ignored and the event always receives this
		// instance.
		get { return _selectItemCommand ?? (_selectItemCommand = ReactiveCommand.Create<ISportDescriptionVM>(_ => { SelectItemRequested?.Invoke(this); })); }
	}

	public SportDescription SportDescription => _sportDescription;

	public void ResetSelectItemRequested()
	{
		this.ResetEvent(ref SelectItemRequested);
	}

	public static bool operator ==(SportDescriptionVM? left, SportDescriptionVM? right)
	{
		// The static object.Equals returns true when both are null and false when only one is;
		// otherwise it calls left.Equals(object), which also checks the exact runtime type.
		return Equals(left, right);
	}

	public static bool operator !=(SportDescriptionVM? left, SportDescriptionVM? right)
	{
		return !Equals(left, right);
	}

	public bool Equals([AllowNull] ISportDescriptionVM other)
	{
		if (other is null)
			return false;

		if (ReferenceEquals(this, other))
			return true;

		// Unlike Equals(object), this overload accepts any ISportDescriptionVM implementation and
		// compares only the wrapped descriptions.
		return Equals(SportDescription, other.SportDescription);
	}

	public override bool Equals(object? obj)
	{
		if (obj is null)
			return false;

		if (ReferenceEquals(this, obj))
			return true;

		if (obj.GetType() != GetType())
			return false;

		return Equals((SportDescriptionVM)obj);
	}

	public override int GetHashCode()
	{
		return _sportDescription != null!
			? _sportDescription.GetHashCode()
			: 0;
	}
}
