/*
 * References the Akavache SQLite blob cache type and declares an empty Preserve attribute.
 */
namespace TelnoRen.Model {
	[Preserve]
	public static class LinkerPreserve {
		static LinkerPreserve() {
			throw new System.Exception(typeof(Akavache.Sqlite3.SQLitePersistentBlobCache).FullName);
		}
	}

	public class PreserveAttribute : System.Attribute {
		public PreserveAttribute() {
		}
	}
}
