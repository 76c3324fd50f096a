/*
 * Opens the device's mail handler with a mailto link built from an address, subject and body,
 * logging each stage of the body's encoding to the console.
 */
using UnityEngine;

namespace Zenvoro
{
/// <summary>
/// Generic Mailer Component - Generate Mail from current application Info
/// </summary>
public class ZenvoroMailer : MonoBehaviour 
{
	
    public static void Email (string emailAddress, string emailSubject, string emailBody)
    {
        Debug.Log(emailBody);
        string myBody = WWW.EscapeURL(emailBody);
        string subject = WWW.EscapeURL(emailSubject);
        Debug.Log(myBody);

        myBody = ConvertSpacesToEmailFormat(myBody, "+");
        subject = ConvertSpacesToEmailFormat(subject, "+");
        Debug.Log(myBody);

        string oMail = "mailto:" + emailAddress + "?subject=" + subject + "&body=" + myBody;
        Debug.Log(oMail);
        Application.OpenURL(oMail);
    }

    /// <summary>
    /// Compares each character's string form with the whole of check, so only a one-character check
    /// can ever match.
    /// </summary>
    public static string ConvertSpacesToEmailFormat(string bodyText, string check)
    {
        string returnText = string.Empty;

        foreach (char aChar in bodyText)
        {
            if (aChar.ToString() == check)
            {
                returnText += "%20";
            }
            else
            {
                returnText += aChar.ToString();
            }
        }
        
        return returnText;
    }

}
}
