/*
 * Password dialog that accepts digits only. It sets DialogResult to true only when the number
 * entered equals a fixed constant, and to false on cancel.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;

namespace MineNo
{
    /// <summary>
    /// Interaction logic for ForceUpdatePasswordWindow.xaml
    /// </summary>
    public partial class ForceUpdatePasswordWindow : Window
    {
        public ForceUpdatePasswordWindow()
        {
            InitializeComponent();
        }

        private void TxtPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Assigning Text raises TextChanged again, but the second pass finds nothing to strip,
            // so the recursion stops after one extra call.
            txtPassword.Text = Regex.Replace(txtPassword.Text, "[^0-9]+", ""); 
        }

        private void btnPCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();

        }

        private void btnPassword_Click(object sender, RoutedEventArgs e)
        {
            Int32 PasswordNumber = 0;
            string Password = txtPassword.Text;

            PasswordUpdateStatus.Text = String.Empty;
            // If TryParse fails, PasswordNumber stays 0. A digit string longer than Int32 allows,
            // such as 99999999999, therefore counts as a wrong password.
            Int32.TryParse(txtPassword.Text, out PasswordNumber);

            if (string.IsNullOrEmpty(txtPassword.Text))
            {
                PasswordUpdateStatus.Text = "Please Enter Password....";
            }
            else if (PasswordNumber != 6867)
            {
                PasswordUpdateStatus.Text = "Wrong Password Entered....";
            }
            else if (PasswordNumber == 6867)
            {
                // Setting DialogResult on a window shown with ShowDialog closes it, so no Close
                // call is needed here.
                this.DialogResult = true;
            }
        }
    }
}
