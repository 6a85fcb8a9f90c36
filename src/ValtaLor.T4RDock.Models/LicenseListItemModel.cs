namespace ValtaLor.T4RDock.Models
{
    /// <summary>
    /// A network licence as the licence list shows it
    /// </summary>
    public class LicenseListItemModel
    {
        public string ProductName { get; set; }

        public ProductModel ProductFull { get; set; }

        public bool IsBorrowed { get; set; }

        /// <summary>
        /// BorrowedUntil is held as text, unlike the DateTime fields of the other licence models.
        /// </summary>
        public string BorrowedUntil { get; set; }
    }
}
