using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;

namespace MotionCatalyst.Tests.Services.Files
{
    /// <summary>
    /// A temporary installation layout (database, data and install folders) under the system temp
    /// folder, deleted on Dispose.
    /// </summary>
    internal sealed class TestFolder : IDisposable
    {
        public TestFolder(string databaseDir = null)
        {
            // The file services log through the program's loggers, which the program sets up at start; the first set-up wins.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));

            Root = Directory.CreateTempSubdirectory("mc008_");
            Paths = new ApplicationPaths(
                databaseDir ?? Path.Combine(Root.FullName, "db"),
                Path.Combine(Root.FullName, "data"),
                Path.Combine(Root.FullName, "install"));
        }

        public DirectoryInfo Root { get; }

        public ApplicationPaths Paths { get; }

        public static Student Student(string firstName, string lastName, string birthYear) =>
            new Student { FirstName = firstName, LastName = lastName, BirthYear = birthYear };

        public FileInfo WriteFile(string relativePath, int length = 10)
        {
            var file = new FileInfo(Path.Combine(Root.FullName, relativePath));
            file.Directory!.Create();
            File.WriteAllBytes(file.FullName, new byte[length]);
            return file;
        }

        public void Dispose()
        {
            try
            {
                foreach (var file in Root.GetFiles("*", SearchOption.AllDirectories))
                {
                    file.Attributes = FileAttributes.Normal;
                }

                Root.Delete(true);
            }
            catch (IOException)
            {
            }
        }
    }
}
