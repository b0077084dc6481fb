/*
 * Code-behind for a user control that only loads its XAML layout.
 */
namespace SydaLorConfigurator.Components
{
    using System.Windows.Controls;

    public partial class AlertTypeControl : UserControl
    {
        public AlertTypeControl()
        {
            InitializeComponent();
        }
    }
}
