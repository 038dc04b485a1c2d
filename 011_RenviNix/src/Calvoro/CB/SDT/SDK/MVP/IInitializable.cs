namespace Calvoro.CB.SDT.SDK.MVP
{
    using Communication.Core;
    using Controls;

    /// <summary>
    /// Provide the modul init control.
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// Called once services and dialogs exist, so modules can bind to them.
        /// </summary>
        void OnInitialized(ServiceLocator serviceLocator, DialogService					dialogService);
    }
}
