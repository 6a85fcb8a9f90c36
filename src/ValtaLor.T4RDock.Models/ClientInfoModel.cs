using System;

namespace ValtaLor.T4RDock.Models
{
    /// <summary>
    /// The client (computer) that asks for a licence
    /// </summary>
    public class ClientInfoModel
    {
        /// <summary>
        /// Defaults to this computer's NetBIOS name.
        /// </summary>
        public string ComputerID { get; set; } = Environment.MachineName;
    }
}
