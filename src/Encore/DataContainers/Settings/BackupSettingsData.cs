namespace Encore.DataContainers.Settings
{
    /// <summary>
    /// When and where a company's data is backed up.
    /// </summary>
    public class BackupSettingsData
    {
        public int CompanyId { get; set; }
        public bool BackupEnabled { get; set; }

        /// <summary>The folder the backups are written to.</summary>
        public string BackupPath { get; set; }

        /// <summary>Days between backups.</summary>
        public int IntervalDays { get; set; }

        /// <summary>The hour of the day (0-23) a backup starts.</summary>
        public int BackupHour { get; set; }

        public int CopiesToKeep { get; set; }
    }
}
