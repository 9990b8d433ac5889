namespace DALSAFEN.Shared.Mobile.Framework.ViewModels
{
    /// <summary>
    /// Names the view built for a view model; read by the ViewFactory, which needs a public
    /// parameterless constructor on TView.
    /// </summary>
    public interface IViewModelFor<TView>
    {
    }
}
