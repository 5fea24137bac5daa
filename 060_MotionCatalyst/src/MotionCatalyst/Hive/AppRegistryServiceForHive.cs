/*
 * Keeps a set of application registry values in a JSON file inside a given directory instead of
 * the system registry. The constructor loads that file, or writes a file of defaults when none
 * exists. It then wraps each DTO field in a FakeAppRegistryValue that calls OnValueChanged on
 * every set or delete. OnValueChanged copies all in-memory values back into the shared DTO and
 * rewrites the whole file, so the file follows the latest state after each change.
 */
namespace MotionCatalyst.Hive
{
	using System;
	using System.IO;
	using MelraLin.Utils.NetFx.Extensions;
	using MotionCatalyst.Logging;
	using Newtonsoft.Json;
	using TelnoRen.Installation.Info;

	/// <summary>
	///   A customization of <see cref="IAppRegistryService" /> implemented to read and write the values from a JSON file in the Hive directory.
	/// </summary>
	internal sealed class AppRegistryServiceForHive : IAppRegistryService
	{
		/// <summary>
		/// Every field without a real default starts as null, which Newtonsoft writes out as an
		/// explicit null entry.
		/// </summary>
		private const string DefaultValue_Install = null;
		private const string JsonFileName = "AppRegistry.json";

		private readonly FakeAppRegistryValue _applicationPath;

		private readonly FakeAppRegistryValue _databaseFilePathRedirect;
		private readonly FakeAppRegistryValue _databasePath;
		private readonly FakeAppRegistryValue _dataPath;
		/// <summary>
		/// The single DTO instance: it is filled on load, then overwritten field by field in
		/// OnValueChanged before each save.
		/// </summary>
		private readonly AppRegistryDto _dto;
		private readonly FakeAppRegistryValue _install;
		private readonly FakeAppRegistryValue _lastVerifiedTime;
		private readonly FakeAppRegistryValue _manufacturerName;
		private readonly FakeAppRegistryValue _path;

		/// <summary>
		///   Points to app registry json file path.
		/// </summary>
		private readonly FileInfo _registryValuesJsonFile;

		private readonly FakeAppRegistryValue _sourceDir;
		private readonly FakeAppRegistryValue _tempDirRedirect;
		private readonly FakeAppRegistryValue _version;

		/// <summary>
		///   Initializes a new instance of the <see cref="AppRegistryServiceForHive" /> class.
		/// </summary>
		/// <param name="hiveDir">Directory of Hive</param>
		public AppRegistryServiceForHive(DirectoryInfo hiveDir)
		{
			if (hiveDir == null)
				throw new ArgumentNullException(nameof(hiveDir));

			// Makes sure the directory exists before the file is read or written, so SaveDefault
			// can write into it.
			hiveDir.Create();
			// Must be assigned before SaveDefault runs, because SaveDefault writes to this path.
			this._registryValuesJsonFile = hiveDir.GetFileInfo(JsonFileName);

			// Neither Read nor SaveDefault is wrapped in error handling here, so an unreadable
			// file, malformed JSON or a failed default write makes the constructor throw.
			var dto = File.Exists(hiveDir.GetFilePath(JsonFileName)) ? Read(hiveDir.GetFilePath(JsonFileName)) : this.SaveDefault(hiveDir);
			this._dto = dto;

			// Each value starts from its loaded DTO field and shares the same callback, so
			// changing any one of them rewrites the file with all values.
			this._applicationPath = new FakeAppRegistryValue(dto.ApplicationPath, this.OnValueChanged);
			this._databaseFilePathRedirect = new FakeAppRegistryValue(dto.DatabaseFilePathRedirect, this.OnValueChanged);
			this._databasePath = new FakeAppRegistryValue(dto.DatabasePath, this.OnValueChanged);
			this._dataPath = new FakeAppRegistryValue(dto.DataPath, this.OnValueChanged);
			this._install = new FakeAppRegistryValue(dto.Install, this.OnValueChanged);
			this._lastVerifiedTime = new FakeAppRegistryValue(dto.LastVerifiedTime, this.OnValueChanged);
			this._manufacturerName = new FakeAppRegistryValue(dto.ManufacturerName, this.OnValueChanged);
			this._path = new FakeAppRegistryValue(dto.Path, this.OnValueChanged);
			this._sourceDir = new FakeAppRegistryValue(dto.SourceDir, this.OnValueChanged);
			this._version = new FakeAppRegistryValue(dto.Version, this.OnValueChanged);
			this._tempDirRedirect = new FakeAppRegistryValue(dto.TempDirRedirect, this.OnValueChanged);
		}

		#region Implementations

		/// <inheritdoc />
		public IReadOnlyAppRegistryValue ApplicationDir => this._applicationPath;

		/// <inheritdoc />
		public IReadOnlyAppRegistryValue DatabaseFile => this._databaseFilePathRedirect;

		/// <inheritdoc />
		public IAppRegistryValue DatabaseDirRedirect => this._databasePath;

		/// <inheritdoc />
		public IAppRegistryValue DataDir => this._dataPath;

		/// <inheritdoc />
		public IAppRegistryValue Install => this._install;

		/// <inheritdoc />
		public IAppRegistryValue LastVerifiedTime => this._lastVerifiedTime;

		/// <inheritdoc />
		public IReadOnlyAppRegistryValue ManufacturerName => this._manufacturerName;

		/// <inheritdoc />
		public IReadOnlyAppRegistryValue InstallDir => this._path;

		/// <inheritdoc />
		public IReadOnlyAppRegistryValue SourceDir => this._sourceDir;

		/// <inheritdoc />
		public IReadOnlyAppRegistryValue TempDirRedirect => this._tempDirRedirect;

		/// <inheritdoc />
		public IReadOnlyAppRegistryValue Version => this._version;

		/// <summary>
		/// JSON properties missing from the file leave the matching DTO fields null; file and parse
		/// errors are not caught here.
		/// </summary>
		private static AppRegistryDto Read(string jsonFilePath)
		{
			var json = File.ReadAllText(jsonFilePath);
			return JsonConvert.DeserializeObject<AppRegistryDto>(json);
		}

		#endregion

		/// <summary>
		/// Runs after every SetValue or DeleteValue on any of the values. It copies the current
		/// values into the DTO and writes the whole DTO out.
		/// </summary>
		private void OnValueChanged()
		{
			// Every field is copied, not just the changed one, so the save writes a full snapshot
			// of the current in-memory values.
			this._dto.ApplicationPath = this._applicationPath.GetValue();
			this._dto.DatabaseFilePathRedirect = this._databaseFilePathRedirect.GetValue();
			this._dto.DatabasePath = this._databasePath.GetValue();
			this._dto.DataPath = this._dataPath.GetValue();
			this._dto.Install = this._install.GetValue();
			this._dto.LastVerifiedTime = this._lastVerifiedTime.GetValue();
			this._dto.ManufacturerName = this._manufacturerName.GetValue();
			this._dto.Path = this._path.GetValue();
			this._dto.SourceDir = this._sourceDir.GetValue();
			this._dto.TempDirRedirect = this._tempDirRedirect.GetValue();
			this._dto.Version = this._version.GetValue();
			// Save logs write failures instead of throwing, so after a failed write memory holds
			// the new value while the file keeps the old one, and the caller of SetValue sees no
			// error.
			this.Save(this._dto);
		}

		/// <summary>
		/// Saves the in memory values to JSON file.
		/// </summary>
		/// <param name="dto">Values in memory</param>
		private void Save(AppRegistryDto dto)
		{
			try
			{
				// The whole file is replaced with indented JSON on each save.
				var json = JsonConvert.SerializeObject(dto, Formatting.Indented);
				File.WriteAllText(this._registryValuesJsonFile.FullName, json);

				Log.App.Debug("Saved registry JSON file.");
			}
			catch(Exception ex)
			{
				Log.App.Warn(ex, $"Failed to save registry JSON file.");
			}
		}

		/// <summary>
		///   Saves default registry JSON file when none is available
		/// </summary>
		/// <returns>Default values stored in memory</returns>
		private AppRegistryDto SaveDefault(DirectoryInfo? baseDir)
		{
			if (baseDir == null)
				throw new ArgumentNullException(nameof(baseDir));

			// The data directory and the database file default to a ProgramData subfolder of the
			// base directory.
			var data = baseDir.Subdir("ProgramData");

			// Path defaults come from the base directory and its Application and ProgramData
			// children. ManufacturerName is fixed, Version comes from the product version, and the
			// remaining fields start null.
			var dto = new AppRegistryDto
				      {
					      ApplicationPath = baseDir.GetFilePath("Application"),
					      DatabaseFilePathRedirect = data.GetFilePath("TelnoRenDB.s3db"),
					      DatabasePath = DefaultValue_Install,
					      DataPath = data.FullName,
					      Install = DefaultValue_Install,
					      LastVerifiedTime = DefaultValue_Install,
					      ManufacturerName = "MelraLin",
					      Path = baseDir.FullName,
					      SourceDir = DefaultValue_Install,
					      TempDirRedirect = DefaultValue_Install,
					      Version = ProductInformation.Version.ToString(),
				      };

			// Unlike in Save, this write is not inside a try block, so a failure here propagates
			// to the constructor instead of being logged.
			var json = JsonConvert.SerializeObject(dto, Formatting.Indented);
			File.WriteAllText(this._registryValuesJsonFile.FullName, json);

			Log.App.Debug("Saved default JSON file.");

			return dto;
		}

		/// <summary>
		/// Plain property bag whose property names become the JSON keys. The service exposes some
		/// of them under other names, such as InstallDir for Path and DatabaseDirRedirect for
		/// DatabasePath.
		/// </summary>
		private sealed class AppRegistryDto
		{
			public string? ApplicationPath { get; set; }

			public string? DatabaseFilePathRedirect { get; set; }

			public string? DatabasePath { get; set; }

			public string? DataPath { get; set; }

			public string? Install { get; set; }

			public string? LastVerifiedTime { get; set; }

			public string? ManufacturerName { get; set; }

			public string? Path { get; set; }

			public string? SourceDir { get; set; }

			public string? TempDirRedirect { get; set; }

			public string? Version { get; set; }
		}
	}
}
