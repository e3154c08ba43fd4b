/*
 * Runs a phone-number subscription gate in front of the game: it sends an SMS confirmation code,
 * checks the code the user types, then asks a SOAP service whether the number is subscribed and
 * subscribes it if not. Progress is kept in PlayerPrefs (kmsisdn, ksmscode, ksmssent,
 * isFirst_subscribe), so Start can resume at the right step after a restart. Each request method
 * builds a SOAP envelope, posts it with WWW and starts a coroutine that parses the XML reply and
 * moves on to the next step. The flow runs from the number entry, through the SMS request, the
 * code check and the subscriber lookup, to an optional subscribe call, and ends in playGame, which
 * hides the popup.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Xml;
using System.Linq;


using System.Text;
using System.Security.Cryptography;

public class Eventhandlers : MonoBehaviour
{
	public InputField msisdn;
	public InputField smsCode;


 	public GameObject msisdn_GO;
	public GameObject smsCode_GO;
	public GameObject popup;
	public GameObject message;
	public GameObject menuScript;

	/// <summary>
	/// Set to true only by playGame; shouldUserPlayGame turns it into the 1 or 0 sent to
	/// menuScript.
	/// </summary>
	bool shouldAllowUser;

	public GameObject[] networks;

	/// <summary>
	/// Holds the code from the latest sendSMSRequest; it is written to PlayerPrefs only after the
	/// service confirms the SMS was sent.
	/// </summary>
	string userSMSCode = string.Empty;

	//networks codes
	string mncNum = string.Empty;

	// Use this for initialization
	void Start ()
	{
        // Both flags default to 0, so a fresh install shows number entry; isFirst_subscribe is
        // checked first, so a finished subscription skips the popup even if ksmssent is also 1.
        int IsUserFirstToSub = PlayerPrefs.GetInt("isFirst_subscribe", 0);
        int ksmssent = PlayerPrefs.GetInt("ksmssent", 0);

        if (IsUserFirstToSub == 1)
        {
            popup.SetActive(false);
        }
        else if (ksmssent == 1)
        {
            showSMSCodeUI();
        }
        else
        {
            showMSISDNUI();
        }        
	}

	void showMSISDNUI ()
	{
		message.SetActive(false);
		msisdn_GO.SetActive(true);
		smsCode_GO.SetActive(false);
	}

	void showSMSCodeUI ()
	{
		smsCode_GO.SetActive(true);
		msisdn_GO.SetActive(false);
	}

	/// <summary>
	/// The prefix is checked before the provider, so a bad number reports only the prefix message;
	/// the SMS request goes out only when both checks pass.
	/// </summary>
	public void submitMSISDNClicked()
	{
		if (isMsisdnCorrect())
		{
			if (isMNCNumberEmpty()) {
				message.SetActive(true);
				message.GetComponent<Text>().text = "Please choose\na Service Provider";
			} else {
				message.SetActive(false);
				sendSMSRequest();
			}
		} else {
			message.SetActive(true);
			message.GetComponent<Text>().text = "Please provide a valid number\nthat starts with 233";
		}
	}






    /// <summary>
    /// A matching code leads to the subscriber lookup rather than straight into the game, so access
    /// still depends on the service's reply.
    /// </summary>
    public void submitSMSCodeClicked()
    {
        if (isShortCodeCorrect())
        { 
            message.SetActive(false);
            getSubscriber();
        }
        else
        {
            message.SetActive(true);
            message.GetComponent<Text>().text = "Please enter a valid\nSMS Code";
        }
    }

    /// <summary>
    /// Only the prefix is tested: "233" alone or "233abc" passes, while a local form such as
    /// "0241..." fails.
    /// </summary>
    bool isMsisdnCorrect ()
    {
        if (msisdn.text.StartsWith("233"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

	bool isMNCNumberEmpty ()
	{
		if (mncNum == string.Empty) {
			return true;
		} else {
			return false;
		}
	}


    /// <summary>
    /// Compares against the code saved by WaitForSMSRequest with an exact, case-sensitive match, so
    /// "1234 " with a trailing space does not equal "1234".
    /// </summary>
    bool isShortCodeCorrect ()
    {
        string prevSmsCodeStr = PlayerPrefs.GetString("ksmscode");

        Debug.Log("prevSmsCodeStr loaded");

        string smsCodeStr = smsCode.text;

        if (smsCodeStr.Equals(prevSmsCodeStr))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    
	void getSubscriber()
	{
        // The lookup reads msisdn.text, and after a restart Start jumps straight to code entry
        // with that field empty, so the saved number is restored first.
        msisdn.text = PlayerPrefs.GetString("kmsisdn");
        CreateGetSubscribeRequest();
	}


    /// <summary>
    /// Reached only from WaitForGetSubscribeRequest when the service reports a status other than
    /// bad credentials; the returned WWW is discarded because the coroutine handles the reply.
    /// </summary>
    void subscribe()
    {
        

        createSubscribeRequest();

        return;
    }

    WWW createSubscribeRequest()
    {
        // Escape replaces XML special characters in the typed number so it cannot break the
        // envelope markup.
        string msisdnStr = System.Security.SecurityElement.Escape(msisdn.text);
        var url = "http://mtn.textgenesys.vokacom.net/ServiceAPIs.asmx";

        // SubscriptionMessage carries the same text that ProcessGetSubscribeData later looks for
        // in ActivationMsg to recognise this service's subscription.
        string xmlString = "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "utf-8" + '"' + "?>" + '\r' + '\n'+
        "<soap:Envelope xmlns:soap=" + '\"' + "http://schemas.xmlsoap.org/soap/envelope/" + '\"' + " xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>" + '\r' + '\n' +
            "<soap:Body>" + '\r' + '\n' +
                "<Subscribe xmlns='Vokacom'>" + '\r' + '\n' +
                    "<MSISDN>"+msisdnStr+"</MSISDN>" + '\r' + '\n' +
                    "<ShortCode>1562</ShortCode>" + '\r' + '\n' +
                    "<SubscriptionMessage>kakumrun</SubscriptionMessage>" + '\r' + '\n' +
                    "<Username>YOUR_USERNAME</Username>" + '\r' + '\n' +
                    "<Password>YOUR_PASSWORD</Password>" + '\r' + '\n' +
                    "</Subscribe>" + '\r' + '\n' +
            "</soap:Body>" + '\r' + '\n' +
            "</soap:Envelope>" + '\r' + '\n';

        var headers = new Hashtable();
        headers["Content-Type"] = "text/xml;";

        // convert the xmltring into a byte array for the
        // WWW call. UTF8 encoding is important!
        byte[] body = System.Text.Encoding.UTF8.GetBytes(xmlString);


        // create the WWW object and pass it the 
        // url, xml body, and the headers 
        WWW www = new WWW(url, body, headers);


        StartCoroutine(WaitForSubscribeRequest(www));

        return www;
    }

    IEnumerator WaitForSubscribeRequest(WWW www)
    {
        yield return www;

        // check for errors
        if (www.error == null)
        {
            XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
            xmlDoc.LoadXml(www.text); // load the file.

            XmlNodeList nodes = xmlDoc.GetElementsByTagName("SubscribeResponse"); // array of the level nodes.

            foreach (XmlNode node in nodes)
            {
                string responseText = node["SubscribeResult"].InnerText;

                // Only this exact result text starts the game; any other text falls through and
                // appears only in the raw log below.
                if (responseText == "Command Executed Successfully")
                {
                    Debug.Log("YAYY ||| Subscribing");
                    playGame();
                }
               
                else if (responseText == "Invalid Username or Password")
                {
                    Debug.Log("BOOO ||| Invalid username or password");
                }

            }

           
            Debug.Log("WWW222 Ok!: " + www.text);
        }
        else
        {
            string mess = ("WWW222 Error: " + www.error);

            
            Debug.Log(mess);
        }
    }










    WWW CreateGetSubscribeRequest()
    {
        // The number sent here is whatever getSubscriber just restored from PlayerPrefs, not
        // necessarily what the user last typed.
        string msisdnStr = System.Security.SecurityElement.Escape(msisdn.text);
        var url = "http://mtn.textgenesys.vokacom.net/ServiceAPIs.asmx";

        string xmlString = "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "utf-8" + '"' + "?>" + '\r' + '\n'+
        "<soap:Envelope xmlns:soap=" + '\"' + "http://schemas.xmlsoap.org/soap/envelope/" + '\"' + " xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>" + '\r' + '\n' +
            "<soap:Body>" + '\r' + '\n' +
                "<GetSubscriber xmlns='Vokacom'>" + '\r' + '\n' +
                    "<MSISDN>"+msisdnStr+"</MSISDN>" + '\r' + '\n' +
                    "<ShortCode>1562</ShortCode>" + '\r' + '\n' +
                    "<Service>kakum forest run</Service>" + '\r' + '\n' +
                    "<Username>YOUR_USERNAME</Username>" + '\r' + '\n' +
                    "<Password>YOUR_PASSWORD</Password>" + '\r' + '\n' +
                    "</GetSubscriber>" + '\r' + '\n' +
            "</soap:Body>" + '\r' + '\n' +
            "</soap:Envelope>" + '\r' + '\n';

        var headers = new Hashtable();
        headers["Content-Type"] = "text/xml;";

        // convert the xmltring into a byte array for the
        // WWW call. UTF8 encoding is important!
        byte[] body = System.Text.Encoding.UTF8.GetBytes(xmlString);


        // create the WWW object and pass it the 
        // url, xml body, and the headers 
        WWW www = new WWW(url, body, headers);

        StartCoroutine(WaitForGetSubscribeRequest(www));

        return www;
    }

    IEnumerator WaitForGetSubscribeRequest(WWW www)
    {
        yield return www;

        // check for errors
        if (www.error == null)
        {
            XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
            xmlDoc.LoadXml(www.text); // load the file.

            // The leading // finds Table elements at any depth, so their exact position in the
            // reply does not matter.
            XmlNodeList nodes = xmlDoc.SelectNodes("//Table");
            bool isSuccess = ProcessGetSubscribeData(nodes); // array of the level nodes.

            if (isSuccess == true)
            {
                playGame();
            }
            else
            {
                // A Status element is the service's answer when no Table confirms a subscription;
                // if it is absent, nothing further happens and the user stays on the code view.
                XmlNode shouldSubscribe = xmlDoc.SelectSingleNode ("//Status");
                if (shouldSubscribe != null) {

                    string userResponse = xmlDoc.SelectSingleNode ("//Status").InnerText;

                    if (userResponse == "Invalid Username or Password") {
                        Debug.Log ("Invalid username or password");
                    } else {
                        // Any Status text other than the credentials error is treated as not
                        // subscribed, which triggers the subscribe call.
                        Debug.Log ("User is not subscribed");
                        subscribe();
                    }

                }
            }

            Debug.Log("WWW Ok!: " + www.text);
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }
    }

    /// <summary>
    /// Returns the verdict of the first Table whose ActivationMsg contains "kakumrun" and ignores
    /// later tables. STATUS is lower-cased before comparing, so "True" and "TRUE" both pass. With
    /// no matching table, or an empty list, it returns false.
    /// </summary>
    bool ProcessGetSubscribeData(XmlNodeList nodes)
    {
        foreach (XmlNode node in nodes)
        {
            string subscriptionMessage = node.SelectSingleNode("ActivationMsg").InnerText;

            if (subscriptionMessage.Contains("kakumrun"))
            {
                //subscription message exists

                //next is to check the value of the status node
                string statusString = node.SelectSingleNode("STATUS").InnerText;

                if (statusString.ToLower() == "true")
                {

                    Debug.Log("STATUS IS TRUE");
                    return true;
                }
                else
                {
                    return false;
                }

            }

        }

        return false;
    }










    WWW sendSMSRequest ()
    {
        string msisdnStr = System.Security.SecurityElement.Escape(msisdn.text);
        // The code is made locally and embedded in the SMS text, so the later check needs only
        // PlayerPrefs, not the service.
        string shortCodeStr = generateRandomShortCode();

        var url = "http://mtn.textgenesys.vokacom.net/ServiceAPIs.asmx";

        // Stored in the field before the request so the coroutine can save exactly the code that
        // was sent.
        userSMSCode = shortCodeStr;

        // MNC carries the provider code chosen in submitNetworkService; submitMSISDNClicked only
        // calls this after that choice is made.
        string xmlStr = "<?xml version=" + '"' + "1.0" + '"' + " encoding=" + '"' + "utf-8" + '"' + "?>" + '\r' + '\n'+
            "<soap:Envelope xmlns:soap=" + '\"' + "http://schemas.xmlsoap.org/soap/envelope/" + '\"' + " xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>" + '\r' + '\n' +
            "<soap:Body>" + '\r' + '\n' +
                "<SendSMS xmlns='Vokacom'>" + '\r' + '\n' +
                    "<MSISDN>"+msisdnStr+"</MSISDN>" + '\r' + '\n' +
                    "<ShortCode>1562</ShortCode>" + '\r' + '\n' +
                    "<SMSMessage>Your confirmation code is " + userSMSCode + "</SMSMessage>" + '\r' + '\n' +
                    "<Username>YOUR_USERNAME</Username>" + '\r' + '\n' +
                    "<Password>YOUR_PASSWORD</Password>" + '\r' + '\n' +
					"<MNC>" + mncNum + "</MNC>" + '\r' + '\n' +
                    "</SendSMS>" + '\r' + '\n' +
            "</soap:Body>" + '\r' + '\n' +
            "</soap:Envelope>" + '\r' + '\n';

        var headers = new Hashtable();
        headers["Content-Type"] = "text/xml;";

        // convert the xmltring into a byte array for the
        // WWW call. UTF8 encoding is important!
        byte[] bodyData = System.Text.Encoding.UTF8.GetBytes(xmlStr);

        // create the WWW object and pass it the 
        // url, xml body, and the headers 
        WWW www = new WWW(url, bodyData, headers);

        StartCoroutine(WaitForSMSRequest(www));

        return www;
    }

    IEnumerator WaitForSMSRequest(WWW www)
    {
        yield return www;

        // check for errors
        if (www.error == null)
        {
            XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
            xmlDoc.LoadXml(www.text); // load the file.

            XmlNodeList nodes = xmlDoc.GetElementsByTagName("SendSMSResponse"); // array of the level nodes.

            foreach (XmlNode node in nodes)
            {
                string responseText = node["SendSMSResult"].InnerText;

                if (responseText == "Command Executed Successfully")
                {
                    // The message stays visible after the switch because showSMSCodeUI does not
                    // hide it, so the user sees the wait notice next to the code field.
                    message.SetActive(true);
                    message.GetComponent<Text>().text = "Your SMS Code may\ntake sometime to deliver.\nPlease wait!";


                    // Saving the number, the code and the flag together lets Start and
                    // isShortCodeCorrect resume at code entry after a restart; Save flushes them
                    // to disk right away.
                    PlayerPrefs.SetString("kmsisdn", msisdn.text);
                    PlayerPrefs.SetString("ksmscode", userSMSCode);
                    PlayerPrefs.SetInt("ksmssent", 1);
                    PlayerPrefs.Save();



                    // Command Executed Successfully
                    showSMSCodeUI();
                }
                else
                {
                    Debug.Log("Invalid Response:" + responseText);
                }

            }

            Debug.Log("WWW222 Ok!: " + www.text);
        }
        else
        {
            Debug.Log("WWW Error: " + www.error);
        }
    }

    /// <summary>
    /// Turns four random bytes into an unsigned integer and reduces it modulo the span, giving a
    /// value from min up to but not including max. For min 1 and max 9 the span is 8, so results
    /// run from 1 to 8.
    /// </summary>
    static int secureRange (int min, int max)
    {
        byte[] bytes = new byte[4];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(bytes);
        }
        return min + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(max - min));
    }

    string generateRandomShortCode ()
    {
        // Each digit therefore falls between 1 and 8, so a code looks like "3817" and never
        // contains 0 or 9.
        int n1 = secureRange(1, 9);
        int n2 = secureRange(1, 9);
        int n3 = secureRange(1, 9);
        int n4 = secureRange(1, 9);

        // Starting from an empty string makes the + operators join the digits as text instead of
        // adding them.
        string randomStr = string.Empty + n1 + n2 + n3 + n4;

        Debug.Log("Random Number generated");

        return randomStr;


    }

    /// <summary>
    /// SendMessage calls a method named isSubscribed on menuScript's components, passing 1 when
    /// playGame has run and 0 otherwise.
    /// </summary>
    void shouldUserPlayGame()
    {
        if (shouldAllowUser == true)
        {
            menuScript.SendMessage("isSubscribed", 1);
        }
        else
        {
            menuScript.SendMessage("isSubscribed", 0);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }



    /// <summary>
    /// Setting isFirst_subscribe makes every later Start hide the popup at once, skipping the whole
    /// verification flow.
    /// </summary>
    void playGame ()
    {
        PlayerPrefs.SetInt("isFirst_subscribe", 1);
        PlayerPrefs.Save();

        shouldAllowUser = true;

        popup.SetActive(false);
    }

	/// <summary>
	/// serviceNum is 1-based: button n maps to networks[n - 1], so it must lie between 1 and
	/// networks.Length. For example, 3 turns networks[2] green and sets mncNum to "03".
	/// </summary>
	public void submitNetworkService (int serviceNum)
	{
		// Every button is reset to white first, so only the last clicked provider appears
		// selected.
		for (int i = 0; i < networks.Count(); i++) {
			networks [i].GetComponent<Image> ().color = Color.white;
		}
		//standard(white) color for button
	
		networks [serviceNum - 1].GetComponent<Image> ().color = Color.green;
		//making clicked serviceNum button green to show user the button is selected

		if (serviceNum == 1) {
			mncNum = "01";
		} else if (serviceNum == 2) {
			mncNum = "02";
		} else if (serviceNum == 3) {
			mncNum = "03";
		} else if (serviceNum == 4) {
			mncNum = "04";
		}
	}

    /// <summary>
    /// Clears the saved number and code but leaves ksmssent at 1, so a later Start still opens code
    /// entry until a new SMS request succeeds.
    /// </summary>
    public void tryAgainClicked ()
    {
        PlayerPrefs.SetString("kmsisdn", string.Empty);
 		PlayerPrefs.SetString("ksmscode", string.Empty);
        PlayerPrefs.Save ();

        showMSISDNUI();
   }
}
