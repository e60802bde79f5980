// Stand-in for the Prism.Forms package (not served here): the interfaces a view or view model
// implements to take part in the app's lifecycle.
using System;

namespace Prism
{
    /// <summary>
    /// A tab's view or view model: IsActive follows the selected tab.
    /// </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}

namespace Prism.AppModel
{
    /// <summary>
    /// A new page's view model gets each navigation parameter in the public property of the same
    /// name, whatever its case.
    /// </summary>
    public interface IAutoInitialize
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AutoInitializeAttribute : Attribute
    {
        public AutoInitializeAttribute(bool isRequired)
        {
            IsRequired = isRequired;
        }

        /// <summary>
        /// The navigation fails when a required parameter is missing.
        /// </summary>
        public bool IsRequired { get; }
    }

    public interface IPageLifecycleAware
    {
        void OnAppearing();

        void OnDisappearing();
    }

    public interface IApplicationLifecycleAware
    {
        void OnResume();

        void OnSleep();
    }
}
