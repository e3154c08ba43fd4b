using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The subscription popup, a purchase check that stays in force.</summary>
public class SubscriptionTests
{
    /// <summary>
    /// Gives null while the message object is hidden, so a missing message fails the string
    /// assertions.
    /// </summary>
    static string Message(Scene scene) => scene.subscription.message.activeSelf ? scene.subscription.message.GetComponent<Text>().text : null;

    [Fact]
    public void Start_ShowsNumberEntry_ThenCodeEntryAfterTheSms_ThenNothingAfterSubscribing()
    {
        Scene scene = Game.Fresh();
        Assert.True(scene.subscription.msisdn_GO.activeInHierarchy);
        Assert.False(scene.subscription.smsCode_GO.activeInHierarchy);
        // While the popup is up, Back is refused.
        Assert.StartsWith("Refused", scene.Do("click Back"));

        Game.SendCode(scene, Game.NewNumber());
        // A new Scene is built from the saved prefs, so a restart after the SMS resumes at code
        // entry.
        scene = new Scene();
        Assert.True(scene.subscription.smsCode_GO.activeInHierarchy);
        Assert.False(scene.subscription.msisdn_GO.activeInHierarchy);

        Game.Subscribed();
        scene = new Scene();
        // Subscribed saves the subscription, so a later start shows no popup at all.
        Assert.False(scene.subscription.popup.activeInHierarchy);
    }

    [Fact]
    public void ChosenNetwork_TurnsGreen_TheOthersWhite()
    {
        Scene scene = Game.Fresh();
        scene.Do("click Network2");
        scene.Do("click Network4");
        // Only the last chosen network is green: Network4 is the fourth entry, and Network2 went
        // back to white.
        Assert.Equal(new[] { Color.white, Color.white, Color.white, Color.green }, scene.subscription.networks.Select(n => n.GetComponent<Image>().color));
    }

    [Fact]
    public void SubmitNumber_SendsA4DigitCode_AndShowsTheCodeScreen()
    {
        Scene scene = Game.Fresh();
        string number = Game.NewNumber();
        string log = Game.Log(() => Game.SendCode(scene, number, "Network3"));
        string code = PlayerPrefs.GetString("ksmscode");
        // The code is four digits, each between 1 and 8.
        Assert.Matches("^[1-8]{4}$", code);
        // Network3 is reported to the service as "03".
        Assert.Contains("SMS to " + number + " on network 03: Your confirmation code is " + code, log);
        Assert.Equal(number, PlayerPrefs.GetString("kmsisdn"));
        Assert.True(scene.subscription.smsCode_GO.activeInHierarchy);
        Assert.StartsWith("Your SMS Code", Message(scene));
    }

    [Fact]
    public void SubmitNumber_NeedsA233NumberAndANetwork()
    {
        Scene scene = Game.Fresh();
        scene.Do("type Number 233241234567");
        scene.Do("click SubmitNumber");
        // A valid 233 number without a chosen network gets the provider message.
        Assert.Equal("Please choose\na Service Provider", Message(scene));

        Game.SendCode(scene, "0241234567");
        Assert.Equal("Please provide a valid number\nthat starts with 233", Message(scene));
        // A refused number sends nothing, so "ksmssent" reads as the default 0.
        Assert.Equal(0, PlayerPrefs.GetInt("ksmssent"));
    }

    [Fact]
    public void RightCode_SubscribesAPayingNumber_AndClosesThePopup()
    {
        Scene scene = Game.Fresh();
        string number = Game.NewNumber();
        SmsService.MarkPaying(number);
        Game.SendCode(scene, number);
        string log = Game.Log(() => Game.EnterCode(scene));
        // The service first reports the number as not subscribed, then subscribes it.
        Assert.Contains("User is not subscribed", log);
        Assert.Contains("YAYY ||| Subscribing", log);
        Assert.False(scene.subscription.popup.activeInHierarchy);
        Assert.Equal(1, PlayerPrefs.GetInt("isFirst_subscribe"));
    }

    [Fact]
    public void Code_WrongOne_Unpaid_AndAlreadySubscribed()
    {
        Scene scene = Game.Fresh();
        string number = Game.NewNumber();
        Game.SendCode(scene, number);
        scene.Do("type Code 0000");
        scene.Do("click SubmitCode");
        // A code that differs from the stored one is refused before the service is asked.
        Assert.Equal("Please enter a valid\nSMS Code", Message(scene));

        string log = Game.Log(() => Game.EnterCode(scene));
        // The right code from an unpaid number gets "Insufficient balance", and the popup stays
        // open.
        Assert.Contains("Insufficient balance", log);
        Assert.True(scene.subscription.popup.activeInHierarchy);
        Assert.Equal(0, PlayerPrefs.GetInt("isFirst_subscribe"));

        SmsService.MarkPaying(number);
        Game.EnterCode(scene);
        // Fresh wipes the prefs but not the service, which still knows this number as subscribed.
        scene = Game.Fresh();
        Game.SendCode(scene, number);
        log = Game.Log(() => Game.EnterCode(scene));
        // The number is recognised as already subscribed, so no new subscription is made.
        Assert.Contains("STATUS IS TRUE", log);
        Assert.DoesNotContain("Subscribing", log);
        Assert.False(scene.subscription.popup.activeInHierarchy);
    }

    [Fact]
    public void TryAgain_ClearsTheNumberAndCode_BackToNumberEntry()
    {
        Scene scene = Game.Fresh();
        Game.SendCode(scene, Game.NewNumber());
        scene.Do("click TryAgain");
        Assert.True(scene.subscription.msisdn_GO.activeInHierarchy);
        Assert.False(scene.subscription.smsCode_GO.activeInHierarchy);
        // GetString with a null default returns "", so both keys were set to empty rather than
        // deleted.
        Assert.Equal("", PlayerPrefs.GetString("kmsisdn", null));
        Assert.Equal("", PlayerPrefs.GetString("ksmscode", null));
    }
}
