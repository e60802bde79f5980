namespace ZenroTix.Models
{
    /// <summary>
    /// Holds only a view name; it is not itself a view.
    /// </summary>
    public class OnBoardingContentView
    {
        public string ViewName { get; set; }
    }
}
