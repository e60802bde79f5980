using Xamarin.Forms;

namespace ZenroTix.Helpers
{
    /// <summary>
    /// Picks one of two templates by reading a bool member of the item by its name.
    /// </summary>
    public class BoolMemberTemplateSelector : DataTemplateSelector
    {
        public BoolMemberTemplateSelector()
        {
            
        }

        public string MemberName { get; set;}
        public DataTemplate TrueDataTemplate {get; set; }
        public DataTemplate FalseDataTemplate {get;set;}

         /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:Xamarin.Forms.DataTemplate" /> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <returns>Returns a <see cref="T:Xamarin.Forms.DataTemplate" />.</returns>
        override protected DataTemplate OnSelectTemplate(object item, BindableObject container)
        {   
                    if (item != null)
                    {
                        // A null item or a member that cannot be read falls through to
                        // TrueDataTemplate.
                        if (ReflectionHelper.TryGetPropertyOrFieldValue(item, MemberName, out object result))
                        {
                            // The member must hold a bool; any other value, including null, throws
                            // on this cast.
                            if (!((bool)result))
                            {
                                return FalseDataTemplate;
                            }

                            return TrueDataTemplate;
                        }
                    }
                return TrueDataTemplate;

        }
    }

   
}
