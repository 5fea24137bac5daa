// The test seams (device-override hooks, the injectable receiver constructor, the altimeter reader, the licence-message check) are used by the test project.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MotionCatalyst.Tests")]
