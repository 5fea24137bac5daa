/*
 * Builds indented call-trace lines and hands each one to the logger delegate supplied at
 * construction. Each instance gets a name of the form "className[n]", where n comes from a static
 * counter kept for each class name. LogBefore and LogAfter bracket a nested call, and LogSingle
 * and LogR write a single line. The shared depth field indents the lines inside a bracket by two
 * spaces per level.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Xceed.Wpf.Data
{
	internal class DebugLogManager
	{
		private enum LogType
		{
			Single,
			Before,
			After_,
			Return
		}
		/// <summary>
		/// Current indentation level. Before raises it after writing its line, After_ lowers it
		/// before writing, and Return lowers it after writing.
		/// </summary>
		private int m_commentDepth;
		private Action<string> m_logger;
		private string m_childClassName;

		private const string NullString = "(null)";
		/// <summary>
		/// Static and shared by every instance: it maps a class name to the number the next
		/// instance with that name will get.
		/// </summary>
		private static Dictionary<string, int> Ids = new Dictionary<string, int>();

		public DebugLogManager( string className, Action<string> logger )
		{
			if( className == null )
				throw new ArgumentNullException( "className" );
			m_logger = logger;
			if( !Ids.ContainsKey( className ) )
				Ids.Add( className, 0 );
			// Post-increment stores the next number. The first "Grid" manager becomes "Grid[0]"
			// and the second becomes "Grid[1]".
			m_childClassName = string.Format( "{0}[{1}]", className, Ids[ className ]++ );
		}

		public void LogBefore( string callName, params object[] args )
		{
			DoLog( LogType.Before, callName, null, args );
		}

		public void LogAfter( string callName, params object[] args )
		{
			DoLog( LogType.After_, callName, null, args );
		}

		public void LogSingle( string callName, params object[] args )
		{
			DoLog( LogType.Single, callName, null, args );
		}

		public void LogR( string callName, object ret, params object[] args )
		{
			// A null return value is swapped for "(null)" so that ret reaches DoLog non-null and
			// the "ret=" format is always chosen for Return lines.
			DoLog( LogType.Return, callName, ret == null ? NullString : ret, args );
		}

		private void DoLog( LogType logType, string callName, object ret, params object[] args )
		{
			// Without a logger nothing is formatted and the depth is not changed.
			if( m_logger == null )
				return;

			string logTitle;
			if( logType == LogType.Return )
				logTitle = "----->";
			else
				logTitle = logType.ToString();

			string result;
			if( args.Length > 0 )
			{
				StringBuilder args2 = new StringBuilder();
				for( int i = 0; i < args.Length; i++ )
				{
					args2.Append( args[ i ] == null ? NullString : args[ i ].ToString() );
					if( args.Length - 1 > i )
						args2.Append( "," );
				}
				// Example: Before with callName "Foo" and args (1, null) on "Grid[0]" yields
				// "Before :Grid[0].Foo(1,(null))".
				string format = ret == null ? "{4} :{0}.{1}({2})" : "{4} :{0}.{1}({2}) ret={3}";
				result = string.Format( CultureInfo.InvariantCulture, format, m_childClassName, callName, args2.ToString(), ret, logTitle );
			}
			else
			{
				string format = ret == null ? "{3} :{0}.{1}" : "{3} :{0}.{1}, ret={2}";
				result = string.Format( CultureInfo.InvariantCulture, format, m_childClassName, callName, ret, logTitle );
			}

			// After_ decrements before indenting so the closing line lines up with its Before
			// line. Trace: at depth 0, Before prints with no indent and leaves depth 1, then
			// After_ returns to 0 and prints with no indent.
			if( logType == LogType.After_ )
				m_commentDepth--;

			var sb = new StringBuilder( m_commentDepth * 2 + result.Length );

			sb.Append( ' ', m_commentDepth * 2 );
			sb.Append( result );

			if( logType == LogType.Before )
				m_commentDepth++;
			else if( logType == LogType.Return )
				m_commentDepth--;

			m_logger( sb.ToString() );
		}
	}
}
