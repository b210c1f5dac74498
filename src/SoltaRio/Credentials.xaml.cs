/*
 * Sends the user id and password as form fields to the enrollment service and reads the JSON
 * answer. On success the answer becomes a ScepConfig, the CA certificates are fetched from that
 * SCEP server's GetCACert operation, and the page navigates to Setup with both. On an error status
 * the body is read as an ErrorObject, and ErrorMessage.ValidateErrorObj fills ErrMsgBox from it.
 * Any exception shows its message, and the inner exception's message, in the same box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;

namespace SoltaRio
{
    /// <summary>
    /// Interaction logic for Credentials.xaml
    /// </summary>
    public partial class Credentials : Page
    {
        private const string InstallerConfigurationUri = "https://enrollment.vendor.example/InstallerConfiguration";

        public Credentials()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An async void handler's errors cannot reach a caller, so everything is caught inside and
        /// shown in ErrMsgBox.
        /// </summary>
        private async void Button_Next(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing and hiding the box first keeps an earlier attempt's message from
                // showing while a new one runs.
                ErrMsgBox.Text = string.Empty;
                ErrMsgBox.Visibility = System.Windows.Visibility.Hidden;

                // One client serves both the configuration request and the GetCACert request, and
                // it is disposed when the handler ends.
                using (HttpClient client = new HttpClient())
                {
                    FormUrlEncodedContent credentials = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        { "userId", UserId.Text },
                        { "password", Password.Password }
                    });
                    HttpResponseMessage response = await client.PostAsync(InstallerConfigurationUri, credentials);
                    // The body is read before the status is checked because both branches
                    // deserialize it, each into its own type.
                    Stream body = await response.Content.ReadAsStreamAsync();

                    if (response.IsSuccessStatusCode)
                    {
                        ScepConfig scepConfig = (ScepConfig)new DataContractJsonSerializer(typeof(ScepConfig)).ReadObject(body);

                        // Die Zertifikate der CA als PKCS#7
                        HttpResponseMessage caResponse = await client.GetAsync(scepConfig.scepUri + "?operation=GetCACert");
                        // A failing GetCACert status throws here, so Setup is never reached
                        // without a CA chain.
                        caResponse.EnsureSuccessStatusCode();
                        X509Certificate2Collection caCertChain = new X509Certificate2Collection();
                        caCertChain.Import(await caResponse.Content.ReadAsByteArrayAsync());

                        NavigationService.Navigate(new Setup(scepConfig, caCertChain));
                    }
                    else
                    {
                        // An error body that lacks an ErrorObject member throws and is shown
                        // through the catch instead.
                        ErrorObject errorObject = (ErrorObject)new DataContractJsonSerializer(typeof(ErrorObject)).ReadObject(body);
                        ErrorMessage.ValidateErrorObj(ErrMsgBox, errorObject, response);
                        ErrMsgBox.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsgBox.Text = ex.Message;
                // The inner exception's message, when present, is appended after a blank line,
                // since wrapping exceptions may keep the cause there.
                if (ex.InnerException != null)
                    ErrMsgBox.Text += "\n\n" + ex.InnerException.Message;
                ErrMsgBox.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void Button_Exit(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
