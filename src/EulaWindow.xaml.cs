/*
 * Shows the license terms in a dialog whose only positive result is acceptance: the accept button
 * is enabled only while the checkbox is ticked, and clicking it sets DialogResult to true.
 */
using System.Windows;

namespace ShrinkIt;

public partial class EulaWindow : Window
{
    public EulaWindow()
    {
        InitializeComponent();
        Terms.Text =
"""
Fabrikam End User License Agreement

This software is licensed, not sold. By accepting, you agree to these terms.

1. Grant. Fabrikam grants you a personal, non-exclusive, non-transferable license to install and use this application on the number of devices included with your license key.

2. Trial. You may use the application without a license key for 14 days from the first launch on this PC. When the trial ends, the main action stays unavailable until you activate a valid license key.

3. Restrictions. You may not rent, sublicense, or redistribute the application. You may not reverse engineer it except where applicable law forbids that restriction.

4. Ownership. Fabrikam retains all rights in the application. Third-party components remain under their own licenses, listed in THIRD-PARTY-NOTICES.txt.

5. Disclaimer. The software is provided "as is", without warranty of any kind. Fabrikam is not liable for damages arising from use of the software, to the extent permitted by law.

6. Termination. This license ends if you breach it. You can deactivate this PC from inside the app to free a seat for another device.
""";
    }

    /// <summary>
    /// Unticking the box disables the button again, and a null IsChecked counts as unticked.
    /// </summary>
    private void AcceptBox_Changed(object sender, RoutedEventArgs e)
    {
        AcceptButton.IsEnabled = AcceptBox.IsChecked == true;
    }

    /// <summary>
    /// Setting DialogResult closes the dialog and makes ShowDialog return true; closing it any
    /// other way returns a non-true value, which the caller treats as refusal.
    /// </summary>
    private void Accept_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}
