// The internal members marked for testing (quick-tare checks, device listing and error handling, sample processing) are used by the test project.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MotionCatalyst.Tests")]
