// Stand-in for the SOAP SMS/subscription service (billing) that Eventhandlers posts to: SendSMS
// prints the SMS instead of delivering it; Subscribe refuses every number as unpaid unless a test's
// own call to MarkPaying marked it, and GetSubscriber answers what Subscribe recorded.
using System.Collections.Concurrent;
using System.Xml.Linq;

public static class SmsService
{
    static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/", vokacom = "Vokacom";
    static readonly ConcurrentDictionary<string, bool> paying = new ConcurrentDictionary<string, bool>();
    static readonly ConcurrentDictionary<string, string> subscriptions = new ConcurrentDictionary<string, string>();

    /// <summary>Called by a test only: that number's subscription will be paid.</summary>
    public static void MarkPaying(string msisdn) => paying[msisdn] = true;

    /// <summary>Serves POST /ServiceAPIs.asmx on 127.0.0.1:5080 unless --urls says otherwise.</summary>
    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        WebApplication app = builder.Build();
        app.MapPost("/ServiceAPIs.asmx", async (HttpRequest request) =>
        {
            XDocument doc = await XDocument.LoadAsync(request.Body, LoadOptions.None, default);
            XElement call = doc.Root.Element(soap + "Body").Elements().First();
            string Arg(string name) => (string)call.Element(vokacom + name);
            object result = call.Name.LocalName switch
            {
                "SendSMS" => SendSMS(Arg("MSISDN"), Arg("MNC"), Arg("SMSMessage")),
                "GetSubscriber" => GetSubscriber(Arg("MSISDN")),
                "Subscribe" => Subscribe(Arg("MSISDN"), Arg("SubscriptionMessage")),
                _ => null
            };
            if (result == null) return Results.BadRequest();
            string op = call.Name.LocalName;
            var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XElement(soap + "Body", new XElement(vokacom + (op + "Response"), new XElement(vokacom + (op + "Result"), result))));
            return Results.Text(envelope.ToString(), "text/xml; charset=utf-8");
        });
        return app;
    }

    static string SendSMS(string msisdn, string network, string text)
    {
        Console.WriteLine($"SMS to {msisdn} on network {network}: {text}");
        return "Command Executed Successfully";
    }

    /// <summary>A Table in no namespace for a subscribed number, else a Status, as the game reads them.</summary>
    static XElement GetSubscriber(string msisdn)
    {
        XElement answer = subscriptions.TryGetValue(msisdn, out string message)
            ? new XElement("Table", new XElement("ActivationMsg", message), new XElement("STATUS", "true"))
            : new XElement("Status", "Subscriber " + msisdn + " is not subscribed");
        return new XElement("NewDataSet", answer);
    }

    static string Subscribe(string msisdn, string subscriptionMessage)
    {
        if (!paying.ContainsKey(msisdn)) return "Insufficient balance: the subscription was not paid";
        subscriptions[msisdn] = subscriptionMessage;
        return "Command Executed Successfully";
    }

    public static void Main(string[] args) => Build(args).Run();
}
