using Calvoro.CB.SDT.SDK.Communication.Core;
using Calvoro.CB.SDT.SDK.Controls;

namespace Calvoro.CB.SDT.SDK.MVP
{
    /// <summary>
    /// A generic Presenter that contains a typed view instead of defining a setter and getter
    /// This way the designer is able to create a instance od the presenter
    /// </summary>
    public abstract class Presenter<T> : PresenterContextContainer, IInitializable where T : SDTView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected Presenter()
            : base()
        {
        }

        /// <summary>
        /// Initializes the Presenter
        /// </summary>
        public abstract void OnInitialized(ServiceLocator serviceLocator, DialogService dialogService);

        /// <summary>
        /// MVPManager assigns this property through reflection by the name "View", so renaming it
        /// breaks allocation.
        /// </summary>
        public T View { get; set; }
    }
}
