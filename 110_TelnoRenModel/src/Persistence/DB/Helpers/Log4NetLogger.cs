/*
 * Adapts NHibernate's IInternalLogger to a log4net ILog object that is handled only as object and
 * reached through delegates. The static constructor looks up the log4net.ILog type in the assembly
 * held by Log4NetLoggerFactory. Through DelegateHelper, it builds one delegate for each level
 * property and each logging method. These delegates are shared by all instances and take the
 * target ILog object as their first argument. Each instance wraps one such object, and every
 * logging method reads the level's enabled property before calling the matching delegate, so
 * nothing is forwarded for a disabled level.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MotionCatalyst.Logging;
using NHibernate;

namespace TelnoRen.Model.Persistence.DB.Helpers;

public sealed class Log4NetLogger : IInternalLogger {
    /// <summary>
    /// Each action takes the ILog instance first, then the method's own arguments. For example,
    /// ErrorExceptionDelegate(_logger, message, ex) forwards to the Error overload built from
    /// object and Exception.
    /// </summary>
    private static readonly Action<object, object?>               DebugDelegate;
    private static readonly Action<object, object, Exception?>    DebugExceptionDelegate;
    private static readonly Action<object, string, object[]>      DebugFormatDelegate;
    private static readonly Action<object, object>                ErrorDelegate;
    private static readonly Action<object, object, Exception>     ErrorExceptionDelegate;
    private static readonly Action<object, string, object[]>      ErrorFormatDelegate;
    private static readonly Action<object, object>                FatalDelegate;
    private static readonly Action<object, object, Exception>     FatalExceptionDelegate;
    private static readonly Action<object, object>                InfoDelegate;
    private static readonly Action<object, object, Exception?>    InfoExceptionDelegate;
    private static readonly Action<object, string, object[]>      InfoFormatDelegate;
    /// <summary>
    /// Getters for the level flags. Every level check calls the getter again, and no result is
    /// cached.
    /// </summary>
    private static readonly Func<object, bool>                    IsDebugEnabledDelegate;
    private static readonly Func<object, bool>                    IsErrorEnabledDelegate;
    private static readonly Func<object, bool>                    IsFatalEnabledDelegate;
    private static readonly Func<object, bool>                    IsInfoEnabledDelegate;
    private static readonly Func<object, bool>                    IsWarnEnabledDelegate;
    private static readonly Action<object, object>                WarnDelegate;
    private static readonly Action<object, object, Exception>     WarnExceptionDelegate;
    private static readonly Action<object, string, object[]>      WarnFormatDelegate;
    public                  bool                                  IsDebugEnabled => IsDebugEnabledDelegate(_logger);
    public                  bool                                  IsErrorEnabled => IsErrorEnabledDelegate(_logger);
    public                  bool                                  IsFatalEnabled => IsFatalEnabledDelegate(_logger);
    public                  bool                                  IsInfoEnabled  => IsInfoEnabledDelegate(_logger);
    public                  bool                                  IsWarnEnabled  => IsWarnEnabledDelegate(_logger);

    /// <summary>
    /// The constructor accepts any object and checks neither its type nor whether it is null.
    /// </summary>
    private readonly        object                         _logger;
    public Log4NetLogger(object logger) => _logger = logger;

    /// <summary>
    /// Runs once, before the type is first used. Any exception thrown here, such as the
    /// TypeLoadException below, surfaces as a TypeInitializationException, and every later use of
    /// the class fails the same way.
    /// </summary>
    static Log4NetLogger() {
        if (Log4NetLoggerFactory.Log4NetAssembly == null)
            throw new TypeLoadException("Cannot load ILog type, log4net is not found");

        // With throwOnError set to true, a missing log4net.ILog type throws instead of returning
        // null, so logType is never null below.
        var logType = Log4NetLoggerFactory.Log4NetAssembly.GetType("log4net.ILog", true);

        IsErrorEnabledDelegate = Log4NetLoggerFactory.DelegateHelper.BuildPropertyGetter<bool>(logType, "IsErrorEnabled");
        IsFatalEnabledDelegate = Log4NetLoggerFactory.DelegateHelper.BuildPropertyGetter<bool>(logType, "IsFatalEnabled");
        IsDebugEnabledDelegate = Log4NetLoggerFactory.DelegateHelper.BuildPropertyGetter<bool>(logType, "IsDebugEnabled");
        IsInfoEnabledDelegate  = Log4NetLoggerFactory.DelegateHelper.BuildPropertyGetter<bool>(logType, "IsInfoEnabled");
        IsWarnEnabledDelegate  = Log4NetLoggerFactory.DelegateHelper.BuildPropertyGetter<bool>(logType, "IsWarnEnabled");


        ErrorDelegate          = Log4NetLoggerFactory.DelegateHelper.BuildAction<object>(logType, "Error");
        // Uses the same method name as the line above. The generic arguments are what set the two
        // delegates apart, matching the parameter lists of the two overloads.
        ErrorExceptionDelegate = Log4NetLoggerFactory.DelegateHelper.BuildAction<object, Exception>(logType, "Error");
        // Format delegates take the format string and the argument array as two separate
        // parameters after the instance.
        ErrorFormatDelegate    = Log4NetLoggerFactory.DelegateHelper.BuildAction<string, object[]>(logType, "ErrorFormat");

        FatalDelegate          = Log4NetLoggerFactory.DelegateHelper.BuildAction<object>(logType, "Fatal");
        FatalExceptionDelegate = Log4NetLoggerFactory.DelegateHelper.BuildAction<object, Exception>(logType, "Fatal");

        DebugDelegate          = Log4NetLoggerFactory.DelegateHelper.BuildAction<object>(logType, "Debug");
        DebugExceptionDelegate = Log4NetLoggerFactory.DelegateHelper.BuildAction<object, Exception>(logType, "Debug");
        DebugFormatDelegate    = Log4NetLoggerFactory.DelegateHelper.BuildAction<string, object[]>(logType, "DebugFormat");

        InfoDelegate          = Log4NetLoggerFactory.DelegateHelper.BuildAction<object>(logType, "Info");
        InfoExceptionDelegate = Log4NetLoggerFactory.DelegateHelper.BuildAction<object, Exception>(logType, "Info");
        InfoFormatDelegate    = Log4NetLoggerFactory.DelegateHelper.BuildAction<string, object[]>(logType, "InfoFormat");

        WarnDelegate          = Log4NetLoggerFactory.DelegateHelper.BuildAction<object>(logType, "Warn");
        WarnExceptionDelegate = Log4NetLoggerFactory.DelegateHelper.BuildAction<object, Exception>(logType, "Warn");
        WarnFormatDelegate    = Log4NetLoggerFactory.DelegateHelper.BuildAction<string, object[]>(logType, "WarnFormat");
    }

    /// <summary>
    /// Every logging method below follows this check-then-forward pattern. For example, with Debug
    /// off, Debug(msg) costs one IsDebugEnabled getter call and returns.
    /// </summary>
    public void Debug(object message){
        if (IsDebugEnabled) DebugDelegate(_logger, message);
    }

    public void Debug(object message, Exception exception){
        if (IsDebugEnabled) DebugExceptionDelegate(_logger, message, exception);
    }

    /// <summary>
    /// The params array is passed through as a single array, and the formatting itself is left to
    /// log4net's DebugFormat.
    /// </summary>
    public void DebugFormat(string format, params object[] args){
        if (IsDebugEnabled) DebugFormatDelegate(_logger, format, args);
    }

    public void Error(object message){
        if (IsErrorEnabled) ErrorDelegate(_logger, message);
    }

    public void Error(object message, Exception exception){
        if (IsErrorEnabled) ErrorExceptionDelegate(_logger, message, exception);
    }

    public void ErrorFormat(string format, params object[] args){
        if (IsErrorEnabled) ErrorFormatDelegate(_logger, format, args);
    }

    public void Fatal(object message){
        if (IsFatalEnabled) FatalDelegate(_logger, message);
    }

    public void Fatal(object message, Exception exception){
        if (IsFatalEnabled) FatalExceptionDelegate(_logger, message, exception);
    }

    public void Info(object message){
        if (IsInfoEnabled) InfoDelegate(_logger, message);
    }

    /// <summary>
    /// The Info and Debug exception delegates are declared with Exception?, so the annotations
    /// allow a null exception here. The Error, Fatal and Warn delegates are not declared that way.
    /// </summary>
    public void Info(object message, Exception? exception){
        if (IsInfoEnabled) InfoExceptionDelegate(_logger, message, exception);
    }

    public void InfoFormat(string format, params object[] args){
        if (IsInfoEnabled) InfoFormatDelegate(_logger, format, args);
    }

    public void Warn(object message){
        if (IsWarnEnabled) WarnDelegate(_logger, message);
    }

    public void Warn(object message, Exception exception){
        if (IsWarnEnabled) WarnExceptionDelegate(_logger, message, exception);
    }

    /// <summary>
    /// Reads IsWarnEnabled through its delegate on each call, just as the other format methods read
    /// their own level flag.
    /// </summary>
    public void WarnFormat(string format, params object[] args){
        if (IsWarnEnabled) WarnFormatDelegate(_logger, format, args);
    }
}
