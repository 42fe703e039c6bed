/*
 * Dialog that returns the list box's selected value as a string through IPAddressSelected, read
 * after DialogResult is true.
 */
using System.Windows;
using System.Windows.Controls;

namespace MineNo
{
    /// <summary>
    /// Interaction logic for IPListWindow.xaml
    /// </summary>
    public partial class IPListWindow : Window
    {
        public string IPAddressSelected { get; set; }

        public IPListWindow()
        {
            InitializeComponent();
        }

        private void btnIPListOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the click is ignored and the dialog stays open.
            if (IPListBox.SelectedValue == null)
                return;

            IPAddressSelected = IPListBox.SelectedValue.ToString();

            this.DialogResult = true;
            this.Close();
        }
    }
}
