/*
 * Chooses the onboarding page template for each item by matching the item's ViewName string
 * against six fixed names and returning the template property set for that name; any other name
 * falls back to SetUpTemplate.
 */
using System;
using ZenroTix.Models;
using Xamarin.Forms;

namespace ZenroTix.Views
{
    public class OnBoardingDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SetUpTemplate { get; set; }
        public DataTemplate PartnerNicknameTemplate { get; set; }
        public DataTemplate GenderSelectTemplate { get; set; }
        public DataTemplate PartnerGenderSelectTemplate { get; set; }
        public DataTemplate CreateAccountTemplate { get; set; }
        public DataTemplate ConfirmationTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast sits outside the try, so an item of another type throws to the caller
            // instead of reaching the fallback.
            var onboardingView = (OnBoardingContentView)item;
            try
            {
                // Matching is exact and case-sensitive, and a null ViewName goes to default.
                switch (onboardingView.ViewName)
                {
                    case "SetUp":
                        return SetUpTemplate;

                    case "Nickname":
                        return PartnerNicknameTemplate;

                    case "GenderSelect":
                        return GenderSelectTemplate;

                    case "PartnerGender":
                        return PartnerGenderSelectTemplate;

                    case "Confirmation":
                        return ConfirmationTemplate;

                    case "CreateAccount":
                        return CreateAccountTemplate;

                    default:
                        return SetUpTemplate;
                }
            }
            catch (Exception)
            {
            }
            // Reached only when reading ViewName throws.
            return SetUpTemplate;
        }
    }
}
