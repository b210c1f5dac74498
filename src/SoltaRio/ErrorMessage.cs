/*
 * Turns a service error object into a German message in a WPF TextBlock by matching the error's
 * type URI against fixed constants. Each case sets the text, and most of them append a
 * customer-service hyperlink that the operating system opens. For an unrecognised type, nothing is
 * shown and the HTTP response's status is checked instead, which throws for a non-success status.
 * AddInfoToErrorMsg extends text that is already set with the version hint and the link. Both link
 * builders share one navigation handler.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace SoltaRio
{
    public class ErrorMessage
    {
        /// <summary>
        /// These values are compared by exact string equality against ErrorObject.type, so any
        /// difference in case or characters falls through to the default branch.
        /// </summary>
        public const string ValidationError = "https://errors.vendor.example/brarerix.identity.ScepEnrollmentService/RequestValidationError";
        public const string InternalServerError = "https://errors.vendor.example/brarerix.identity.ScepEnrollmentService/InternalServerError";
        public const string InvalidEnrollmentToken = "https://errors.vendor.example/brarerix.identity.ScepEnrollmentService/InvalidEnrollmentToken";

        public const string InvalidCredentials = "https://errors.vendor.example/brarerix.identity.ScepEnrollmentService/InstallerConfiguration/InvalidCredentials";
        public const string NoEnrollmentInProgress = "https://errors.vendor.example/brarerix.identity.ScepEnrollmentService/InstallerConfiguration/NoEnrollmentInProgress";
        public const string InvalidScepMessage = "https://errors.vendor.example/brarerix.identity.ScepEnrollmentService/ScepProxy/InvalidScepMessage";
        public const string InvalidScepOperation = "https://errors.vendor.example/brarerix.identity.ScepEnrollmentService/ScepProxy/InvalidScepOperation";
        public const string NoEnrollmentTokenFound = "https://errors.vendor.example/brarerix.identity.ScepEnrollmentService/ScepProxy/NoEnrollmentTokenFound";

        public static void ValidateErrorObj(TextBlock ErrMsgBox, ErrorObject errorObject, HttpResponseMessage response)
        {
            // A new Hyperlink is made on each call because an inline can belong to only one
            // TextBlock at a time.
            Hyperlink link = new Hyperlink();
            link.Inlines.Add("Kundendienst");
            link.NavigateUri = new Uri("https://www.vendor.example/kontakt");
            link.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);

            // A null type matches no case and reaches the default branch.
            switch (errorObject.type)
            {
                case ErrorMessage.ValidationError:
                    // Setting Text clears any earlier inlines, so the previous message is
                    // replaced, and the link and the closing period are appended after the new
                    // text.
                    ErrMsgBox.Text = "Bei der Verarbeitung der Installationsanfrage ist ein Fehler aufgetreten. Bitte prüfen Sie ob Sie die aktuelle Version des Assistenten verwenden.\n\n" +
                        "Sollte der Fehler auch mit der aktuellen Version auftreten kontaktieren Sie bitte unseren ";
                    ErrMsgBox.Inlines.Add(link);
                    ErrMsgBox.Inlines.Add(".");
                    break;
                case ErrorMessage.InternalServerError:
                    ErrMsgBox.Text = "Die Zertifikatsanmeldung steht zurzeit nicht zur Verfügung. Bitte probieren Sie es zu einem späteren Zeitpunkt nocheinmal.\n\n" +
                        "Bitte verzeihen Sie die Unanehmlichkeit.\n\nSollte der Fehler auch in einer Stunde noch immer auftreten kontaktieren Sie bitte unseren ";
                    ErrMsgBox.Inlines.Add(link);
                    ErrMsgBox.Inlines.Add(".");
                    break;
                case ErrorMessage.InvalidCredentials:
                    // Unlike the other named cases, this one adds no support link.
                    ErrMsgBox.Text = "User ID und Passwort stimmen nicht überein.";
                    break;
                case ErrorMessage.NoEnrollmentInProgress:
                    ErrMsgBox.Text = "Zu den angegebenen Anmeldeinformationen liegt uns kein aufrechte Installationsanforderung vor.\n\n" +
                        "Das Zertifikat wurde entweder bereits installiert, oder die Anmeldedaten stimmen nicht. Bitte prüfen Sie Ihre User ID und Passwort sorgfältig. " +
                        "Sollten Sie diese Fehlermeldung weiterhin erhalten, kontaktieren Sie bitte unseren ";
                    ErrMsgBox.Inlines.Add(link);
                    ErrMsgBox.Inlines.Add(".");
                    break;
                case ErrorMessage.InvalidEnrollmentToken:
                    ErrMsgBox.Text = "Der EnrollmentToken ist ungültig oder wurde bereits verwendet.";
                    // The text is set before AddInfoToErrorMsg is called, so the appended hint and
                    // link follow this sentence.
                    ErrorMessage.AddInfoToErrorMsg(ErrMsgBox);
                    break;
                case ErrorMessage.InvalidScepMessage:
                    ErrMsgBox.Text = "Ungültige SCEP Message.";
                    ErrorMessage.AddInfoToErrorMsg(ErrMsgBox);
                    break;
                case ErrorMessage.InvalidScepOperation:
                    ErrMsgBox.Text = "Ungültige SCEP Operation.";
                    ErrorMessage.AddInfoToErrorMsg(ErrMsgBox);
                    break;
                case ErrorMessage.NoEnrollmentTokenFound:
                    ErrMsgBox.Text = "SCEP Request enthält keinen Enrollment-Token.";
                    ErrorMessage.AddInfoToErrorMsg(ErrMsgBox);
                    break;
                default:
                    // Throws HttpRequestException for a non-success status. For a success status
                    // nothing is written, so the box keeps its previous content.
                    response.EnsureSuccessStatusCode();
                    break;
            }
        }

        /// <summary>
        /// Appends through Text +=, which rewrites the whole content as plain text from the current
        /// inlines, so any hyperlink already in the box stops being a link; callers therefore set
        /// plain text first.
        /// </summary>
        public static void AddInfoToErrorMsg(TextBlock ErrMsgBox)
        {
            Hyperlink link = new Hyperlink();
            link.Inlines.Add("Kundendienst");
            link.NavigateUri = new Uri("https://www.vendor.example/kontakt");
            link.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
            ErrMsgBox.Text += " Bitte prüfen Sie ob Sie die aktuelle Version des Assistenten verwenden.\n\n" +
                "Sollte der Fehler auch mit der aktuellen Version auftreten kontaktieren Sie bitte unseren ";
            ErrMsgBox.Inlines.Add(link);
            ErrMsgBox.Inlines.Add(".");
        }

        /// <summary>
        /// A Hyperlink inside a TextBlock outside a navigation host does not navigate by itself, so
        /// this passes the absolute URI to the operating system to open and marks the event handled
        /// to stop further routing.
        /// </summary>
        static private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
