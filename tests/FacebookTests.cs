using System;
using System.IO;
using System.Linq;
using Facebook;
using TELSALIA;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The Facebook panel, past the popup.</summary>
public class FacebookTests
{
    /// <summary>
    /// Reads component T from each direct child of list, in child order, so the arrays line up with
    /// what the panel built.
    /// </summary>
    static T[] Items<T>(GameObject list) => Enumerable.Range(0, list.transform.childCount).Select(i => list.transform.GetChild(i).GetComponent<T>()).ToArray();

    /// <summary>
    /// Each leaderboard row becomes "rank name score" joined by single spaces, for example "2
    /// &lt;name&gt; 1000" for the second-best score.
    /// </summary>
    static string[] Rows(Scene scene) => Items<ListItemLeaderboard>(scene.facebook.leaderboardParentFullScreen)
        .Select(r => r.txtRank.text + " " + r.txtName.text + " " + r.txtScore.text).ToArray();

    /// <summary>The width of each user's picture; Esi's can't be loaded.</summary>
    static int? Width(string id) => id == "901" ? 31 : id == "902" ? 32 : id == "903" ? null : 8;

    /// <summary>
    /// Joins the select-all state with the select-all button's sprite name; each assertion expects
    /// the two to read the same word, such as "Partial Partial".
    /// </summary>
    static string State(Scene scene) => scene.facebook.tglStateSlctAll + " " + scene.facebook.btnSlctAll.GetComponent<Image>().sprite.name;

    [Fact]
    public void Login_ShowsThePanel_PostsTheScore_AndListsFriendsAndLeaderboardWithTheirOwnPictures()
    {
        Scene scene = Game.Subscribed();
        FB.users.Add(new FBUser { Id = "901", Name = "Adjoa Ofori", Score = 300, Picture = Game.Picture(31) });
        FB.users.Add(new FBUser { Id = "902", Name = "Kojo Appiah", Score = 200, Picture = Game.Picture(32) });
        FB.users.Add(new FBUser { Id = "903", Name = "Esi Quaye", Score = 100, Picture = new Uri(Path.Combine(Path.GetTempPath(), "no-such-picture.png")).AbsoluteUri });
        scene.Do("score 555");
        scene.Do("click Login");
        FBLnIManager f = scene.facebook;

        // The order is login, logout, invite, select-all, so after login only the login button is
        // hidden.
        Assert.Equal(new[] { false, true, true, true }, new[] { f.fbLogin, f.fbLogout, f.btnInvite, f.btnSlctAll }.Select(b => b.activeSelf));
        Assert.Equal("555", f.score_reference.GetComponent<Text>().text);
        // Game.Fresh clears the player's score, so 555 here can only come from the post made at
        // login.
        Assert.Equal(555, FB.users[0].Score);
        Assert.Equal(FB.users.Skip(1).Select(u => u.Name), Items<ListItemInvite>(f.inviteParent).Select(i => i.txtName.text));
        // A user with a null score gets no leaderboard row, while the player now has one from the
        // post.
        Assert.Equal(FB.users.Count(u => u.Score != null), f.leaderboardParentFullScreen.transform.childCount);
        // The expected widths come from Width: ids 901 and 902 give 31 and 32, 903's file does not
        // exist so its sprite stays null, and any other id expects 8.
        foreach (ListItemInvite item in Items<ListItemInvite>(f.inviteParent))
            Assert.Equal(Width(item.fId), item.imgPic.sprite?.texture.width);
        foreach (ListItemLeaderboard row in Items<ListItemLeaderboard>(f.leaderboardParentFullScreen))
            Assert.Equal(Width(row.fId), row.imgPic.sprite?.texture.width);
        // The picture that can't be loaded is tried again a few times, then given up.
        Assert.False(Engine.Waiting);
    }

    [Fact]
    public void PostScore_AndPublish_SendTheLabelsScore_ToTheLeaderboard()
    {
        Scene scene = Game.LoggedIn();
        scene.Do("score 700");
        scene.Do("click PostScore");
        Assert.Equal(700, FB.users[0].Score);

        scene.Do("score 1300");
        scene.Do("click Publish");
        Assert.Equal("1300", scene.facebook.score_reference.GetComponent<Text>().text);
        scene.Do("click Leaderboard");
        // At 1300 the player beats every other score, so the player's row is ranked 1.
        Assert.Contains("1 Kwame Asante 1300", Rows(scene));
    }

    [Fact]
    public void Leaderboard_RanksEachPlayerWithTheirOwnScore()
    {
        Scene scene = Game.LoggedIn();
        // LoggedIn posts 1000 for the player, and the rows are ordered by descending score with
        // ranks counted from 1.
        Assert.Equal(new[] { "1 Ama Owusu 1200", "2 Kwame Asante 1000", "3 Kofi Mensah 800", "4 Yaw Darko 450" }, Rows(scene));

        // A request that keeps failing, here while logged out, is sent again a few times, then given up.
        scene.Do("click Logout");
        scene.Do("click Leaderboard");
        // Engine.Waiting being false shows that no retry is still pending after the failed
        // requests.
        Assert.False(Engine.Waiting);
    }

    [Fact]
    public void SelectAll_CyclesCheckedAndUnchecked_AndOneItemMakesItPartial()
    {
        Scene scene = Game.LoggedIn();
        Assert.Equal("Unchecked Unchecked", State(scene));
        scene.Do("click SelectAll");
        Assert.Equal("Checked Checked", State(scene));
        Assert.All(Items<ListItemInvite>(scene.facebook.inviteParent), i => Assert.True(i.tglBtn.isOn));

        // Turning one invite off after select-all turns both the state and the sprite to Partial,
        // and turning it back on restores Checked.
        scene.Do("toggle 2");
        Assert.Equal("Partial Partial", State(scene));
        scene.Do("toggle 2");
        Assert.Equal("Checked Checked", State(scene));

        scene.Do("toggle 1");
        // From Partial, select-all goes to Checked first. Only a second click clears every toggle.
        scene.Do("click SelectAll");
        Assert.Equal("Checked Checked", State(scene));
        scene.Do("click SelectAll");
        Assert.Equal("Unchecked Unchecked", State(scene));
        Assert.All(Items<ListItemInvite>(scene.facebook.inviteParent), i => Assert.False(i.tglBtn.isOn));
    }

    [Fact]
    public void Invite_SendsTheSelectedFriends_InDialogsOfAtMost50_OneAfterAnother()
    {
        Scene scene = Game.Subscribed();
        // The loop runs from the current count through 120 inclusive, so the list ends with 121
        // users: the player plus 120 friends.
        for (int i = FB.users.Count; i <= 120; i++)
            FB.users.Add(new FBUser { Id = "9" + i, Name = "Friend " + i });
        scene.Do("click Login");
        scene.Do("click Invite");
        // With nothing selected, Invite sends no request.
        Assert.Empty(FB.requests);

        scene.Do("click SelectAll");
        GameObject.Find("Invite").GetComponent<Button>().onClick.Invoke();
        // Right after the click the game is paused at time scale 0. It returns to 1 only once
        // Scene.Settle has let the dialogs finish.
        Assert.Equal(0, Time.timeScale);
        Scene.Settle();
        Assert.Equal(1, Time.timeScale);
        // 120 selected friends split into dialogs of at most 50 gives 50, 50 and 20.
        Assert.Equal(new[] { 50, 50, 20 }, FB.requests.Select(r => r.Length));
        // Flattened in order, the dialogs hold every friend's id exactly once, in list order.
        Assert.Equal(FB.users.Skip(1).Select(u => u.Id), FB.requests.SelectMany(r => r));
    }

    [Fact]
    public void Logout_ShowsLoginOnly_AndEmptiesBothLists()
    {
        Scene scene = Game.LoggedIn();
        FBLnIManager f = scene.facebook;
        scene.Do("click Logout");
        // Same order as after login, reversed: only login shows.
        Assert.Equal(new[] { true, false, false, false }, new[] { f.fbLogin, f.fbLogout, f.btnInvite, f.btnSlctAll }.Select(b => b.activeSelf));
        Assert.Equal(0, f.inviteParent.transform.childCount);
        Assert.Equal(0, f.leaderboardParentFullScreen.transform.childCount);
    }
}
