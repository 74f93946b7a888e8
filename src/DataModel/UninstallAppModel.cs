namespace miraLor.DataModel
{
    /// <summary>
    /// An entry of the HKLM Uninstall key as the Uninstall page reads it: display name, publisher
    /// and the raw EstimatedSize as text.
    /// </summary>
    public record UninstallAppModel(string Name, string Publisher, string Size);
}
