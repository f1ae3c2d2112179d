namespace RALRENOR.Shop
{
    /// <summary>
    /// The kind of cosmetic item a shop slot (BoSelecta) shows; it chooses the slot's visuals controller.
    /// </summary>
    public enum ItemType
    {
        Mask,
    }
}
