using Xamarin.Forms;

namespace AlsaRex.Pages
{
    /// <summary>
    /// NavigationPage subclass; adds no behaviour of its own.
    /// </summary>
    public class PageNavigation : NavigationPage
    {
        /// <summary>
        /// The root page becomes the bottom of the navigation stack.
        /// </summary>
        public PageNavigation(Page root) : base(root)
        {

        } // end of constructor
    } // end of class
} // end of namesp
