/*
 * Code-behind for the XAML-defined cell that the overlay's suggestion list uses as its item
 * template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SnowParking.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchResultViewCell : ViewCell
    {
        public SearchResultViewCell()
        {
            InitializeComponent();
        }
    }
}
