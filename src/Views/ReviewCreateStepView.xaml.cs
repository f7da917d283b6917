/*
 * Code-behind for the review-and-create step control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Solrevo.Office365Backup.Views
{
    public partial class ReviewCreateStepView : UserControl
    {
        public ReviewCreateStepView()
        {
            InitializeComponent();          
        }

        
    }

   
}
