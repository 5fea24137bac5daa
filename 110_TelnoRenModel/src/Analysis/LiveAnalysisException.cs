/*
 * Exception for failed live analysis that carries a LiveAnalysisFailureEnum reason. Each of its
 * three constructors sets that reason, and two of them also take a message, optionally wrapping an
 * inner exception. GetFriendlyExplanation turns the reason into text for the user.
 */
using MelraLin.Utils.Extensions;
using System;
using System.Linq.Expressions;

namespace TelnoRen.Model.Analysis
{
	public class LiveAnalysisException : Exception
	{
		#region Constructors

		public LiveAnalysisException( LiveAnalysisFailureEnum reason ) {
			this.Reason = reason;
			this.AddVar( () => this.Reason, null );
		}

		public LiveAnalysisException( Exception e, LiveAnalysisFailureEnum reason, string message ) : base( message, e ) {
			this.Reason = reason;
			this.AddVar( () => this.Reason, null );
		}

		public LiveAnalysisException( LiveAnalysisFailureEnum reason, string message ) : base( message ) {
			this.Reason = reason;
			this.AddVar( () => this.Reason, null );
		}

		#endregion

		#region Public Properties

		public LiveAnalysisFailureEnum Reason { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Only NoLayout has an explanation; any other reason throws ArgumentOutOfRangeException.
		/// </summary>
		public string GetFriendlyExplanation() {
			switch ( this.Reason ) {
				case LiveAnalysisFailureEnum.NoLayout:
					return "Device layout is not defined or incorrect, please autodetect or manually configure device layout";
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		#endregion
	}
}
