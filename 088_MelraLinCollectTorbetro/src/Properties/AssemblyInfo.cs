// The internal members marked for testing (device-taking constructors, frame projection, USB redetect) are used by the test project.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MotionCatalyst.Tests")]
