/*
 * Keeps the user's choices between runs. Each property reads and writes its value through the base
 * indexer under the property's own name, and starts as the empty string or False until a value is
 * saved. Changes persist only once Save is called, as the previewer does after choosing an
 * emulator.
 */
using System.Configuration;

namespace MAPJESTER.Properties
{
	/// <summary>
	/// The user's settings, kept between runs: the recent-files list, the backup choices and the
	/// emulator the previewer runs.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the one shared instance so calls from several threads are serialized.
		/// </summary>
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());
		public static Settings Default { get { return defaultInstance; } }

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string History
		{
			// The indexer key must match the property name exactly, or the lookup fails at run
			// time.
			get { return (string)this["History"]; }
			set { this["History"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool CreateBackupROM
		{
			get { return (bool)this["CreateBackupROM"]; }
			set { this["CreateBackupROM"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool CreateBackupROMSave
		{
			get { return (bool)this["CreateBackupROMSave"]; }
			set { this["CreateBackupROMSave"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string BackupROMDirectory
		{
			get { return (string)this["BackupROMDirectory"]; }
			set { this["BackupROMDirectory"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string EmulatorPath
		{
			// While this is empty, the previewer asks for the emulator and saves the choice.
			get { return (string)this["EmulatorPath"]; }
			set { this["EmulatorPath"] = value; }
		}
	}
}
