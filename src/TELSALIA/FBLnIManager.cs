/*
 * Connects a Unity UI to the Facebook SDK. Buttons wired in Awake start SDK init and login. After
 * a successful login the component shows the logged-in controls, posts the local score, and fills
 * two lists: invitable friends and the app's score leaderboard. Each list entry is a prefab
 * instance whose position in its list is also the index handed to the picture download, so
 * callbacks find their entry by position. A three-state select-all button tracks the invite
 * checkboxes, the invite button sends checked ids in dialogs of at most 50, and logout empties
 * both lists.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using System;


namespace TELSALIA
{
    public class FBLnIManager : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the int value of ToggleState (0 Unchecked, 1 Partial, 2 Checked), so it needs
        /// at least three sprites in that order.
        /// </summary>
        public Sprite[] stateSprites;
        /// <summary>
        /// Current state of the select-all button; ChangeToggleState keeps it in step with the
        /// button's sprite.
        /// </summary>
        public ToggleState tglStateSlctAll;
        /// <summary>
        /// btnInvite and btnSlctAll are shown only while logged in; inviteParent and
        /// leaderboardParentFullScreen hold the created list items and are emptied on logout.
        /// </summary>
        public GameObject btnInvite, btnSlctAll, inviteParent, leaderboardParentFullScreen;
        public ListItemInvite itemInvitePref;
        public ListItemLeaderboard itemLeaderPref;
        public GameObject fbLogin, fbLogout;
        public GameObject score_reference;
        public string invMessage;
        public string invTitle;
        [HideInInspector]
        public int highScoreFacebook ;
        
        /// <summary>
        /// Graph path for the app's score list; each returned entry is read for its score and for a
        /// nested user name and id.
        /// </summary>
        string loadLeaderboardString = "app/scores?fields=score";
        /// <summary>
        /// How often a failed leaderboard request, picture download or SDK init is tried again.
        /// </summary>
        const int maxRetries = 3;
        /// <summary>
        /// leaderboardRetries is reset by each LoadLeaderboard, while initRetries is never reset in
        /// this class, so SDK init is retried at most maxRetries times over the component's life.
        /// </summary>
        int leaderboardRetries, initRetries;
        /// <summary>
        /// Only this single response page is read, so at most 150 invitable friends are listed.
        /// </summary>
        string loadInvitableFriendsString = "me/invitable_friends?limit=150";
        string loginReadPermissions = "public_profile,user_friends";
        string loginPublishPermissions = "publish_actions";
        
        
        
        /// <summary>
        /// Entries are kept in creation order, and an entry's position is the index passed to its
        /// picture callback.
        /// </summary>
        List<ListItemInvite> listInvites = new List<ListItemInvite>();
        List<ListItemLeaderboard> listLeaderboard = new List<ListItemLeaderboard>();

        /// <summary>
        /// Registers the button handlers and starts in the logged-out layout, where only the login
        /// button is shown.
        /// </summary>
        private void Awake()
        {
            SetButtonsListners();
            SetFBItems(false);
        }
        private void SetButtonsListners()
        {
            // Starts the select-all button on the Unchecked sprite, matching tglStateSlctAll,
            // whose default value 0 is Unchecked.
            btnSlctAll.GetComponent<Image>().sprite = stateSprites[(int)ToggleState.Unchecked];

            btnSlctAll.GetComponent<Button>().onClick.AddListener
            (
                delegate
                {
                    TglSelectAllClickHandler();
                }
            );

            btnInvite.GetComponent<Button>().onClick.AddListener
            (
                delegate
                {
                    SendInvites();
                }
            );
            fbLogin.GetComponent<Button>().onClick.AddListener
            (
                delegate
                {
                    InitNLogin();
                }
            );
            fbLogout.GetComponent<Button>().onClick.AddListener
            (
                delegate
                {
                    LogoutFacebook();
                }
            );
        }

        /// <summary>
        /// Works as a two-way cycle. From Unchecked or Partial it turns every invite toggle on and
        /// goes to Checked; from Checked it turns every toggle off and goes to Unchecked. A click
        /// never produces Partial.
        /// </summary>
        public void TglSelectAllClickHandler()
        {
            switch (tglStateSlctAll)
            {
                case ToggleState.Unchecked:
                case ToggleState.Partial:
                    foreach (ListItemInvite fi in listInvites)
                    {
                        fi.tglBtn.isOn = true;
                    }
                    tglStateSlctAll = ToggleState.Checked;
                    ChangeToggleState(ToggleState.Checked);
                    break;
                case ToggleState.Checked:
                    foreach (ListItemInvite fi in listInvites)
                    {
                        fi.tglBtn.isOn = false;
                    }
                    ChangeToggleState(ToggleState.Unchecked);
                    break;
            }
        }

        /// <summary>
        /// Unchecked and Checked are set directly with their sprite, while Partial is a request to
        /// recompute the state from the invite toggles.
        /// </summary>
        public void ChangeToggleState(ToggleState state)
        {
            switch (state)
            {
                case ToggleState.Unchecked:
                    tglStateSlctAll = state;
                    btnSlctAll.GetComponent<Image>().sprite = stateSprites[(int)ToggleState.Unchecked];
                    break;
                case ToggleState.Partial:
                    // Example: toggles on, off, on set both flags, so Partial is shown. All on
                    // redirects to Checked and all off to Unchecked. With no items neither flag is
                    // set, so state and sprite stay as they were.
                    bool hasFoundTrue = false;
                    bool hasFoundFalse = false;
                    foreach (ListItemInvite fi in listInvites)
                    {
                        if (fi.tglBtn.isOn)
                        {
                            hasFoundTrue = true;
                        }
                        else
                        {
                            hasFoundFalse = true;
                        }
                    }
                    if (hasFoundTrue && hasFoundFalse)
                    {
                        tglStateSlctAll = state;
                        btnSlctAll.GetComponent<Image>().sprite = stateSprites[(int)ToggleState.Partial];
                    }
                    else if (hasFoundTrue && !hasFoundFalse)
                    {
                        ChangeToggleState(ToggleState.Checked);
                    }
                    else if (!hasFoundTrue && hasFoundFalse)
                    {
                        ChangeToggleState(ToggleState.Unchecked);
                    }
                    break;
                case ToggleState.Checked:
                    tglStateSlctAll = state;
                    btnSlctAll.GetComponent<Image>().sprite = stateSprites[(int)ToggleState.Checked];
                    break;
            }
        }

        /// <summary>
        /// Gathers the ids of checked invite entries in list order, then works out how many dialogs
        /// are needed.
        /// </summary>
        private void SendInvites()
        {
            List<string> lstToSend = new List<string>();

            foreach (ListItemInvite fi in listInvites)
            {
                if (fi.tglBtn.isOn)
                    lstToSend.Add(fi.fId);
            }

            // Each dialog holds up to 50 ids: 120 ids gives ceil(2.4) = 3 dialogs of 50, 50 and
            // 20, and none checked gives 0, so no dialog opens.
            int count = (int)Mathf.Ceil(lstToSend.Count / 50f);

            CallInvites(lstToSend, count);
        }

        /// <summary>
        /// Sends one batch and chains the next from the dialog's callback, so dialogs open one
        /// after another. lstToSend shrinks by each batch sent, and dialogCount counts the dialogs
        /// still to open.
        /// </summary>
        private void CallInvites(List<string> lstToSend, int dialogCount)
        {
            if (dialogCount > 0)
            {
                // The batch size is the smaller of 50 and the number of ids left.
                string[] tmpStr = new string[lstToSend.Count >= 50 ? 50 : lstToSend.Count];

                for (int k = 0; k < tmpStr.Length; k++)
                {
                    try
                    {
                        if (lstToSend[k] != null)
                            tmpStr[k] = lstToSend[k];
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.Message);
                    }
                }
                // Removes the sent ids so the next call starts at the first unsent one.
                lstToSend.RemoveRange(0, tmpStr.Length);
                FB.AppRequest(invMessage, tmpStr, null, null, null, "", invTitle, delegate (FBResult result)
                {
                    // The pre-decrement counts this dialog as done, whatever its result, and the
                    // chain stops when the count reaches zero.
                    if (--dialogCount > 0)
                    {
                        CallInvites(lstToSend, dialogCount);
                    }
                });
            }
        }
        
        public void  PostScore()
        {
            Debug.Log("PostScore");
            
            PostOnlyIfPermitted();
           
        }
        /// <summary>
        /// Copies Util.userScore into the score_reference Text and posts that text as the score
        /// field; the callback discards the result, so a failed post is not reported.
        /// </summary>
        void PostOnlyIfPermitted()
        {
            Debug.Log("PostOnlyIfPermitted "  );
            score_reference.GetComponent<Text>().text = Util.userScore.ToString();
            Dictionary<string, string> scoreData = new Dictionary<string, string> ();
            scoreData.Add("score",score_reference.GetComponent<Text>().text);
            FB.API ("/me/scores", HttpMethod.POST,   delegate (FBResult r)  { return; }, scoreData);
            
        }
        

        /// <summary>
        /// Asks for publish permission, then posts the score in the login callback without checking
        /// the login result.
        /// </summary>
        public void  GetPublishPermission()
        {
            FB.Login(loginPublishPermissions, delegate(FBResult loginResult)
			{
                Debug.Log("GetPublishPermission "  );
                PostOnlyIfPermitted();
            });
        }
        
        
        
        void GetFacebookScoreOfCurrentUser()
        {
            FB.API("me/score?fields=score", HttpMethod.GET, delegate(FBResult result){

                if (string.IsNullOrEmpty(result.Error))
                {
                    try
                    {
                        Dictionary<string, object> dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
                        List<object> objs = dict["data"]    as List<object>;

                        highScoreFacebook = Int32.Parse(Convert.ToString(((Dictionary<string, object>)objs[0])["score"]));
                        
                    }
                    catch (Exception e)
                    {
                        print(e.StackTrace);
                    }

                }
            },null);
        }

        /// <summary>
        /// Resets the retry count so each call gets its own maxRetries attempts, then requests the
        /// score list.
        /// </summary>
        public void LoadLeaderboard()
        {
            leaderboardRetries = 0;
            FB.API(loadLeaderboardString, HttpMethod.GET, CallBackLoadLeaderboard, null);
        }
        void CallBackLoadLeaderboard(FBResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {

                // The response is a JSON object whose data array holds one entry per player, each
                // with a score and a nested user object.
                Dictionary<string, object> dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
                List<object> objs = dict["data"] as List<object>;

                for (int i = 0; i < objs.Count; i++)
                {
                    string score;
                    try
                    {
                        score = Convert.ToString(((Dictionary<string, object>)objs[i])["score"]);
                    }
                    catch (Exception)
                    {
                        // A missing or unreadable score shows as 0 and the list keeps building.
                        score = "0";
                    }
                    Dictionary<string, object> userObj = ((Dictionary<string, object>)objs[i])["user"] as Dictionary<string, object>;
                    string name = Convert.ToString(userObj["name"]);
                    string id = Convert.ToString(userObj["id"]);

                    // Rank is the response position plus one, so the first entry is rank 1. The
                    // item is added before LoadFriendsAvatar(i), so listLeaderboard[i] exists when
                    // that method reads it.
                    CreateListItemLeaderboard(id, name, score, i + 1);
                    LoadFriendsAvatar(i);
                }
            }
            // A non-null error sends the same request again and comes back here, at most maxRetries
            // times for each LoadLeaderboard.
            if(result.Error!=null && leaderboardRetries++ < maxRetries)
            {
               
                FB.API(loadLeaderboardString, HttpMethod.GET, CallBackLoadLeaderboard, null);
                return;
            }
        }
        /// <summary>
        /// Works in two steps: a Graph request resolves the user's picture URL, then a coroutine
        /// downloads the image. A failed URL request is only logged; download retries happen in
        /// PicCallBackLeaderboard.
        /// </summary>
        void LoadFriendsAvatar(int index)
        {
            FB.API(Util.GetPictureURL(listLeaderboard[index].fId), HttpMethod.GET, delegate (FBResult result)
            {
                if (result.Error != null)
                {
                    Debug.LogError(result.Error);
                    return;
                }
                // Storing the URL on the entry lets a retry reload the same address later.
                listLeaderboard[index].picUrl = Util.DeserializePictureURLString(result.Text);
                StartCoroutine(LoadFPicRoutine(listLeaderboard[index].picUrl, PicCallBackLeaderboard,index));
            });
        }

        void CreateListItemLeaderboard(string id, string fName, string fScore = "", int rank = 0)
        {
                // Each leaderboard row is a new instance of the prefab, appended after any rows
                // already present.
                ListItemLeaderboard item = Instantiate(itemLeaderPref);
                item.AssignValues(id, fName, fScore, string.Empty + rank);
                item.transform.SetParent(leaderboardParentFullScreen.transform, true);
                listLeaderboard.Add(item);
        }

        void PicCallBackLeaderboard(Texture2D texture, int index)
        {
            if (texture == null)
            {
                // A null texture restarts the download of the same URL, at most maxRetries times.
                if (listLeaderboard[index].picRetries++ < maxRetries)
                    StartCoroutine(LoadFPicRoutine(listLeaderboard[index].picUrl, PicCallBackLeaderboard,index));
                return;
            }
            // Wraps the whole texture in a sprite with a centred pivot and assigns it to the
            // entry's image.
            Sprite img = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            listLeaderboard[index].imgPic.sprite = img;
        }

        IEnumerator LoadFPicRoutine(string url, LoadPictureCallback Callback, int index)
        {

            WWW www = new WWW(url);
            yield return www;
            Callback(www.texture, index);

        }
        void LoadInvitableFriends()
        {
            FB.API(loadInvitableFriendsString, HttpMethod.GET, CallBackLoadInvitableFriends);
        }

        void CallBackLoadInvitableFriends(FBResult result)
        {
            if (result.Error != null)
            {
                Debug.LogError(result.Error);
                return;
            }
            // Each data entry carries an id, a name and a picture object that already holds the
            // URL, so invite pictures need no extra Graph request.
            Dictionary<string, object> dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
            List<object> objs = dict["data"] as List<object>;

            for (int i = 0; i < objs.Count; i++)
            {
                string id = Convert.ToString(((Dictionary<string, object>)objs[i])["id"]);
                string name = Convert.ToString(((Dictionary<string, object>)objs[i])["name"]);
                Dictionary<string, object> pictureObj = ((Dictionary<string, object>)objs[i])["picture"] as Dictionary<string, object>;
                string url = Util.DeserializePictureURLObject(pictureObj);
                CreateListItemInvite(id, name, url);

                // The download starts as soon as the entry exists, using the same URL that was
                // given to that entry.
                StartCoroutine(LoadFPicRoutine(url, PicCallBackInvitable, i));
            }
        }

        void CreateListItemInvite(string id, string fName, string url = "")
        {
            ListItemInvite item = Instantiate(itemInvitePref);
            item.AssignValues(id, url, fName);
            // Passing false keeps the prefab's local layout under the new parent instead of its
            // world position.
            item.transform.SetParent(inviteParent.transform, false);
            listInvites.Add(item);
        }


        void PicCallBackInvitable(Texture2D texture, int index)
        {
            if (texture == null)
            {
                // Same retry as the leaderboard: a null texture reloads the stored URL for that
                // index, at most maxRetries times.
                if (listInvites[index].picRetries++ < maxRetries)
                    StartCoroutine(LoadFPicRoutine(listInvites[index].picUrl, PicCallBackInvitable, index));
                return;
            }
            Sprite img = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            listInvites[index].imgPic.sprite = img;
        }

        /// <summary>
        /// Ends the session and returns the UI to the logged-out layout, dropping both lists and
        /// their items.
        /// </summary>
        public void LogoutFacebook()
        {
            FB.Logout();
            SetFBItems(false);
            ClearFussIfAny();
        }

        private void ClearFussIfAny()
        {
            listInvites.Clear();
            listLeaderboard.Clear();

            // Destroy takes effect at the end of the frame, so childCount stays the same during
            // the loop and every child is reached.
            for (int i = 0; i < inviteParent.transform.childCount; i++)
            {
                Destroy(inviteParent.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < leaderboardParentFullScreen.transform.childCount; i++)
            {
                Destroy(leaderboardParentFullScreen.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Passing true shows the logout, invite and select-all buttons and hides login; passing
        /// false does the reverse.
        /// </summary>
        private void SetFBItems(bool isLogin)
        {
            fbLogin.SetActive(!isLogin);
            fbLogout.SetActive(isLogin);
            btnInvite.SetActive(isLogin);
            btnSlctAll.SetActive(isLogin);
        }

        /// <summary>
        /// Runs after a confirmed login. It resets select-all to Unchecked, shows the logged-in
        /// controls, posts the score, then starts both list loads, whose responses arrive
        /// asynchronously in either order.
        /// </summary>
        private void SetFacebookRelatedData()
        {
            tglStateSlctAll = ToggleState.Unchecked;
            btnSlctAll.GetComponent<Image>().sprite = stateSprites[(int)ToggleState.Unchecked];
            SetFBItems(true);
           PostScore();
           
            LoadInvitableFriends();
            LoadLeaderboard();
        }
        /// <summary>
        /// Both picture callbacks share this signature, so LoadFPicRoutine can serve either list.
        /// </summary>
        private delegate void LoadPictureCallback(Texture2D texture, int index);

        /// <summary>
        /// The values double as indexes into stateSprites.
        /// </summary>
        public enum ToggleState
        {
            Unchecked = 0,
            Partial = 1,
            Checked = 2
        }

        #region SDK LOGIN
        /// <summary>
        /// Takes one of three routes. An uninitialized SDK is initialized and InitCallback
        /// continues. An initialized SDK with a session goes straight to SetFacebookRelatedData.
        /// Otherwise login asks for read permissions and LoginCallback continues.
        /// </summary>
        public void InitNLogin()
        {
            // Init SDK
            if (!FB.IsInitialized)
            {
                FB.Init(InitCallback, onHideUnity, null);
            }
            else
            {
                // Already initialized, signal an app activation App Event
                FB.ActivateApp();
                 if (FB.IsLoggedIn)
                 {
                    print("Already Logged In.");
                    SetFacebookRelatedData();
                }
                else
                {
                    FB.Login(loginReadPermissions, LoginCallback);
                }
               }
        }
        private void InitCallback()
        {
            if (FB.IsInitialized)
            {
                // Signal an app activation App Event
                FB.ActivateApp();
                // Continue with Facebook SDK
                FB.Login(loginReadPermissions, LoginCallback);
            }
            else
            {
                print("Failed to Initialize the Facebook SDK");
                // Initialization failed, so FB.IsInitialized is false and this call runs FB.Init
                // again, at most maxRetries times.
                if (initRetries++ < maxRetries)
                    InitNLogin();
            }
        }
        
        /// <summary>
        /// Called by the SDK when it hides or shows the game. A timeScale of 0 stops time-scaled
        /// updates until it is set back to 1.
        /// </summary>
        private void onHideUnity(bool isGameShown)
        {
            if (!isGameShown)
            {
                
                // Pause the game - we will need to hide
                Time.timeScale = 0;
            }
            else
            {
                
                // Resume the game - we're getting focus again
                Time.timeScale = 1;
            }
        }

        /// <summary>
        /// Only FB.IsLoggedIn is checked, so any result without a session, including an error, is
        /// printed as a cancel.
        /// </summary>
        void LoginCallback(FBResult result)
        {
            if (FB.IsLoggedIn)
            {

                print("Logged In Successfully!");
                SetFacebookRelatedData();
            } else
                print("User cancelled login");
        }
        #endregion

    }
}
