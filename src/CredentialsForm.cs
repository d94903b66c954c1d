/*
 * Builds a fixed-size dialog with a masked text box for the password and OK and Cancel buttons
 * that close it with the matching DialogResult; Password then returns what was typed.
 */
using System;
using System.Windows.Forms;

namespace SimpleServiceManager
{
    // Asks for the password of the user that the service is to run as
    public class CredentialsForm : Form
    {
        TextBox passwordBox = new TextBox();

        public CredentialsForm(String username)
        {
            Text = "SimpleServiceManager";
            Width = 320;
            Height = 150;

            Label label = new Label();
            label.Text = "Password for " + username;
            label.SetBounds(10, 10, 280, 20);

            passwordBox.UseSystemPasswordChar = true;
            passwordBox.SetBounds(10, 35, 280, 20);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(130, 70, 75, 25);

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(215, 70, 75, 25);

            // Enter acts as OK and Escape as Cancel, so the dialog also closes with the matching
            // result from the keyboard.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { label, passwordBox, ok, cancel });
        }

        public String Password
        {
            get { return passwordBox.Text; }
        }
    }
}
