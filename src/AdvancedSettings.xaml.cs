/*
 * A WPF window whose constructor only loads its XAML-defined layout and controls.
 */
using System.Windows;
using System.Management;


namespace RenveRel._2
{
    public partial class AdvancedSettings : Window
    {
            
            public AdvancedSettings()
        {
            InitializeComponent();
        }
    }
}
