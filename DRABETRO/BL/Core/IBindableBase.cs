namespace DRABETRO.BL.Core
{
    /// <summary>
    /// Marks the bindable values, which the answers create for each of their properties of this type.
    /// </summary>
    public interface IBindable
    {
    }
}
