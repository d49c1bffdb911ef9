namespace Landscape
{
    /// <summary>
    /// The rent model of a product type (ProductType.ptRentModel, a tinyint).
    /// </summary>
    public enum RentModel : byte
    {
        /// <summary>
        /// The values are stored as bytes 0, 1 and 2 in this order. Reordering or inserting members
        /// changes the meaning of stored rows.
        /// </summary>
        Intermediate,
        Private,
        Social
    }
}
