/*
 * Resolves a relative path to an existing file by trying the current directory first and then the
 * folder of the executing assembly. It returns the first match and throws FileNotFoundException
 * listing both places when neither has the file. Null, empty or whitespace-only paths are
 * rejected.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MotionCatalyst
{
	public static class DependencyFileFinder
	{
		public static FileInfo FindFile(string relativePath)
		{
			if (relativePath == null) throw new ArgumentNullException(nameof(relativePath));
			if (relativePath.Trim().Length == 0) throw new ArgumentException("Path was empty or just whitespace.", nameof(relativePath));

			string programFilesFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The order sets precedence: a file in the working directory wins over one beside the
			// assembly.
			var dirsToSearch = new[] { Environment.CurrentDirectory, programFilesFolder };
			var result = dirsToSearch
				.Select(baseDir => new FileInfo(Path.Combine(baseDir, relativePath)))
				.FirstOrDefault(x => x.Exists);

			if (result == null)
			{
				throw new FileNotFoundException(
					$"Could not find file [{relativePath}]. Searched locations [{string.Join(", ", dirsToSearch)}].",
					relativePath);
			}
			return result;
		}
	}
}
