// Stand-in for the Rg.Plugins.Popup package (not served here): the stack of popups shown over the
// app. A popup appears when pushed and disappears when popped, as the phone would show it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        class PopupNavigationImpl : IPopupNavigation
        {
            readonly List<PopupPage> _popupStack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => _popupStack.ToList();

            /// <summary>
            /// The animate argument is ignored and the task completes at once, whereas the plugin
            /// plays the popup's animation when animate is true.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (_popupStack.Contains(page))
                    throw new InvalidOperationException("The page has already been pushed.");

                page.Parent = Application.Current;
                _popupStack.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (_popupStack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");

                Remove(_popupStack[_popupStack.Count - 1]);
                return Task.CompletedTask;
            }

            public Task PopAllAsync(bool animate = true)
            {
                while (_popupStack.Count > 0)
                    Remove(_popupStack[_popupStack.Count - 1]);

                return Task.CompletedTask;
            }

            void Remove(PopupPage page)
            {
                _popupStack.Remove(page);
                page.SendDisappearing();
                page.Parent = null;
            }
        }
    }
}
