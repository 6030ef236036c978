namespace wellevia.ViewModels
{
    /// <summary>
    /// A view model that a view is bound to.
    /// </summary>
    internal interface IViewModel
    {
    }
}
