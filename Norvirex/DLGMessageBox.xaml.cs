/*
 * Shows a modal message window whose buttons follow a MessageBoxButton value and whose text always
 * carries the machine name as a serial id. The constructor picks which of btnYES, btnNO and btnOK
 * are shown. _ShowDialog fills the serialno, mail and message text blocks by reflection on the
 * window's Content, plays a sound, then blocks until a click handler sets DialogResult, which it
 * maps to Yes or No.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Norvirex
{
    public partial class DLGMessageBox : Window
    {
        public DLGMessageBox(MessageBoxButton style = MessageBoxButton.YesNo)
        {
            InitializeComponent();
            // OK leaves only btnOK. OKCancel hides Yes and No but keeps their layout space. YesNo
            // and YesNoCancel show Yes and No and collapse btnOK, so no case shows all three.
            switch (style)
            {
                case MessageBoxButton.OK:
                    btnYES.Visibility = System.Windows.Visibility.Collapsed;
                    btnNO.Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case MessageBoxButton.OKCancel:
                    btnYES.Visibility = System.Windows.Visibility.Hidden;
                    btnNO.Visibility = System.Windows.Visibility.Hidden;
                    break;

                case MessageBoxButton.YesNo:
                case MessageBoxButton.YesNoCancel:
                    btnYES.Visibility = System.Windows.Visibility.Visible;
                    btnNO.Visibility = System.Windows.Visibility.Visible;
                    btnOK.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }

            txbTitle.Text = App.version;
        }

        public MessageBoxResult _ShowDialog(Window owner, string message, double fontSize = 12, double x = 0, double y = 0)
        {
            // Owner is set only for a visible, non-minimised owner. A null owner is swallowed by
            // the catch, but with a non-zero x or y it is read again below outside the try.
            try
            {
                if ((owner.WindowState != System.Windows.WindowState.Minimized)
                        && (owner.Visibility == System.Windows.Visibility.Visible))
                    this.Owner = owner;
            }
            catch { /*might have owner as a window that is being closed and is not valid, so skip it*/ }
            // x and y place the box from the owner's centre; without them it opens centred on its owner.
            if (x != 0 || y != 0)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = owner.Left + owner.ActualWidth * 0.5 + x;
                Top = owner.Top + owner.ActualHeight * 0.5 + y;
            }
            FontSize = fontSize;

            ((TextBlock)this.Content.GetType().GetProperty("serialno").GetValue(this.Content, null)).Text = System.Environment.MachineName;

            ((TextBlock)this.Content.GetType().GetProperty("mail").GetValue(this.Content, null)).Text =
                "Serial Id: " + ((TextBlock)this.Content.GetType().GetProperty("serialno").GetValue(this.Content, null)).Text
                + "%0D%0AError: " + message + "%0D%0AContact Info: %0D%0AClient Version: " + App.version +  "%0D%0AFirmware Version: " + App.firmwareVersion;
         
            ((TextBlock)this.Content.GetType().GetProperty("message").GetValue(this.Content, null)).Text = message + "\r\r" + "Serial Id: " 
                + ((TextBlock)this.Content.GetType().GetProperty("serialno").GetValue(this.Content, null)).Text;
            SoundPlayer.play("Sounds/exclamation.wav");
            // Blocks until a button sets DialogResult: true from OK or Yes answers Yes, anything else No.
            return base.ShowDialog() == true ? MessageBoxResult.Yes : MessageBoxResult.No;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and ends the wait in
            // _ShowDialog.
            DialogResult = true;
        }

        private void btnYES_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnNO_Click(object sender, RoutedEventArgs e)
        {
            // false maps to MessageBoxResult.No, the same result as closing the window without any
            // button.
            DialogResult = false;
        }
    }

    /// <summary>
    /// The dialog's content: offers its serialno, mail and message text blocks to _ShowDialog.
    /// </summary>
    public class DLGMessageBoxContent : StackPanel
    {
        /// <summary>
        /// FindName looks the name up in this panel's namescope. It returns null when no element
        /// has that name, and the cast throws if the element found is not a TextBlock.
        /// </summary>
        public TextBlock serialno { get { return (TextBlock)FindName("serialno"); } }
        public TextBlock mail { get { return (TextBlock)FindName("mail"); } }
        public TextBlock message { get { return (TextBlock)FindName("message"); } }
    }
}
