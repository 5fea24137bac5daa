/*
 * Provides a fluent switch over the runtime type of a value. On and ReturnOn capture the value in
 * a Switch or a ReturnSwitch. Each Case tests the value with an is check, and only the first
 * matching case takes effect; after that a handled flag turns later Case calls into no-ops. Switch
 * runs actions at once as cases are chained, while ReturnSwitch only stores the chosen function
 * and runs it when Result is read.
 */
using System;

namespace MelraLin.Utils
{
    public static class TypeSwitch
    {
        public static Switch<TSource> On<TSource>(TSource value)
        {
            return new Switch<TSource>(value);
        }

        public static ReturnSwitch<TSource, TResult> ReturnOn<TSource, TResult>(TSource value)
        {
            return new ReturnSwitch<TSource, TResult>(value);
        }

        public sealed class Switch<TSource>
        {
            private readonly TSource value;
            private bool handled = false;

            internal Switch(TSource value)
            {
                this.value = value;
            }

            public Switch<TSource> Case<TTarget>(Action action) where TTarget : TSource
            {
                if (action == null)
                {
                    throw new ArgumentNullException("action");
                }

                // Wraps the parameterless action so that both overloads share the type test and
                // the handled flag below.
                return Case((TTarget _) => action());
            }

            public Switch<TSource> Case<TTarget>(Action<TTarget> action) where TTarget : TSource
            {
                if (action == null)
                {
                    throw new ArgumentNullException("action");
                }

                // A null value never matches, because is fails on null, so it falls through to
                // Default. For example, with a string value, Case<object> followed by Case<string>
                // runs only the object branch.
                if (!handled && value is TTarget)
                {
					var target = (TTarget)(object)value;
					action(target);
                    handled = true;
                }

                return this;
            }

            public void Default(Action action)
            {
                if (action == null)
                {
                    throw new ArgumentNullException("action");
                }

                Default(_ => action());
            }

            public void Default(Action<TSource> action)
            {
                if (action == null)
                {
                    throw new ArgumentNullException("action");
                }

                // Default returns nothing, so it ends a Switch chain, and its action sees the
                // value as TSource.
                if (!handled)
                {
                    action(value);
                }
            }
        }

        public sealed class ReturnSwitch<TSource, TResult>
        {
            private readonly TSource value;
            private bool handled = false;
            /// <summary>
            /// Until a case or a default replaces this, reading Result throws, which is how a
            /// switch with no match and no default reports failure.
            /// </summary>
            private Func<TResult> _resultFunc = () =>
                throw new InvalidOperationException(
                    "No cases matched and no default was specified.");

            public TResult Result
            {
                get
                {
                    return _resultFunc();
                }
            }

            internal ReturnSwitch(TSource value)
            {
                this.value = value;
            }

            public ReturnSwitch<TSource, TResult> Case<TTarget>(Func<TResult> func) where TTarget : TSource
            {
                if (func == null)
                {
                    throw new ArgumentNullException("func");
                }

                return Case((TTarget _) => func());
            }

            public ReturnSwitch<TSource, TResult> Case<TTarget>(Func<TTarget, TResult> func)
                where TTarget : TSource
            {
                if (func == null)
                {
                    throw new ArgumentNullException("func");
                }

                if (!handled && value is TTarget)
                {
                    var target = (TTarget) (object) value;
                    // The chosen function is stored, not called, so func runs each time Result is
                    // read and never runs if Result is not read.
                    _resultFunc = () => func(target);
                    handled = true;
                }

                return this;
            }

            public ReturnSwitch<TSource, TResult> Default(TResult defaultValue)
            {
                Default(() => defaultValue);
                return this;
            }

            public ReturnSwitch<TSource, TResult> Default(Func<TResult> func)
            {
                if (func == null)
                {
                    throw new ArgumentNullException("func");
                }

                Default(_ => func());
                return this;
            }

            public ReturnSwitch<TSource, TResult> Default(Func<TSource, TResult> func)
            {
                if (func == null)
                {
                    throw new ArgumentNullException("func");
                }

                if (!handled)
                {
                    // Default does not set handled, so a later Default replaces an earlier one,
                    // and a matching Case chained after Default still overrides it.
                    _resultFunc = () => func(value);
                }

                return this;
            }
        }
    }
}
