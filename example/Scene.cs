// The start: builds in code the scene that Unity would load, with the scripts' fields and the
// buttons' OnClick lists wired as the scene file would wire them, runs its frames and carries out
// the commands of README. The tests build their scene here too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using TELSALIA;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Scene owns the whole object graph, and its constructor clears the engine first, so only the
/// newest Scene's objects get frames, Find results and Screen output.
/// </summary>
public class Scene
{
    public readonly Eventhandlers subscription;
    public readonly FBLnIManager facebook;
    public readonly AnimationController player;
    /// <summary>
    /// These are the top-level objects that Screen prints while the popup is closed; the "Prefabs"
    /// holder is not added, so it never shows.
    /// </summary>
    readonly List<GameObject> roots = new List<GameObject>();

    public Scene()
    {
        // Engine keeps static lists, so without this reset the objects of an earlier Scene, such
        // as a previous test's, would still get Awake and Update and could be returned by Find.
        Engine.Reset();

        GameObject canvas = Root("Subscription");
        Eventhandlers s = subscription = canvas.AddComponent<Eventhandlers>();
        s.popup = Child("Popup", canvas);
        s.msisdn_GO = Child("NumberPanel", s.popup);
        s.msisdn = Add<InputField>("Number", s.msisdn_GO);
        s.networks = new GameObject[4];
        for (int i = 1; i <= 4; i++)
        {
            // The for variable is shared by every iteration, so each lambda would see 5 if it
            // captured i; this copy gives Network1 to Network4 the numbers 1 to 4.
            int serviceNum = i;
            s.networks[i - 1] = Button("Network" + i, s.msisdn_GO, () => s.submitNetworkService(serviceNum));
            s.networks[i - 1].AddComponent<Image>();
        }
        Button("SubmitNumber", s.msisdn_GO, s.submitMSISDNClicked);
        s.smsCode_GO = Child("CodePanel", s.popup);
        s.smsCode = Add<InputField>("Code", s.smsCode_GO);
        Button("SubmitCode", s.smsCode_GO, s.submitSMSCodeClicked);
        Button("TryAgain", s.smsCode_GO, s.tryAgainClicked);
        s.message = Add<Text>("Message", s.popup).gameObject;
        s.message.SetActive(false);
        s.menuScript = Child("Menu", canvas);

        GameObject panel = Root("Facebook");
        FBLnIManager f = facebook = panel.AddComponent<FBLnIManager>();
        f.fbLogin = Button("Login", panel);
        f.fbLogout = Button("Logout", panel);
        f.btnInvite = Button("Invite", panel);
        f.btnSlctAll = Button("SelectAll", panel);
        f.btnSlctAll.AddComponent<Image>();
        // Each sprite carries only a name, which Screen prints in place of a picture.
        f.stateSprites = new[] { "Unchecked", "Partial", "Checked" }.Select(name => new Sprite { name = name }).ToArray();
        f.score_reference = Add<Text>("Score", panel).gameObject;
        f.inviteParent = Child("InviteList", panel);
        f.leaderboardParentFullScreen = Child("LeaderboardList", panel);
        f.invMessage = "Come and run with me!";
        f.invTitle = "Invite friends";

        // Prefabs are assets, not part of the running scene: they wait under an inactive object.
        var prefabs = new GameObject("Prefabs");
        // Under an inactive parent, the prefabs are skipped by Find and by the frame loop, so
        // their own Awake never runs; Instantiate copies each item's own active flag, so a clone
        // becomes active once it is placed under an active parent.
        prefabs.SetActive(false);
        ListItemInvite invite = f.itemInvitePref = Add<ListItemInvite>("InviteItem", prefabs);
        invite.tglBtn = Add<Toggle>("Toggle", invite.gameObject);
        invite.imgPic = Add<Image>("Picture", invite.gameObject);
        invite.txtName = Add<Text>("Name", invite.gameObject);
        // The manager lies outside the prefab, so Instantiate leaves every clone's manager
        // pointing at this same FBLnIManager.
        invite.manager = f;
        ListItemLeaderboard row = f.itemLeaderPref = Add<ListItemLeaderboard>("LeaderboardItem", prefabs);
        row.txtRank = Add<Text>("Rank", row.gameObject);
        row.imgPic = Add<Image>("Picture", row.gameObject);
        row.txtName = Add<Text>("Name", row.gameObject);
        row.txtScore = Add<Text>("Score", row.gameObject);

        GameObject game = Root("Game");
        AdsManager ads = Add<AdsManager>("Ads", game);
        player = Add<AnimationController>("Player", game);
        player.gameObject.AddComponent<Animator>();
        Button("Back", game, Add<UI>("UI", game).onBackButtonClicked);
        SelectGamePlay modes = Add<SelectGamePlay>("GameModes", game);
        Button("Mode1", game, modes.load_scene1);
        Button("Mode2", game, modes.load_scene2);
        // These stand for calls of the game code that is not part of this project.
        Button("AdMob", game, ads.showAdmobAds);
        Button("Chartboost", game, ads.ShowChartboostInterstitialAd);
        Button("Run", game, player.Run);
        Button("Jump", game, player.Jump);
        Button("Slide", game, player.slide);
        Button("Death", game, player.Death);
        Button("PostScore", game, f.PostScore);
        Button("Publish", game, f.GetPublishPermission);
        Button("Leaderboard", game, f.LoadLeaderboard);

        // This first Settle runs Awake and Start on every script and then any coroutines they
        // begin, such as FB.Init's callback, which answers one frame later.
        Settle();
    }

    GameObject Root(string name)
    {
        var root = new GameObject(name);
        roots.Add(root);
        return root;
    }

    static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// The child object is named after the component's role, and Do and GameObject.Find look it up
    /// by that name.
    /// </summary>
    static T Add<T>(string name, GameObject parent) where T : Component => Child(name, parent).AddComponent<T>();

    static GameObject Button(string name, GameObject parent, UnityAction onClick = null)
    {
        Button button = Add<Button>(name, parent);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button.gameObject;
    }

    /// <summary>Runs frames until no coroutine waits, for five seconds at most.</summary>
    public static void Settle()
    {
        // The five-second cap stops a coroutine that never finishes, or a download that hangs,
        // from blocking forever, and the short sleep gives downloads time to complete instead of
        // spinning.
        DateTime until = DateTime.Now.AddSeconds(5);
        do
        {
            // Because this is a do-while loop, at least one frame always runs, so new objects get
            // Awake and Start even when nothing is waiting.
            Engine.Frame();
            if (Engine.Waiting) Thread.Sleep(5);
        }
        while (Engine.Waiting && DateTime.Now < until);
    }

    /// <summary>Carries out one command, runs the frames it starts and returns the screen.</summary>
    public string Do(string command)
    {
        // Splitting into at most three parts keeps the spaces in typed text: "type Number 0300
        // 123" gives "type", "Number" and "0300 123".
        string[] words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : "";
        // "score 42" sets the score directly without touching the UI, while "score x" falls
        // through to a lookup of an object named x.
        if (words[0] == "score" && int.TryParse(arg, out int score))
            Util.userScore = score;
        else
        {
            Transform list = facebook.inviteParent.transform;
            // "toggle 2" picks the second invite row, child index 1; a non-number or an index
            // outside 1 to childCount gives null.
            GameObject target = words[0] != "toggle" ? GameObject.Find(arg)
                : int.TryParse(arg, out int n) && n >= 1 && n <= list.childCount ? list.GetChild(n - 1).gameObject : null;
            if (target == null) return "Nothing shown is called " + arg;
            // While the popup is showing, it blocks every object outside it, the way a modal
            // dialog would.
            if (subscription.popup.activeInHierarchy && !target.transform.IsChildOf(subscription.popup.transform))
                return "Refused: the subscription popup covers " + arg;
            if (words[0] == "click" && target.GetComponent<Button>() != null)
                target.GetComponent<Button>().onClick.Invoke();
            else if (words[0] == "type" && target.GetComponent<InputField>() != null)
                target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
            else if (words[0] == "toggle")
                target.GetComponent<ListItemInvite>().tglBtn.isOn ^= true;
            else
                return "Commands: click NAME, type NAME TEXT, toggle N, score N";
        }
        // Settling here lets the coroutines the command started finish before the screen is
        // printed.
        Settle();
        return Screen();
    }

    /// <summary>Each active object with its text, input, sprite or colour, toggle and animation; the popup covers the rest.</summary>
    public string Screen()
    {
        var screen = new StringBuilder();
        // While the popup is active, only its own subtree is printed.
        foreach (GameObject root in subscription.popup.activeInHierarchy ? new List<GameObject> { subscription.popup } : roots)
            Print(root, "", screen);
        return screen.ToString();
    }

    static void Print(GameObject g, string indent, StringBuilder screen)
    {
        if (!g.activeInHierarchy) return;
        screen.Append(indent + g.name);
        if (g.GetComponent<Text>() != null) screen.Append(" \"" + g.GetComponent<Text>().text.Replace("\n", " ") + "\"");
        if (g.GetComponent<InputField>() != null) screen.Append(" [" + g.GetComponent<InputField>().text + "]");
        if (g.GetComponent<Image>() != null)
        {
            Sprite sprite = g.GetComponent<Image>().sprite;
            // A sprite with no name, such as one made by Sprite.Create, prints as "picture"; an
            // Image with no sprite prints its colour instead.
            screen.Append(sprite != null ? " sprite: " + (sprite.name ?? "picture") : " " + g.GetComponent<Image>().color);
        }
        if (g.GetComponent<Toggle>() != null) screen.Append(g.GetComponent<Toggle>().isOn ? " (on)" : " (off)");
        // An AnimState that was never set reads as 0.
        if (g.GetComponent<Animator>() != null) screen.Append(" AnimState " + g.GetComponent<Animator>().GetInteger("AnimState"));
        screen.AppendLine();
        for (int i = 0; i < g.transform.childCount; i++)
            Print(g.transform.GetChild(i).gameObject, indent + "  ", screen);
    }
}
