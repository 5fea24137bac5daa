// The test project reaches the encode tracker's clock-taking constructor.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MotionCatalyst.Tests")]
