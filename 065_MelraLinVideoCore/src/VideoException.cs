using System.Text;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;

// ReSharper disable VirtualMemberCallInConstructor

namespace MelraLin.Video.Core;

/// <summary>
/// Represents errors that occur during Video codec, File or Streaming operations.
/// </summary>
public class VideoException : Exception, IVideoErrorType
{
   private VideoErrorEnum _errorType;

   /// <summary>Initializes a new instance of the <see cref="VideoException"/> class with the specified <see cref="errorType"/>.</summary>
   /// <param name="errorType">A <see cref="VideoErrorEnum"/> description of the error that occurred.</param>
   public VideoException(VideoErrorEnum errorType)
      : base(errorType.ToString())
   {
      // The ErrorType setter also writes the category into Data["ErrorType"], so every constructor
      // must go through the property rather than the field to keep the two in step.
      this.ErrorType = errorType;
   }

   /// <summary>Initializes a new instance of the <see cref="VideoException"/> class with the specified <see cref="errorType"/>, and a reference to the inner exception that is the cause of this exception.</summary>
   /// <param name="errorType">A <see cref="VideoErrorEnum"/> description of the error that occurred.</param>
   /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
   public VideoException(VideoErrorEnum errorType, Exception innerException)
      : base(errorType.ToString(), innerException)
   {
      // A wrapped VideoException keeps its own category, which overrides the errorType argument,
      // so the innermost video error survives any number of rewraps.
      if (innerException is VideoException videoEx)
         this.ErrorType = videoEx.ErrorType;
      else
         this.ErrorType = errorType;
   }

   /// <summary>Initializes a new instance of the <see cref="VideoException"/> class with the specified <see cref="errorType"/> and message.</summary>
   /// <param name="errorType">A <see cref="VideoErrorEnum"/> description of the error that occurred.</param>
   /// <param name="message">The message that describes the error.</param>
   public VideoException(VideoErrorEnum errorType, string message)
      : base(message)
   {
      this.ErrorType = errorType;
   }

   /// <summary>Initializes a new instance of the <see cref="VideoException"/> class with the specified <see cref="errorType"/>, message, and a reference to the inner exception that is the cause of this exception.</summary>
   /// <param name="errorType">A <see cref="VideoErrorEnum"/> description of the error that occurred.</param>
   /// <param name="message">The message that describes the error.</param>
   /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
   public VideoException(VideoErrorEnum errorType, string message, Exception innerException)
      : base(message, innerException)
   {
      this.ErrorType = errorType;
   }

   /// <summary>Initializes a new instance of the <see cref="VideoException"/> class with the specified <see cref="errorType"/>, message, and a reference to the inner exception that is the cause of this exception.</summary>
   /// <param name="errorType">A <see cref="VideoErrorEnum"/> description of the error that occurred.</param>
   /// <param name="message">The message that describes the error.</param>
   /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
   /// <param name="additionalData">Additional data associated with the exception.</param>
   public VideoException(VideoErrorEnum errorType, string message, Exception innerException, object additionalData)
      : base(message, innerException)
   {
      this.ErrorType = errorType;
      // AddData runs after ErrorType is set, so whatever it writes into Data is applied on top of
      // the "ErrorType" entry.
      this.AddData(additionalData);
   }

   /// <summary>Initializes a new instance of the <see cref="VideoException"/> class with the specified <see cref="errorType"/>, and a reference to the inner exception that is the cause of this exception.</summary>
   /// <param name="errorType">A <see cref="VideoErrorEnum"/> description of the error that occurred.</param>
   /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
   /// <param name="additionalData">Additional data associated with the exception.</param>
   public VideoException(VideoErrorEnum errorType, Exception innerException, object additionalData)
      : base(errorType.ToString(), innerException)
   {
      this.ErrorType = errorType;
      this.AddData(additionalData);
   }

   /// <summary>Initializes a new instance of the <see cref="VideoException"/> class with the specified message and a reference to the inner exception that is the cause of this exception.</summary>
   /// <param name="message">The message that describes the error.</param>
   /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
   public VideoException(string message, Exception innerException)
      : base(message, innerException)
   {
      // With no errorType given, the category is taken from a wrapped VideoException and otherwise
      // falls back to None.
      if (innerException is VideoException videoEx)
         this.ErrorType = videoEx.ErrorType;
      else
         this.ErrorType = VideoErrorEnum.None;
   }

   /// <summary>Initializes a new instance of the <see cref="VideoException"/> class with the specified message and a reference to the inner exception that is the cause of this exception.</summary>
   /// <param name="message">The message that describes the error.</param>
   public VideoException(string message)
      : base(message)
   {
      this.ErrorType = VideoErrorEnum.None;
   }

   /// <summary>Denotes whether this exception is a result of a device-not-available scenario (after
   /// <see cref="VideoDeviceOpenMaxConcurrency"/> was applied), can be used in open-attempt retry loops.
   /// </summary>
   public bool IsDeviceOpenFailure { get; init; } = false;


   /// <summary>A <see cref="VideoErrorEnum"/> description of the error that occurred.</summary>
   public VideoErrorEnum ErrorType
   {
      get => this._errorType;
      // The setter is protected and virtual dispatch is suppressed above, so a subclass can
      // reassign the category later and the Data entry follows each change.
      protected set
      {
         this._errorType = value;
         this.Data["ErrorType"] = value.ToString();
      }
   }


   /// <summary>Creates and returns a string representation of the current exception.</summary>
   /// <returns>A string representation of the current exception.</returns>
   public override string ToString()
   {
      StringBuilder builder = new StringBuilder();

      // The interpolated string is built first, so the type name is baked into the format and
      // "{{0}}" survives as the placeholder that AppendFormat fills with ErrorType, giving for
      // example "VideoException(None):".
      builder.AppendFormat($"{this.GetType().Name}({{0}}):", this.ErrorType);

      if (!string.IsNullOrEmpty(this.Message))
         builder.AppendFormat("\n\tMessage: {0} ", this.Message);

      if (this.InnerException != null)
      {
         // Nested exception text is indented so that a multi-line inner ToString stays visually
         // under its parent's "InnerException:" label.
         string innerExceptionStr = this.InnerException.ToString().IndentNewLines();
         builder.AppendFormat("\n\tInnerException: {0}", innerExceptionStr);
      }

      // StackTrace is null until the exception has been thrown, so an exception that was only
      // constructed prints no stack section.
      if (this.StackTrace != null)
         builder.AppendFormat("\n\tStacktrace: {0}", this.StackTrace);

      return builder.ToString();
   }
}
