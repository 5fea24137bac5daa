// The internal text wrapping (TextUtils.Wrap) is used by the test project.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MotionCatalyst.Tests")]
