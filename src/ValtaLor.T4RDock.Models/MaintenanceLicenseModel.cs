using System;

namespace ValtaLor.T4RDock.Models
{
    /// <summary>
    /// The maintenance end date of a licence, as the store answers it
    /// </summary>
    public class MaintenanceLicenseModel
    {
        public string Code { get; set; }

        /// <summary>
        /// An unset date is DateTime.MinValue, since the field is not nullable.
        /// </summary>
        public DateTime MaintenanceValidUntil { get; set; }
    }
}
