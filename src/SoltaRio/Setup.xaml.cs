/*
 * Runs the wizard's certificate enrollment step against a SCEP server. Once the page has loaded,
 * GetUserCert builds a PKCS#10 request with a new user key, encrypts it for a certificate from the
 * CA chain, signs it with a short-lived self-signed certificate and sends it by HTTP GET. The
 * signed reply is checked against the same CA chain and its status is shown. On success the
 * decrypted certificate is installed in the user context and the page moves to Finish. Both fields
 * are set only by the two-argument constructor, and the enrollment path needs them; failures
 * re-enable the Back and Exit buttons.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Linq;
using CERTENROLLLib;
using X509KeyUsageFlags = CERTENROLLLib.X509KeyUsageFlags;
using System.Net.Http;
using System.Net;
using System.Windows.Input;

namespace SoltaRio
{
    /// <summary>
    /// Interaction logic for Setup.xaml
    /// </summary>
    public partial class Setup : Page
    {
        /// <summary>
        /// Supplies the subject, challenge, server URI and enrollment type used during enrollment,
        /// and is passed on unchanged to Finish.
        /// </summary>
        private ScepConfig _scepConfig;
        /// <summary>
        /// CA certificates: one of them is the encryption recipient, and together they are the only
        /// accepted signers of the server reply.
        /// </summary>
        private X509Certificate2Collection _caCertChain;

        public Setup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The enrollment path relies on this constructor; the parameterless one leaves both fields
        /// null, so GetUserCert would throw on its first use of _scepConfig.
        /// </summary>
        public Setup(ScepConfig scepConfig, X509Certificate2Collection caCertChain)
        {
            InitializeComponent();
            _scepConfig = scepConfig;
            _caCertChain = caCertChain;
        }

        /// <summary>
        /// Moves on to Finish with the same configuration, whatever state the enrollment is in.
        /// </summary>
        private void Mouse_Click(object sender, RoutedEventArgs e)
        {
            Finish finish = new Finish(_scepConfig);
            NavigationService.Navigate(finish);
        }

        /// <summary>
        /// Goes back to a fresh Credentials page; nothing is carried over from this page.
        /// </summary>
        private void Button_Back(object sender, RoutedEventArgs e)
        {
            Credentials creds = new Credentials();
            NavigationService.Navigate(creds);
        }

        private void Button_Exit(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Queuing at ContextIdle lets the dispatcher finish loading and rendering first, so the
        /// page is visible before key generation and request building block the UI thread.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Zum Anzeigen der InfoMsg wird der Rest im dispatcher gestartet
            this.Dispatcher.BeginInvoke(
                new Action(() => { GetUserCert(); }),
                 System.Windows.Threading.DispatcherPriority.ContextIdle, null);

        }

        /// <summary>
        /// Drives the whole enrollment on the UI thread. Being async void, it must catch its own
        /// exceptions, so each failure ends in ErrMsgBox with Back and Exit enabled. The awaited
        /// GET is the only step that yields the thread.
        /// </summary>
        private async void GetUserCert()
        {
            try
            {
                //Vars an Anfang der async Funktion.
                byte[] scepResponse = null;

                ErrMsgBox.Text = string.Empty;
                ErrMsgBox.Visibility = System.Windows.Visibility.Hidden;

                // The request is built and enveloped first, and the temporary signer certificate
                // is created after it; that certificate signs the message, and the reply is later
                // decrypted with it.
                string pkcs10Base = createCsr();
                byte[] encryptedMessage = CreateEnvelopedDataPkcs7(pkcs10Base);
                // localPrivateKey wird in getSignerCert befüllt.
                // signerCert ist ein temporäres, selbst signiertes Zertifikat.
                CX509PrivateKey localPrivateKey = new CX509PrivateKey();
                // localPrivateKey is passed by reference so this method keeps the key object and
                // can delete it once the reply has been handled.
                X509Certificate2 signerCert = getSignerCert(ref localPrivateKey, _scepConfig.scepCertSubject);
                // The signed message is Base64-encoded and then percent-escaped, because
                // characters such as '+', '/' and '=' would otherwise change meaning in the query
                // string.
                string getCertMessage = Uri.EscapeDataString(Convert.ToBase64String(createSignedDataPkcs7(encryptedMessage, signerCert)));

                ErrMsgBox.Text = string.Empty;
                ErrMsgBox.Visibility = System.Windows.Visibility.Hidden;

                InfoMsg.Text = "Sende Zertifikatsrequest an Trustcenter";
                InfoMsg.Visibility = System.Windows.Visibility.Visible;
                Spinner.Visibility = System.Windows.Visibility.Visible;

                // Send the message to the server
                using (HttpClient client = new HttpClient())
                {
                    // The request travels as the message parameter of a GET, with
                    // operation=PKIOperation appended to the configured URI.
                    HttpResponseMessage response = await client.GetAsync(_scepConfig.scepUri + "?operation=PKIOperation&message=" + getCertMessage);
                    // A non-success status throws HttpRequestException, which the general catch
                    // below handles rather than the WebException branch.
                    response.EnsureSuccessStatusCode();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The whole body is copied into memory because parseScepResponse decodes
                        // it as one DER-encoded SignedCms.
                        response.Content.ReadAsStreamAsync().Result.CopyTo(ms);
                        scepResponse = ms.ToArray();
                    }
                }

                // Verify the response
                X509Certificate2Collection dummyCertCollection = new X509Certificate2Collection(signerCert);
                // The temporary certificate is wrapped in a collection so the enveloped payload of
                // the reply can be decrypted with its private key. Returns null for every status
                // other than 0, and throws on a bad signature.
                string myCert = parseScepResponse(scepResponse, dummyCertCollection);

                // temporäres signerCert aus dem Store löschen
                X509Store myStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                // Removes the temporary certificate that getSignerCert installed in the current
                // user's personal store, and then deletes its key; this is reached only when
                // parsing did not throw.
                myStore.Open(OpenFlags.ReadWrite);
                myStore.Remove(signerCert);
                myStore.Close();

                // Löschen des mit getSignerCert() erstellten Key
                localPrivateKey.Delete();

                // myCert holds the Base64 certificate data decrypted from the reply; null means
                // the status was not 0 and parseScepResponse has already shown why.
                if (myCert != null)
                {
                    ErrMsgBox.Visibility = System.Windows.Visibility.Hidden;
                    InfoMsg.Text = "Zertifikatsrequest erfolgreich gesendet";
                    Spinner.Visibility = System.Windows.Visibility.Hidden;
                    InfoMsg.Visibility = System.Windows.Visibility.Visible;

                    CX509Enrollment objEnroll = new CX509Enrollment();
                    objEnroll.Initialize(X509CertificateEnrollmentContext.ContextUser);
                    // Installs the returned certificate in the user context. The
                    // AllowUntrustedRoot flag lets installation proceed when the chain ends in a
                    // root that is not trusted locally.
                    objEnroll.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedRoot, myCert, EncodingType.XCN_CRYPT_STRING_BASE64, null);
                    ErrMsgBox.Visibility = System.Windows.Visibility.Hidden;
                    InfoMsg.Text = "Zertifikat installiert";
                    Spinner.Visibility = System.Windows.Visibility.Hidden;
                    InfoMsg.Visibility = System.Windows.Visibility.Visible;
                    Finish finish = new Finish(_scepConfig);
                    NavigationService.Navigate(finish);
                }
                else
                {
                    InfoMsg.Text = "Zertifikatsrequest gescheitert";
                    Spinner.Visibility = System.Windows.Visibility.Hidden;
                    InfoMsg.Visibility = System.Windows.Visibility.Visible;
                    // After a non-zero status the page stays as it is, and the user can only leave
                    // by Back or Exit.
                    btnZurück.IsEnabled = true;
                    btnBeenden.IsEnabled = true;
                }
            }
            catch (WebException ex)
            {
                // Only a ProtocolError status updates the page; the server's error body, when
                // non-empty, is shown beneath the exception message.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    string errRes = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();

                    if (errRes.Length > 0)
                    {
                        ErrMsgBox.Text = ex.Message + "\n" + errRes;
                    }
                    else
                    {
                        ErrMsgBox.Text = ex.Message;
                    }

                    InfoMsg.Visibility = System.Windows.Visibility.Hidden;
                    ErrMsgBox.Visibility = System.Windows.Visibility.Visible;
                    btnZurück.IsEnabled = true;
                    btnBeenden.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Catches all other failures, including those rethrown by createCsr and
                // getSignerCert after they have already filled ErrMsgBox; this handler writes the
                // same message again.
                ErrMsgBox.Text = ex.Message;
                if (ex.InnerException != null)
                    ErrMsgBox.Text += "\n\n" + ex.InnerException.Message;
                InfoMsg.Visibility = System.Windows.Visibility.Hidden;
                Spinner.Visibility = System.Windows.Visibility.Hidden;
                ErrMsgBox.Visibility = System.Windows.Visibility.Visible;
                btnZurück.IsEnabled = true;
                btnBeenden.IsEnabled = true;
            }
        }

        /// <summary>
        /// Creates a new 2048-bit key in the user context and wraps it in a PKCS#10 request. The
        /// request carries the configured subject, the key-usage and enhanced-key-usage extensions
        /// and the challenge password attribute, and is returned Base64-encoded. On failure the
        /// method shows the error and rethrows.
        /// </summary>
        private string createCsr()
        {
            CX509CertificateRequestPkcs10 objPkcs10 = new CX509CertificateRequestPkcs10();
            CX509PrivateKey objPrivateKey = new CX509PrivateKey();
            CX500DistinguishedName objDN = new CX500DistinguishedName();
            CX509Enrollment objEnroll = new CX509Enrollment();
            CObjectIds objObjectIds = new CObjectIds();
            CObjectId clientAuthOid = new CObjectId();
            CObjectId challengePasswordOid = new CObjectId();
            CX509ExtensionKeyUsage pX509ExtKeyUsage = new CX509ExtensionKeyUsage();
            CX509ExtensionEnhancedKeyUsage pX509ExtEKeyUsage = new CX509ExtensionEnhancedKeyUsage();

            try
            {
                // See http://msdn.microsoft.com/en-us/library/aa378921.aspx for information on CSP types
                objPrivateKey.ProviderName = "Microsoft Enhanced Cryptographic Provider v1.0";

                // You can set the KeySpec to 1 for the AT_KEYEXCHANGE encryption key type.
                // This type is required for deprecated encryption algorithms such as DES (e.g., used when connecting to a WLAN)
                // Alternatively, you can also create AT_SIGNATURE (2) keys, which can be used for encryption and signing.
                // AT_SIGNATURE keys are used for E-Mail encryption and signing and are more flexible than AT_KEYEXCHANGE keys.
                objPrivateKey.Length = 2048;
                // The key is created as an exchange key with all usages allowed, in the user store
                // rather than the machine store.
                objPrivateKey.KeySpec = X509KeySpec.XCN_AT_KEYEXCHANGE;
                objPrivateKey.KeyUsage = X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_ALL_USAGES;
                objPrivateKey.MachineContext = false;
                objPrivateKey.Create();

                // Initialising from the already created key makes the request's public key that of
                // objPrivateKey.
                objPkcs10.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextUser, objPrivateKey, "");

                // scepCertSubject is parsed as an X.500 name string; a malformed value throws
                // here.
                objDN.Encode(_scepConfig.scepCertSubject, X500NameFlags.XCN_CERT_NAME_STR_NONE);
                objPkcs10.Subject = objDN;

                // Requests digital signature and key encipherment as the key usages.
                pX509ExtKeyUsage.InitializeEncode(X509KeyUsageFlags.XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE | X509KeyUsageFlags.XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE);
                objPkcs10.X509Extensions.Add((CX509Extension)pX509ExtKeyUsage);

                // This single OID makes up the whole enhanced key usage list.
                clientAuthOid.InitializeFromValue("1.3.6.1.5.5.7.3.2");
                objObjectIds.Add(clientAuthOid);
                pX509ExtEKeyUsage.InitializeEncode(objObjectIds);
                objPkcs10.X509Extensions.Add((CX509Extension)pX509ExtEKeyUsage);

                byte[] challengeBytes = Encoding.ASCII.GetBytes(_scepConfig.scepChallenge);

                challengePasswordOid.InitializeFromValue("1.2.840.113549.1.9.7");

                CX509Attribute objAttribute = new CX509Attribute();
                // The attribute value is given as hex text: a fixed first byte 13, then the
                // challenge length in hex, then each ASCII byte. For challenge "abc" the string is
                // "13 3 61 62 63"; for a 20-character challenge the length part is "14".
                objAttribute.Initialize(challengePasswordOid, EncodingType.XCN_CRYPT_STRING_HEX, "13 " + _scepConfig.scepChallenge.Length.ToString("X") + " " + BitConverter.ToString(challengeBytes).Replace("-", " "));

                // add attribute to attribute list
                CX509Attributes objAttributes = new CX509Attributes();
                objAttributes.Add(objAttribute);

                // add attributes to the CSR object
                CCryptAttribute objAttr = new CCryptAttribute();
                // The attribute list is wrapped in a CCryptAttribute because the request's
                // CryptAttributes collection holds that type.
                objAttr.InitializeFromValues(objAttributes);
                objPkcs10.CryptAttributes.Add(objAttr);

                objEnroll.InitializeFromRequest(objPkcs10);
                return objEnroll.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);
            }
            catch (Exception ex)
            {
                ErrMsgBox.Text = ex.Message;
                if (ex.InnerException != null)
                    ErrMsgBox.Text += "\n\n" + ex.InnerException.Message;
                InfoMsg.Visibility = System.Windows.Visibility.Hidden;
                Spinner.Visibility = System.Windows.Visibility.Hidden;
                ErrMsgBox.Visibility = System.Windows.Visibility.Visible;
                // A bare throw keeps the original stack trace and passes the exception on to
                // GetUserCert.
                throw;
            }
        }

        private byte[] CreateEnvelopedDataPkcs7(string pkcs10RequestData)
        {
            // The recipient is the second-to-last certificate in the CA chain; with fewer than two
            // certificates the index is negative and the collection throws.
            CmsRecipient recipient = new CmsRecipient(_caCertChain[_caCertChain.Count - 2]);

            // The Base64 request from createCsr is decoded back to DER and wrapped as the content
            // to encrypt, labelled with the content type from Oids.Pkcs7.EncryptedData.
            EnvelopedCms envelopedCms = new EnvelopedCms(new ContentInfo(new Oid(Oids.Pkcs7.EncryptedData, "envelopedData"), Convert.FromBase64String(pkcs10RequestData)));
            envelopedCms.Encrypt(recipient);

            return envelopedCms.Encode();
        }

        /// <summary>
        /// Creates a fresh key in objPrivateKey and a self-signed certificate valid from one day
        /// ago to one day ahead, and installs it in the user store. Returns it as an
        /// X509Certificate2 loaded from a PFX, so it carries the private key needed for signing and
        /// for decryption later.
        /// </summary>
        private X509Certificate2 getSignerCert(ref CX509PrivateKey objPrivateKey, string subjectName)
        {
            CX500DistinguishedName objDN = new CX500DistinguishedName();                       // DistinguishedName of temporary cert

            try
            {
                objDN.Encode(subjectName, X500NameFlags.XCN_CERT_NAME_STR_NONE);
                // use the windows CSP 
                objPrivateKey.ProviderName = "Microsoft Enhanced Cryptographic Provider v1.0";
                objPrivateKey.Length = 2048;
                objPrivateKey.KeySpec = X509KeySpec.XCN_AT_KEYEXCHANGE;
                // Plaintext export is allowed so that CreatePFX below can include the private key.
                objPrivateKey.ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG;
                objPrivateKey.MachineContext = false;
                objPrivateKey.Create();

                // Create temporary certificate and install it
                CX509CertificateRequestCertificate objTempCert = new CX509CertificateRequestCertificate();
                // Setting the issuer equal to the subject makes the certificate self-signed with
                // the same key it certifies.
                objTempCert.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextUser, objPrivateKey, string.Empty);
                objTempCert.Subject = objDN;
                objTempCert.Issuer = objDN;
                objTempCert.NotBefore = DateTime.Now.AddDays(-1);
                objTempCert.NotAfter = DateTime.Now.AddDays(1);
                objTempCert.Encode();
                CX509Enrollment objEnroll = new CX509Enrollment();
                objEnroll.InitializeFromRequest(objTempCert);
                string strCertificate = objEnroll.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);
                // The certificate is installed with AllowUntrustedCertificate because no CA
                // vouches for it. It is then exported with an empty password and reloaded with
                // that same empty password.
                objEnroll.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedCertificate, strCertificate, EncodingType.XCN_CRYPT_STRING_BASE64, string.Empty);

                // Temporary certificate enrolled and installed to the local certificate store
                return new X509Certificate2(Convert.FromBase64String(objEnroll.CreatePFX(string.Empty, PFXExportOptions.PFXExportChainWithRoot, EncodingType.XCN_CRYPT_STRING_BASE64)), string.Empty);
            }
            catch (Exception ex)
            {
                ErrMsgBox.Text = ex.Message;
                if (ex.InnerException != null)
                    ErrMsgBox.Text += "\n\n" + ex.InnerException.Message;
                InfoMsg.Visibility = System.Windows.Visibility.Hidden;
                Spinner.Visibility = System.Windows.Visibility.Hidden;
                ErrMsgBox.Visibility = System.Windows.Visibility.Visible;
                throw;
            }
        }

        /// <summary>
        /// Wraps the encrypted request in a SignedCms signed by the temporary certificate and adds
        /// three signed attributes: the message type, a transaction id and a sender nonce. Returns
        /// the DER encoding.
        /// </summary>
        private byte[] createSignedDataPkcs7(byte[] encryptedMessageData, X509Certificate2 signerCert)
        {
            // Create a new instance of the CmsSigner
            CmsSigner objSigner = new CmsSigner(signerCert)
            {
                DigestAlgorithm = new Oid(Oids.Pkcs.MD5, "digestAlorithm")
            };

            // Add signature request type to SignedAttributes collection
            // https://tools.ietf.org/html/draft-nourse-scep-06
            AsnEncodedData messageType = new AsnEncodedData(Oids.Scep.MessageType, DerEncoding.EncodePrintableString("19"));
            objSigner.SignedAttributes.Add(messageType);

            // Add transaction id as one of the SignedAttributes collection
            SHA512 sha = new SHA512Managed();
            // The transaction id is the Base64 text of the SHA-512 hash of the signer's public
            // key, so calls with the same certificate yield the same id; the 64-byte hash gives 88
            // Base64 characters.
            string transactionId = Convert.ToBase64String(sha.ComputeHash(signerCert.GetPublicKey()));

            Pkcs9AttributeObject transactionMessage = new Pkcs9AttributeObject(Oids.Scep.TransactionId, DerEncoding.EncodePrintableString(transactionId));
            objSigner.SignedAttributes.Add(transactionMessage);

            // Add sender's nonce as one of the SignedAttributes collection
            byte[] senderNonceInBytes = new byte[16];
            // The sender nonce is 16 fresh random bytes, encoded as an octet string, so each
            // message differs.
            RandomNumberGenerator.Create().GetBytes(senderNonceInBytes);
            Pkcs9AttributeObject senderNonceMessage = new Pkcs9AttributeObject(Oids.Scep.SenderNonce, DerEncoding.EncodeOctet(senderNonceInBytes));
            objSigner.SignedAttributes.Add(senderNonceMessage);

            // A ContentInfo built without an OID uses the data content type; ComputeSignature
            // needs the private key that came with the PFX-loaded certificate.
            SignedCms objSignedDataCms = new SignedCms(new ContentInfo(encryptedMessageData));
            objSignedDataCms.ComputeSignature(objSigner);
            return objSignedDataCms.Encode();
        }

        /// <summary>
        /// Decodes and checks the SCEP reply and shows its pkiStatus. For status 0 it decrypts the
        /// enveloped payload and returns it as Base64; every other status returns null. Signature
        /// or attribute problems throw instead.
        /// </summary>
        private string parseScepResponse(byte[] data, X509Certificate2Collection signerCert)
        {
            AsnEncodedData failInfoMessage = null;

            // Decode the response into PKCS#7 data
            SignedCms pkcsResponse = new SignedCms();
            // Next, CheckSignature with verifySignatureOnly true checks the signatures, using
            // _caCertChain as extra certificates without building a chain. The thumbprint test
            // then rejects any signer whose attached certificate is absent from _caCertChain.
            pkcsResponse.Decode(data);

            // Verify the PKCS#7 signature
            pkcsResponse.CheckSignature(_caCertChain, true);

            // Only a certificate from GetCACert may sign the response
            if (pkcsResponse.SignerInfos.Cast<SignerInfo>().Any(si => si.Certificate != null && _caCertChain.Find(X509FindType.FindByThumbprint, si.Certificate.Thumbprint, false).Count == 0))
                throw new CryptographicException("Die Antwort des SCEP Servers ist nicht von der CA signiert.");

            // Extract SCEP pkiStatus information from the PKCS#7 signed authenticated attributes
            var authenticatedAttributes = pkcsResponse.SignerInfos.Cast<SignerInfo>().SelectMany(si => si.SignedAttributes.Cast<CryptographicAttributeObject>());
            // Attributes of all signers are merged; Single throws if pkiStatus is missing or
            // appears more than once among them.
            var pkiStatusMessage = authenticatedAttributes.Single(att => att.Oid.Value.Equals(Oids.Scep.PkiStatus));

            // The status is read from the attribute's first value as a printable string, so it is
            // compared as text, for example "0", not as a number.
            string pkiStatus = DerEncoding.DecodePrintableString(pkiStatusMessage.Values[0].RawData);
            switch (pkiStatus)
            {
                case "0":
                    InfoMsg.Text = "SUCCESS (0) -- request granted";
                    Spinner.Visibility = System.Windows.Visibility.Hidden;
                    InfoMsg.Visibility = System.Windows.Visibility.Visible;
                    break;

                case "2":
                    ErrMsgBox.Text = "FAILURE (2) -- request rejected";
                    // A rejection needs exactly one failInfo attribute; otherwise Single throws,
                    // and the general handler in GetUserCert replaces the text set above.
                    failInfoMessage = authenticatedAttributes.Single(att => att.Oid.Value.Equals(Oids.Scep.FailInfo)).Values[0];
                    if (failInfoMessage != null)
                    {
                        // https://tools.ietf.org/html/draft-nourse-scep-06
                        string failInfo = DerEncoding.DecodePrintableString(failInfoMessage.RawData);
                        // Each known code appends its description on a new line; an unknown code
                        // appends its raw value.
                        switch (failInfo)
                        {
                            case "0":
                                ErrMsgBox.Text += "\n badAlg(0)-- Unrecognized or unsupported algorithm identifier";
                                break;

                            case "1":
                                ErrMsgBox.Text += "\n badMessageCheck (1) -- integrity check failed";
                                break;

                            case "2":
                                ErrMsgBox.Text += "\n badRequest (2) -- transaction not permitted or supported";
                                break;

                            case "3":
                                ErrMsgBox.Text += "\n badTime (3) -- The signingTime was not sufficiently close to the system time";
                                break;

                            case "4":
                                ErrMsgBox.Text += "\n badCertId (4) -- No certificate could be identified matching the provided criteria";
                                break;

                            default:
                                ErrMsgBox.Text += "\n Unknown failInfo " + failInfo;
                                break;
                        }
                    }

                    ErrorMessage.AddInfoToErrorMsg(ErrMsgBox);
                    // The error box is made visible only for rejected or unknown statuses; success
                    // and pending use InfoMsg.
                    ErrMsgBox.Visibility = System.Windows.Visibility.Visible;
                    break;

                case "3":
                    // Pending also returns null, so GetUserCert replaces this text with its
                    // failure message and re-enables the buttons.
                    InfoMsg.Text = "PENDING (3) -- request pending for manual approval";
                    Spinner.Visibility = System.Windows.Visibility.Hidden;
                    InfoMsg.Visibility = System.Windows.Visibility.Visible;
                    break;

                default:
                    ErrMsgBox.Text = "Unknown pkiStatus " + pkiStatus;
                    ErrorMessage.AddInfoToErrorMsg(ErrMsgBox);
                    ErrMsgBox.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
            // pkiMessageData
            if (!pkiStatus.Equals("0"))
                return null;

            // The signed content is itself an EnvelopedCms, so it is decoded from the signed
            // message's content rather than from the raw reply.
            EnvelopedCms enveloped = new EnvelopedCms();
            enveloped.Decode(pkcsResponse.ContentInfo.Content);
            // Decrypting with the temporary certificate's collection lets EnvelopedCms find the
            // matching private key; if the payload was encrypted for a different key, this throws.
            enveloped.Decrypt(signerCert);
            // The decrypted bytes are returned as Base64 to match the XCN_CRYPT_STRING_BASE64
            // encoding that InstallResponse is given.
            return Convert.ToBase64String(enveloped.ContentInfo.Content);
        }
    }
}
