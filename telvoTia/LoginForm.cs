/*
 * Builds a login screen that checks a typed user name and password against the HOTELUSERNAME and
 * HOTELPASSWORD parameters of PhoneSystem.Root. On a match it stores the chosen language in the
 * session, sets a non-persistent forms-authentication cookie and redirects to the default URL. The
 * constructor fills the language list and, while Utilities.DbServerInit is false, copies the
 * configuration-service port, user and password from the main ini file into PhoneSystem. OnLoad
 * then preselects a language from the session or from the LANGUAGE parameter. Button clicks and
 * Enter keys all go through LoginButton_Click, which validates the fields before calling
 * UserLogin.
 */
#region Using Directives

using System;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using TCX.Configuration;
using System.Web.Security;
using System.Collections.Generic;
using telvoTia.Base_Controls;
using KeyEventArgs = Gizmox.WebGUI.Forms.KeyEventArgs;
using Gizmox.WebGUI.Forms.Authentication;

#endregion

namespace telvoTia
{
	/// <summary>
	/// Login Form.
	/// </summary>
	public partial class LoginForm : LogonForm
	{
	    #region Enums

        /// <summary>
        /// Enum for Login Status.
        /// </summary>
        private enum LoginStatus
        {
			/// <summary>
			/// Login Success.
			/// </summary>
            Logged,

			/// <summary>
			/// Incorrect Password.
			/// </summary>
            PassIncorrect,

			/// <summary>
			/// Incorrect Username.
			/// </summary>
            UserIncorrect
        }

        #endregion

	    #region Constructor

	    /// <summary>
		/// Constructor.
		/// </summary>
		public LoginForm()
		{
			InitializeComponent();

			// English goes first with a fixed ini file so that it sits at index 0. An "english"
			// key in AvLAnguages, matched in any case, replaces that entry in place rather than
			// adding a second one; every other language is appended after it.
			languageComboBox.Items.Add(new GenericComboItem("English", "strings_hotelApp_en.ini"));
			foreach (KeyValuePair<string, string> kvp in Utilities.AvLAnguages)
			{
                if (kvp.Key.ToLower() == "english")
                {
                    languageComboBox.Items[0] = new GenericComboItem(kvp.Key, kvp.Value);
                }
                else
                {
                    languageComboBox.Items.Add(new GenericComboItem(kvp.Key, kvp.Value));
                }
			}
			languageComboBox.SelectedIndex = 0;

			// Utilities.DbServerInit is a shared flag, so only the first form created while it is
			// false reads the ini file. Later forms reuse the values already set on PhoneSystem.
			if (!Utilities.DbServerInit)
			{
				string iniFile = System.IO.Path.Combine(Utilities.AppPath, Utilities.MainIniFile);
                string sValue = Utilities.GetPrivateProfileSectString("ConfService", "ConfPort", iniFile, string.Empty);
                int configurationPort = 0;
                // A missing, blank or non-numeric ConfPort leaves CfgServerPort unchanged. For
                // example, " 1234 " is trimmed and parsed to 1234.
                if (!String.IsNullOrEmpty(sValue))
                {
                    if (Int32.TryParse(sValue.Trim(), out configurationPort))
                    {
                        PhoneSystem.CfgServerPort = configurationPort;
                    }
                }
                sValue = Utilities.GetPrivateProfileSectString("ConfService", "confUser", iniFile, string.Empty);
                // An empty confUser or confPass keeps whatever PhoneSystem already holds.
                if (!String.IsNullOrEmpty(sValue))
                {
                    PhoneSystem.CfgServerUser = sValue;
                }
                sValue = Utilities.GetPrivateProfileSectString("ConfService", "confPass", iniFile, string.Empty);
                if (!String.IsNullOrEmpty(sValue))
                {
                    PhoneSystem.CfgServerPassword = sValue;
                }
                Utilities.DbServerInit = true;
			}
		}
	    #endregion

	    #region Form Load

	    /// <summary>
		/// Form load.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			setLoginForm();
			linkLabel1.RegisterClientAction("open", new[] { "http://www.contoso-telephony.example" });
			base.OnLoad(e);
		}

	    #endregion

	    #region Event Handlers

	    /// <summary>
		/// Login Button Click.
		/// </summary>
		private void LoginButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (!validateUserLogin())
				{
					return;
				}

				switch (UserLogin(userNameTextBox.Text, passwordTextBox.Text))
				{
					case LoginStatus.Logged:
                        {
                            // The item's value is the ini file name, for example
                            // "strings_hotelApp_en.ini" for the first entry. Saving it in the
                            // session lets setLoginForm preselect it the next time this form
                            // loads.
                            Session["language"] = ((GenericComboItem)languageComboBox.SelectedItem).value.ToString();
                            FormsAuthentication.SetAuthCookie(userNameTextBox.Text, false);
                            Context.Redirect(FormsAuthentication.DefaultUrl);
                            break;
                        }

					// Both mismatch cases show the same message.
					case LoginStatus.UserIncorrect:
						MessageBox.Show(Language.GetTranslation("The user name or password is incorrect"), Language.GetTranslation("Login"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						break;

					case LoginStatus.PassIncorrect:
						MessageBox.Show(Language.GetTranslation("The user name or password is incorrect"), Language.GetTranslation("Login"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						break;
				}
			}
			catch (Exception ex)
			{
				// Errors from UserLogin, the cookie or the redirect end here as a dialog and do
				// not propagate.
				MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error: " + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

	    #endregion

	    #region Supporting methods

	    private void setLoginForm()
		{
			try
			{
				// Set version.
				versionLabel.Text += Utilities.sVersion;

                // A language saved by an earlier successful login takes precedence over the phone
                // system's LANGUAGE parameter.
                if (Session["language"] != null)
                {
                    SetCurrentLanguage(Session["language"].ToString().Trim());
                }
                else
                {
                    Parameter languageParam = PhoneSystem.Root.GetParameterByName("LANGUAGE");
                    if (languageParam != null)
                    {
                        SetCurrentLanguage(languageParam.Value.Trim());
                    }
                }

                //set default language to english
                if (languageComboBox.SelectedItem == null)
                {
                    // This selects only an item whose value is exactly "en". If no item matches,
                    // the selection stays unchanged.
                    SetCurrentLanguage("en");
                }
                userNameTextBox.Text = "";
				passwordTextBox.Text = "";
				userNameTextBox.Focus();
			}
			catch (Exception ex)
			{
				MessageBox.Show(Language.GetTranslation("An exception occurred ") + GetType().Name + " Error: " + ex.Message, Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

        /// <summary>
        /// Compares each item's value string exactly, which is case-sensitive, and selects the
        /// first match. If nothing matches, the current selection is left as it is.
        /// </summary>
        private void SetCurrentLanguage(string language)
        {
            foreach (GenericComboItem item in languageComboBox.Items)
            {
                if (item.value.ToString().Equals(language))
                {
                    languageComboBox.SelectedItem = item;
                    break;
                }
            }
        }

	    /// <summary>
	    /// Any exception from opening the link is discarded.
	    /// </summary>
	    private void pictureBox2_Click(object sender, EventArgs e)
	    {
	        try
	        {
	            Utilities.OpenLinkNewTab("http://www.contoso-telephony.example");
	        }
	        catch (Exception)
	        {
	        }
	    }

	    /// <summary>
		/// Validate Login Information.
		/// </summary>
		private bool validateUserLogin()
		{
			// Checks the user name before the password, so each click flags only the first empty
			// field. A field's error marker is cleared once that field passes.
			if (userNameTextBox.Text == string.Empty)
			{
				MessageBox.Show(Language.GetTranslation("Please enter an username."), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Utilities.SetError(userNameTextBox, userNameLabel);
				return false;
			}

			Utilities.ClearError(userNameTextBox, userNameLabel);

			if (passwordTextBox.Text == string.Empty)
			{
				MessageBox.Show(Language.GetTranslation("Please enter a Password"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Utilities.SetError(passwordTextBox, passLabel);
				return false;
			}

			Utilities.ClearError(passwordTextBox, passLabel);

			return true;
		}

		/// <summary>
		/// Validate User's Login.
		/// </summary>
		private LoginStatus UserLogin(string userName, string userPassword)
		{

			try
			{
				PhoneSystem root = PhoneSystem.Root;
				Parameter userNameParam;
				Parameter passwordParam;


				userNameParam = root.GetParameterByName("HOTELUSERNAME");
				passwordParam = root.GetParameterByName("HOTELPASSWORD");

				// Without the admin credentials in the phone system, no one logs in.
				if (userNameParam == null || passwordParam == null)
				{
					return LoginStatus.UserIncorrect;
				}

				// Both comparisons are exact and case-sensitive. For example, a stored "admin" and
				// a typed "Admin" give UserIncorrect, while a right name with a wrong password
				// gives PassIncorrect.
				if (userNameParam.Value.Equals(userName))
				{
					if (passwordParam.Value.Equals(userPassword))
					{
						return LoginStatus.Logged;
					}

					return LoginStatus.PassIncorrect;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			// Reached when the typed user name does not equal the stored one.
			return LoginStatus.UserIncorrect;
		}

		/// <summary>
		/// Enter in the language list, the text boxes or the button runs a full login attempt with
		/// the current field values. The sender is passed as null.
		/// </summary>
		private void EnterKeyDown(object objSender, KeyEventArgs objArgs)
		{
			LoginButton_Click(null, EventArgs.Empty);
		}

		#endregion
	}
}
