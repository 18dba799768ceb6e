namespace De.DalnoVel
{
    using System;

    using De.Lantavo.Common.Model;

    /// <summary>
    /// Base implementation of an accounting data entry.
    /// </summary>
    public abstract class LantavoBaseAccountingDataEntry
    {
        /// <summary>
        /// Gets or sets job user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets job accountingProject.
        /// </summary>
        public string JobNumber { get; set; }

        /// <summary>
        /// Gets or sets job accountingDepartment.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the area.
        /// </summary>
        public double Area { get; set; }

        /// <summary>
        /// Gets or sets the selected unit system.
        /// </summary>
        public LantavoUnitSystem UnitSystem { get; set; }

        /// <summary>
        /// Gets or sets the time of the job starts.
        /// </summary>
        public DateTime StartedAt { get; set; }

        /// <summary>
        /// Gets or sets the time of the job ends.
        /// </summary>
        public DateTime FinishedAt { get; set; }

        /// <summary>
        /// Gets or sets the job type.
        /// </summary>
        public LantavoJobTypes JobType { get; set; }

        /// <summary>
        /// Gets or sets the color mode.
        /// </summary>
        public bool IsColor { get; set; }

        /// <summary>
        /// Gets or sets the monochrome color.
        /// </summary>
        public LantavoColorantColor MonochromeColorant { get; set; }
    }
}
