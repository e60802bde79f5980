/*
 * A navigation page whose bar can be made transparent, either by the constructor flag or through a
 * "useTransparency" navigation parameter read when Prism calls Initialize.
 */
using ZenroTix.Controls;
using Prism.Navigation;
using Xamarin.Forms;

namespace ZenroTix.Views
{
    public class CustomNavigationPage : NavigationPage, IInitialize
    {
        public CustomNavigationPage()
        {

        }
        public CustomNavigationPage(Page page, bool transparentBar)
           : base(page)
        {
            // A false flag leaves the bar setting untouched.
            if (transparentBar)
            {
                AppNavigationPage.SetIsBarTransparent(this, true);
            }
        }

        public void Initialize(INavigationParameters parameters)
        {
            // If the key is absent or not a bool, the current setting is kept.
            if (parameters.TryGetValue("useTransparency", out bool transparent))
            {
                // Also applies false, so a parameter can turn transparency off again.
                Controls.AppNavigationPage.SetIsBarTransparent(this, transparent);
            }
        }
    }
}
