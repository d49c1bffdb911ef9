namespace Landscape.Plugin
{
    /// <summary>
    /// A document tab that the host shows for a plug-in (see IHost2.FindControl / CloseControl).
    /// </summary>
    public interface IPluginTab
    {
    }
}
