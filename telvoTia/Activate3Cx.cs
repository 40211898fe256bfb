/*
 * Lets the user activate or drop a license through a web form. OnLoad fills the country list from
 * an embedded XML resource, loads the license file under the app data path into one Licence
 * object, and shows its parameters. The activate handler checks the input fields in a fixed order
 * and stops at the first bad one; only then does DoActivation call license.Activate. Depending on
 * the result it saves the file, reloads the shared hotel license and restarts the hotel service,
 * or maps the error text to a message. The free-version button deletes the file and reloads it,
 * and cancel swaps in the rooms view.
 */
using System;
using System.ComponentModel;
using Gizmox.WebGUI.Common;
using Gizmox.WebGUI.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using cmStatus;
using LoggerNet;
using telvoTia.Base_Controls;

namespace telvoTia
{
	public partial class Activate3Cx : Base_Controls.BaseControl
	{

		/// <summary>
		/// Created once in the constructor and reused by OnLoad and both button handlers, so it
		/// holds whatever was last loaded or activated.
		/// </summary>
		Licence license;

		/// <summary>
		/// Set only in OnLoad, so the button handlers depend on OnLoad having run first.
		/// </summary>
		private string _licFile;

		public Activate3Cx()
		{
			InitializeComponent();
			license = new Licence();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			LoadCountries();

			_licFile = Path.Combine(Utilities.AppDataPath, Utilities.LicPath);
			license.LoadLicenceFile(_licFile);

			// Downgrading is offered only when the loaded license is a hotel product that is also
			// enabled.
			freeVersButton.Enabled = license.isHotelProduct() && license.isHotelEnabled();

			// Appends "PMS" to the product name when isHotelPMS is true.
			productLabel.Text = license.GetParam("product") + (license.isHotelPMS() ? "PMS" : ""); 
			versNumberLabel.Text = license.GetParam("majorversion");
			supportLabel.Text = license.GetParam("support");
			upgradeInsLabel.Text = license.GetParam("maintenance");
			licKeyLabel.Text = license.GetParam("licensekey");
		}

		private void activateButton_Click(object sender, EventArgs e)
		{
			// Each field is checked in turn, and the first failure marks that field and returns.
			// Fields checked earlier are cleared; later fields keep whatever mark they had before.
			if (licKeyTextBox.Text == String.Empty)
			{
				Utilities.SetError(licKeyTextBox, licenseLabel);
				MessageBox.Show(Language.GetTranslation("license.keyinvalid"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else Utilities.ClearError(licKeyTextBox, licenseLabel);

			if (companyTextBox.Text == String.Empty)
			{
				Utilities.SetError(companyTextBox, companyLabel);
				MessageBox.Show(Language.GetTranslation("license.companyinvalid"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else Utilities.ClearError(companyTextBox, companyLabel);

			if (contactTextBox.Text == String.Empty)
			{
				Utilities.SetError(contactTextBox, contactLabel);
				MessageBox.Show(Language.GetTranslation("license.nameinvalid"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else Utilities.ClearError(contactTextBox, contactLabel);

			// Needs a non-empty address that also matches Utilities.EmailRegEx.
			if (emailTextBox.Text == String.Empty || !(Utilities.EmailRegEx.IsMatch(emailTextBox.Text)))
			{
				MessageBox.Show(Language.GetTranslation("license.mailinvalid"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				Utilities.SetError(emailTextBox, emailLabel);
				return;
			}
			else Utilities.ClearError(emailTextBox, emailLabel);

			// telRegex is not anchored at the end, so only the start of the text is checked: "+49
			// abc" passes, while "abc" or an empty box fails.
			if (!telRegex.IsMatch(phoneTextBox.Text))
			{
				Utilities.SetError(phoneTextBox, phoneLabel);
				MessageBox.Show(Language.GetTranslation("license.phonenoinvalid"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else Utilities.ClearError(phoneTextBox, phoneLabel);

			// Index 0 is the "<select>" placeholder added by LoadCountries, so leaving it selected
			// counts as no country chosen.
			if (countryComboBox.SelectedIndex == 0)
			{
				Utilities.SetError(countryComboBox, countryLabel);
				MessageBox.Show(Language.GetTranslation("license.countryinvalid"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else Utilities.ClearError(countryComboBox, countryLabel);

			// The reseller name is required and may have at most 45 characters, so 46 characters
			// are rejected.
			if (ressellerTextBox.Text == String.Empty)
			{
				Utilities.SetError(ressellerTextBox, ressellerLabel);
				MessageBox.Show(Language.GetTranslation("activ.gr4.resellerr"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else if (ressellerTextBox.Text.Length > 45)
			{
				Utilities.SetError(ressellerTextBox, ressellerLabel);
				MessageBox.Show(Language.GetTranslation("activ.grp4.resellercharerr"), Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else Utilities.ClearError(ressellerTextBox, ressellerLabel);
			// The cursor is reset on both paths, and any exception from DoActivation is shown with
			// this control's type name and the exception message.
			try
			{
				this.Cursor = Cursors.WaitCursor;
				DoActivation();
				this.Cursor = Cursors.Default;
			} catch (System.Exception ex)
			{
				this.Cursor = Cursors.Default;
				MessageBox.Show(Language.GetTranslation("An exception occurred ")
					+ this.GetType().Name + " Error: " + ex.Message,
					Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		private void DoActivation()
		{
			// The text values are trimmed before they are sent. The country validation above
			// guarantees that SelectedItem is one of the Country entries with an ID.
			if (license.Activate(licKeyTextBox.Text.Trim(),
			                     companyTextBox.Text.Trim(),
			                     contactTextBox.Text.Trim(),
			                     emailTextBox.Text.Trim(),
			                     phoneTextBox.Text.Trim(),
			                     (countryComboBox.SelectedItem as Country).ID, _licFile, ressellerTextBox.Text.Trim()))
			{
				// A successful call still has three outcomes: an enabled hotel license, a hotel
				// license that is not enabled, or a product that is not a hotel product.
				if (license.isHotelProduct() && license.isHotelEnabled())
				{
					productLabel.Text = license.GetParam("product") + (license.isHotelPMS() ? "PMS" : "");
					versNumberLabel.Text = license.GetParam("majorversion");
					supportLabel.Text = license.GetParam("support");
					upgradeInsLabel.Text = license.GetParam("maintenance");
					licKeyLabel.Text = license.GetParam("licensekey");
					string sMessage = license.Error();
					freeVersButton.Enabled = true;
					// The file is saved before the shared Utilities.HotelLicence is reloaded from
					// it, so the rest of the program sees the new license.
					license.saveLicenceFile(_licFile);

					Utilities.HotelLicenceLoaded = Utilities.HotelLicence.LoadLicenceFile(_licFile);

					MessageBox.Show((license.isHotelPMS() ? "PMS " : "")
					                + Language.GetTranslation("license.activsuccess"),
					                Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK,
					                MessageBoxIcon.Information);
					// A failed service restart only produces a warning; the activation and the
					// saved file remain in place.
					try
					{
						Utilities.RestartHotelServ();
					}
					catch
					{
						MessageBox.Show(Language.GetTranslation("license.errorrestart"), Language.GetTranslation("3CX Interface"),
						                MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}

					Log.Info((license.isHotelPMS() ? "PMS " : "") + "License activated successful");

				}
				else if (license.isHotelProduct() && !license.isHotelEnabled())
				{
					MessageBox.Show(Language.GetTranslation("license.revoked"),
					                Language.GetTranslation("3CX Interface"),
					                MessageBoxButtons.OK,
					                MessageBoxIcon.Information);
				}
				else if (!license.isHotelProduct())
				{
					MessageBox.Show(Language.GetTranslation("license.invalid"),
					                Language.GetTranslation("3CX Interface"),
					                MessageBoxButtons.OK, MessageBoxIcon.Information);
					// For a product that is not a hotel product the license file is removed. A
					// failed delete is only logged, not shown to the user.
					if (File.Exists(_licFile))
						try
						{
							File.Delete(_licFile);
						}
						catch (Exception emp)
						{
							Log.Error("Error when deleting the invalid license");
							Log.Exception(emp);
						}
				}
			}
			else
			{
				string sErrorMessage = license.Error();
				string[] errmsgItems = sErrorMessage.Split(' ');

				// The error text is matched by substring, in this order. For example, "code 140"
				// falls into the server-error branch because it contains "14".
				if (sErrorMessage.Contains("103"))
				{
					MessageBox.Show(Language.GetTranslation("license.oldkey"),
						Language.GetTranslation("3CX Interface"),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (sErrorMessage.Contains("14") || sErrorMessage.Contains("14") ||
					sErrorMessage.Contains("15") ||
					sErrorMessage.Contains("16") || sErrorMessage.Contains("17") ||
					sErrorMessage.Contains("18") ||
					sErrorMessage.Contains("19") || sErrorMessage.Contains("20") ||
					sErrorMessage.Contains("21") ||
					sErrorMessage.Contains("22"))
				{
					MessageBox.Show(Language.GetTranslation("license.servererr"),
						Language.GetTranslation("3CX Interface"),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (sErrorMessage.Contains("not found"))
				{
					MessageBox.Show(Language.GetTranslation("license.unexpkey"),
						Language.GetTranslation("3CX Interface"),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					// Unrecognised errors show the raw license error text after the translated
					// prefix.
					MessageBox.Show(Language.GetTranslation("license.unexperr") + " " +
						sErrorMessage, Language.GetTranslation("3CX Interface"),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
				}

			}

		}

		/// <summary>
		/// Deletes the license file and reloads it. If nothing can be loaded, the button is
		/// disabled and the downgrade counts as successful. The labels and the shared hotel license
		/// are then refreshed from the same path either way.
		/// </summary>
		private void freeVersButton_Click(object sender, EventArgs e)
		{
			try
			{
				File.Delete(_licFile);
				freeVersButton.Enabled = license.LoadLicenceFile(_licFile);

				if (!freeVersButton.Enabled)
				{
					MessageBox.Show(Language.GetTranslation("license.downgradesucc"),
						Language.GetTranslation("3CX Interface"),
						 MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(Language.GetTranslation("license.downgradefail"),
						Language.GetTranslation("3CX Interface"),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
					productLabel.Text = license.GetParam("product");
				}
				productLabel.Text = license.GetParam("product");
				versNumberLabel.Text = license.GetParam("majorversion");
				supportLabel.Text = license.GetParam("support");
				upgradeInsLabel.Text = license.GetParam("maintenance");
				licKeyLabel.Text = license.GetParam("licensekey");
				Utilities.HotelLicenceLoaded = Utilities.HotelLicence.LoadLicenceFile(_licFile);
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(Language.GetTranslation("An exception occurred ")
					+ this.GetType().Name + " Error: " + ex.Message,
					Language.GetTranslation("3CX Interface"), MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Inserts a placeholder with an empty ID at index 0, then adds one entry per Country
		/// element under the root of the embedded countries.xml. An element without an ID attribute
		/// makes the attribute lookup null and throws.
		/// </summary>
		private void LoadCountries()
		{
			countryComboBox.Items.Insert(0, new Country(String.Empty, "<select>"));
			countryComboBox.SelectedIndex = 0;
			System.Xml.XmlDocument doc = new XmlDocument();
			using (Stream countries = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("telvoTia.countries.xml"))
			{
				doc.Load(countries);
			}
			XmlNodeList xnl = doc.DocumentElement.SelectNodes("Country");

			foreach (XmlNode xn in xnl)
			{
				countryComboBox.Items.Add(new Country(xn.Attributes["ID"].Value, xn.InnerText));
			}
		}

		/// <summary>
		/// Looks three parents up for the main form. If it is not found nothing happens; otherwise
		/// the parent panel's content is replaced with the all-rooms view.
		/// </summary>
		public void GoHome()
		{
			PhoneSysMainForm tw = Parent.Parent.Parent as PhoneSysMainForm;
			if (tw != null)
			{
				RoomsCtrl newControl = new RoomsCtrl(NodeType.AllRooms, tw);
				Utilities.ControlToPanel(Parent as Panel, newControl);
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			GoHome();
		}

		/// <summary>
		/// Matches an optional "+" followed by at least one digit at the start of the text. It is
		/// static, so every instance of this control shares it.
		/// </summary>
		private static Regex telRegex = new Regex(@"^\+?(\d+\s*)");

	}
}
