/*
 * Adapter that sends Quartz log output to the application's Collect logger. Each logger it returns
 * turns the message function into text and calls the Collect method matching the Quartz level,
 * with Trace folded into Debug.
 */
using System;
using Quartz.Logging;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.Utils
{
	public class Log4NetLogProvider : ILogProvider
	{
		public Logger GetLogger(string name)
		{
			return (level, func, exception, parameters) =>
			{
				// A call with no message function still returns true, so every level is reported
				// as enabled.
				if (func != null)
				{
					// The message is a composite format string only when parameters are supplied;
					// otherwise it is logged as is, so literal braces are kept.
					var text = func();
					// For example, "Job {0} fired" with the parameter "A" logs "Job A fired",
					// while a message without parameters keeps any braces it contains.
					var message = parameters == null || parameters.Length == 0 ? text : string.Format(text, parameters);
					{
						switch (level)
						{
							case LogLevel.Trace:
							case LogLevel.Debug:
								Log.Collect.Debug(exception, message);
								break;
							case LogLevel.Info:
								Log.Collect.Info(exception, message);
								break;
							case LogLevel.Warn:
								Log.Collect.Warn(exception, message);
								break;
							case LogLevel.Error:
								Log.Collect.Error(exception, message);
								break;
							case LogLevel.Fatal:
								Log.Collect.Fatal(exception, message);
								break;
							default:
								// A level outside the known set throws instead of being logged.
								throw new ArgumentOutOfRangeException(nameof(level), level, null);
						}

						return true;
					}
				}

				return true;
			};
		}

		public IDisposable OpenMappedContext(string key, string value)
		{
			throw new NotImplementedException();
		}

		public IDisposable OpenNestedContext(string message)
		{
			throw new NotImplementedException();
		}

		public IDisposable OpenMappedContext(string key, object value, bool destructure = false)
		{
			throw new NotImplementedException();
		}
	}
}
