namespace miraLor.ViewModel
{
    /// <summary>
    /// The Restore page's view model. The page calls none of its members.
    /// </summary>
    public class RestoreViewModel
    {
    }
}
