using Xamarin.Forms;
using Xunit;
using ZenroTix.Helpers;
using ZenroTix.Models;

namespace ZenroTix.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void BoolMemberTemplateSelector_PicksTheTemplateByTheMembersValue()
        {
            var inbound = new DataTemplate(typeof(Label));
            var outbound = new DataTemplate(typeof(Label));
            var selector = new BoolMemberTemplateSelector { MemberName = "IsInbound", TrueDataTemplate = inbound, FalseDataTemplate = outbound };

            Assert.Same(inbound, selector.SelectTemplate(new WinkMessage { IsInbound = true }, null));
            Assert.Same(outbound, selector.SelectTemplate(new WinkMessage { IsInbound = false }, null));
        }
    }
}
