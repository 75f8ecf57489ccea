/*
 * A modal dialog that collects a password and exposes it only as a hex string of the SHA-1 digest
 * of its UTF-8 bytes. OK and Cancel set DialogResult to true or false and close the window, so
 * Password is meant to be read after the dialog returns true.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using GarraLia.Utils.Extensions.Core;


namespace ShowConfig
{
    /// <summary>
    /// EnterPassword.xaml 的交互逻辑
    /// </summary>
    public partial class EnterPassword : Window
    {

        public EnterPassword()
        {
            InitializeComponent();
        }

        public string Password
        {
            get
            {
                // The secure string is copied into unmanaged memory so it can be read as a managed
                // string, and that buffer is zeroed and freed right after the copy.
                var ptr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(PasswordText.SecurePassword);
                string str = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);

                byte[] result = System.Text.Encoding.UTF8.GetBytes(str);
                using (var sha1 = SHA1.Create())
                {
                    // Passing the whole buffer to TransformFinalBlock hashes it in one step, after
                    // which Hash holds the 20-byte digest.
                    sha1.TransformFinalBlock(result, 0, result.Length);

                    return sha1.Hash.ToHexString();
                }
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }


        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
