/*
 * Holds a factory delegate for Autofac lifetime scopes, rejecting null, and hands the same
 * delegate back through Ctx.
 */
using System;
using Autofac;

namespace TelnoRen.ViewModel.Analysis;

public sealed class ViewModelLifeTimeScope
{
	private readonly Func<ILifetimeScope> _ctx;

	public ViewModelLifeTimeScope(Func<ILifetimeScope> ctx)
	{
		_ctx = ctx ?? throw new ArgumentNullException(nameof(ctx));
	}

	public Func<ILifetimeScope> Ctx => _ctx;
}
