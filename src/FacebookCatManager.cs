/*
 * Connects the game to Facebook on Android and to the game's own score server. It logs the player
 * in, caches the player's profile and friends, and uses their ids to fetch mission leaderboards,
 * map avatars, the highest reached mission and saved resources. Most public entry points run a
 * callback chain: GetMeAndContinue fills currentUser, GetFriendsList fills friends, then a
 * FacebookServer request runs and a Process method writes the result into map, level-end or money
 * state. When the player is not logged in, the button handlers subscribe follow-up work to the
 * session-opened event and start a login, and several of those handlers unsubscribe themselves
 * once they run while logged in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public class FacebookCatManager : MonoBehaviour
{
    /// <summary>
    /// Singleton set by the first Awake; the button entry points call FacebookButtonHandler through
    /// it rather than through this.
    /// </summary>
    public static FacebookCatManager instance;

    /// <summary>
    /// Returns the FacebookServer on the same GameObject and adds one on first use, so every
    /// request goes through one component.
    /// </summary>
    private FacebookServer fbs
    {
        get
        {
            return NGUITools.AddMissingComponent<FacebookServer>(gameObject);
        }
    }

    //  Flag to indicate whether sign-in operation is completed or not
    public bool loggedIn
    {
        get
        {
            return FacebookAndroid.isSessionValid();
        }
    }

    //  Container for friends Ids
    private List<FacebookFriend> friends;
    //  Current user
    private FacebookFriend currentUser;


    /// <summary>
    /// Runs OnComplete at once when the profile is already cached; otherwise asks Facebook for the
    /// current user, stores its id and name, then continues. Logout clears the cache, so the next
    /// call fetches again. Code that reads currentUser.id relies on running inside OnComplete.
    /// </summary>
    private void GetMeAndContinue(System.Action OnComplete, System.Action<string> OnError)
    {
        if (currentUser != null)
        {
            OnComplete();

            return;
        }

        Facebook.instance.getMe(
            (error, res) =>
            {
                if (error == null)
                {
                    currentUser = new FacebookFriend
                    {
                        id = res.id,
                        name = res.name 
                    };

                    OnComplete();
                }
                else
                {
                    OnError(error);
                }
            }
            );
    }

    /// <summary>
    /// Shared error sink for callbacks that have no UI to report to; it logs a marker line and then
    /// the error itself.
    /// </summary>
    private void PrintError(string error)
    {
        Debug.Log("One of score related functions has gone by OnError path");
        Debug.LogError(error);
    }

    /// <summary>
    /// Fills the currentUser cache with no follow-up work.
    /// </summary>
    private void GetMe()
    {
        GetMeAndContinue(
            () => { },
            PrintError
            );
    }


    /**
     *  Monobeheaviour Awake callback
     *  Initialize facebook sdk
     *  Try to get current userId 
     */
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        // Initialization runs on every Awake, including for a component that did not become
        // instance.
        FacebookAndroid.init(true);
        // Try to get current user if possible
        if (loggedIn)
        {
            GetMe();
        }
    }

    /**
     *  Log in with friends read permission
     */
    public void Login()
    {
        // Only the friends read permission is requested, which the friends list fetched by
        // GetFriendsList relies on.
        string[] ReadPerms = new string[] { "user_friends" };
        FacebookAndroid.loginWithReadPermissions(ReadPerms);
    }

    // Log out
    public void Logout()
    {
        FacebookAndroid.logout();
        // Dropping the cached profile makes GetMeAndContinue fetch the new user after a later
        // login.
        currentUser = null;
    }

    // Fills list with user avatar for missions that Top player has won
    public void GetMissionAvatars()
    {
        if (loggedIn)
        {
            // Removes the subscription added by the Settings button in FacebookButtonHandler, so
            // this load runs once per login.
            FacebookManager.sessionOpenedEvent -= GetMissionAvatars;
            // Runs only after both the profile and the friends list are loaded, since it needs
            // currentUser.id and the friends' ids; the map-id, max-level and resources requests
            // then start together and finish independently.
            System.Action OnComplete = () =>
            {
                fbs.GetMapIds(BuildCommaSeparatedFriendsList(), ProcessMapIds,
                    (string error, bool show) =>
                    {
                        PrintError(error);
                    });
                fbs.GetMaxLevel(currentUser.id, ProcessMaxLevel,
                    (string error, bool show) =>
                    {
                        PrintError(error);
                    });
                LoadResourcesFromDB();

            };

            GetMeAndContinue(
                () =>
                {
                    GetFriendsList(OnComplete, PrintError);
                },
                PrintError
                );

        }
        else
        {
            // File missionAvatars with default values
            foreach (UITexture missionAvatar in MapMain.instance.missionAvatars)
            {
                // When logged out, each mission avatar loses its texture and its frame sprite is
                // hidden.
                missionAvatar.mainTexture = null;
                UISprite sprite = missionAvatar.GetComponentInChildren<UISprite>();
                if (sprite != null)
                {
                    sprite.enabled = false;
                }
            }
        }
    }

    // in case we want to see images on the map
    System.Collections.IEnumerator SimulateAvatars()
    {
        // Debug helper: the avatars at indices 1, 4, 7 and so on (i % 3 == 1) get a blank 200x200
        // texture and a visible frame, the rest are cleared, stepping through them every half
        // second.
        int i = 0;
        foreach (UITexture avatar in MapMain.instance.missionAvatars)
        {
            if (i % 3 == 1)
            {
                Texture2D tex = new Texture2D(200, 200);
                avatar.mainTexture = tex;
                UISprite frame = avatar.GetComponentInChildren<UISprite>();
                if (frame != null)
                {
                    frame.enabled = true;
                }
            }
            else
            {
                avatar.mainTexture = null;
                UISprite frame = avatar.GetComponentInChildren<UISprite>();
                if (frame != null)
                {
                    frame.enabled = false;
                }
            }
            i = i + 1;
            yield return new WaitForSeconds(0.5f);
        }
    }

    /**
     *  Returns best results for top 5 favorite friends who are also players of this game
     *  Uses server API to save list of user friends and request friends scores
     */
    public void GetTopFriends(bool completed, int recentScore)
    {
        // The chain is profile, then UpdateBestScore with recentScore, then the friends list, then
        // the current mission's leaders filtered to friend ids, then ProcessMissionLeaders fills
        // the level-end list. A failure at any step reports a loading error on LevelEnd. Nothing
        // happens when logged out.
        if (loggedIn)
        {
            // Removes the ListTopPlayers subscription added by the level-end button, so this path
            // runs once per login.
            FacebookManager.sessionOpenedEvent -= LevelEnd.instance.ListTopPlayers;
            System.Action<string> OnError = (string error) =>
            {
                LevelEnd.instance.ReportLoadingError();
                return;
            };
            System.Action<int> OnComplete = (int bestScore) =>
            {
                GetFriendsList(
                   () =>
                   {
                       fbs.GetMissionLeaders(MissionManager.Instance.Current.missionIndex, BuildCommaSeparatedFriendsList(),
                           (result) =>
                           {
                               ProcessMissionLeaders(completed, bestScore, result);
                           },
                           (string error, bool show) =>
                           {
                               OnError(error);
                           });
                   }, 
                   OnError
               );
            };

            GetMeAndContinue(
                () =>
                {
                    UpdateBestScore(recentScore, OnComplete, OnError);
                },
                OnError
            );
        }
    }

    /**
     * retrieves score from server if recentScore is better - save it and return else return best result
     */
    private void UpdateBestScore(int recentScore, System.Action<int> OnComplete, System.Action<string> OnError)
    {
        // Guard for direct calls; through GetTopFriends the profile is already loaded.
        if (currentUser == null)
        {
            OnError("Current user should not be null at UpdateBestScore");
        }
        else
        {
            GetBestScore((int score) => {
                int bestScore;
                // Example: server score 300 and recentScore 450 save 450 and report 450; server
                // score 500 reports 500 and saves nothing. An equal score is not saved again.
                if (score < recentScore)
                {
                    bestScore = recentScore;
                    SaveScore(recentScore);
                }
                else
                {
                    bestScore = score;
                }
                OnComplete(bestScore);
            }, OnError);
        }
    }

    /**
     *  Retrieves score of current user. 
     *  Complete result is processed in delegate.
     */
    private void GetBestScore(System.Action<int> OnComplete, System.Action<string> OnError)
    {
        // The leaders request gets only the player's own id, so at most the player's record comes
        // back; any count other than one counts as score 0.
        fbs.GetMissionLeaders(MissionManager.Instance.Current.missionIndex, currentUser.id,
            (result) =>
            {
                List<JSONObject> list = result.list;
                int score = 0;

                if (list.Count == 1)
                {
                    // int.Parse throws if the score field is not numeric.
                    score = int.Parse(list[0].GetField("score").str);
                }
                OnComplete(score);
            },
            (string error, bool show) =>
            {
                OnError(error);
            });
    }

    public void GetFriendsList(System.Action OnComplete, System.Action<string> OnError)
    {
        // Only getting list of friends who are also using this game.
        Facebook.instance.getFriends(
            (error, result) =>
            {
                if (error == null)
                {
                    // The received list replaces friends before OnComplete runs; every caller that
                    // builds the id list goes through here first.
                    ProcessFriends(result, OnComplete);
                }
                else
                {
                    OnError(error);
                }
            }
        );
    }

    /**
     *  Processes all friends of current user in callback
     */
    private void ProcessFriends(FacebookFriendsResult result, System.Action OnComplete)
    {
        // Replaces rather than appends, so friends always reflects the last fetch.
        friends = result.data;
        OnComplete();
    }

    /**
     *  Loads avatar for missions that has been already completed. Stores list of completed missions in JSON format
     */
    private void ProcessMapIds(JSONObject data)
    {
        // Works on a reparsed copy of the response; each record pairs a friend id with a mission
        // index in the "res" field.
        JSONObject result = new JSONObject(data.ToString());

        foreach (JSONObject record in result.list)
        {
            int mission = 0;
            bool parse = false;

            parse = int.TryParse(record.GetField("res").str, out mission);
            string id = record.GetField("id").str;
            // Records whose mission index is non-numeric or out of range are skipped, which keeps
            // the indexer below inside missionAvatars. mission is declared inside the loop, so
            // each avatar callback captures its own index.
            if (parse && 0 <= mission && mission < MapMain.instance.missionAvatars.Count)
            {
                LoadAvatar(id,
                    (Texture2D avatar) =>
                    {
                        MapMain.instance.missionAvatars[mission].mainTexture = avatar;
                        UISprite sprite = MapMain.instance.missionAvatars[mission].GetComponentInChildren<UISprite>();
                        if (sprite != null)
                        {
                            sprite.enabled = true;
                        }
                    });
            }
        }
    }

    /**
     *  Finds user in friends list and returns it's human readable name
     */
    private string GetNameById(string id)
    {
        // Falls back to "n/a" when the id is not in friends.
        string name = "n/a";

        foreach (FacebookFriend friend in friends)
        {
            if (friend.id.Equals(id))
            {
                name = friend.name;
                break;
            }
        }
        return name;
    }

    /// <summary>
    /// The player is inserted before the first record whose score is at most bestScore, and the
    /// server's own record for the player is skipped so they appear once. Example: records 900,
    /// 700, 500 with bestScore 700 give 900, player 700, friend 700, 500.
    /// </summary>
    private void ProcessMissionLeaders(bool completed, int bestScore, JSONObject data)
    {
        JSONObject result = new JSONObject(data.ToString());
        int position = 0;
        bool currentUserIsFound = false;

        foreach (JSONObject record in result.list)
        {
            string id = record.GetField("id").str;
            string score = record.GetField("score").str;
            // int.Parse throws if a score field is not numeric.
            int num = int.Parse(score);

            if (!currentUserIsFound && bestScore >= num)
            {
                currentUserIsFound = true;
                LevelEnd.instance.SetListItem(
                    position, currentUser.id, currentUser.name, bestScore.ToString(), false);
                ++position;
            }

            if (!id.Equals(currentUser.id))
            {
                LevelEnd.instance.SetListItem(position, id, GetNameById(id), score, false);
                ++position;
            }
        }
        // When the player scored below every record, they take the next position if the list has
        // room; if the rows are full they replace the last row with the final flag set to true,
        // e.g. listItemsCount 5 and position 5 put them in row 4.
        if (!currentUserIsFound)
        {
            if (LevelEnd.instance.listItemsCount <= position)
            {
                LevelEnd.instance.SetListItem(
                    LevelEnd.instance.listItemsCount - 1, currentUser.id, currentUser.name, bestScore.ToString(), true);
            }
            else
            {
                LevelEnd.instance.SetListItem(
                    position, currentUser.id, currentUser.name, bestScore.ToString(), false);
            }
        }
        LevelEnd.instance.ShowList();
    }

    /**
     *  Save given score for current user. Current user should not be null
     */
    private void SaveScore(int score)
    {
        // Logs and skips the request instead of sending it without a user id.
        if (!loggedIn || currentUser == null)
        {
            Debug.LogError("Cannot post score");
            return;
        }
        // Only an error callback is passed; FacebookServer just logs a successful reply.
        fbs.InsertScore(
            currentUser.id, MissionManager.Instance.Current.missionIndex, score,
            (string error, bool show) =>
            {
                PrintError(error);
            });
    }

    public void SaveResourcesToDB()
    {
        if (loggedIn)
        {
            // Sends the local coins, milk and four upgrade levels; expects currentUser to be
            // loaded already. After ProcessSavedResources has merged, the server receives the
            // higher value of each pair.
            fbs.InsertResources(
                currentUser.id,
                MoneyManager.instance.coin,
                MoneyManager.instance.milk,
                Upgrades.GetBonusLevel(Upgrades.Bonuses.JUMP),
                Upgrades.GetBonusLevel(Upgrades.Bonuses.MAGNET),
                Upgrades.GetBonusLevel(Upgrades.Bonuses.MULTIPLY),
                Upgrades.GetBonusLevel(Upgrades.Bonuses.SPRINT),
                (string error, bool show) =>
                {
                    PrintError(error);
                });
        }
    }

    public void LoadResourcesFromDB()
    {
        if (loggedIn)
        {
            // Removes the LevelEnd or Pause button subscription, so the load runs once per login.
            FacebookManager.sessionOpenedEvent -= LoadResourcesFromDB;
            GetMeAndContinue(
                () =>
                {
                    fbs.GetResources(currentUser.id,
                        (result) =>
                        {
                            ProcessSavedResources(result);
                        },
                        (string error, bool show) =>
                        {
                            PrintError(error);
                        });

                },
                PrintError
            );
        }
    }

    /// <summary>
    /// Merges saved resources by keeping the higher of each local and server value and never
    /// lowering one; e.g. 50 local coins and 120 saved coins add 70 coins.
    /// </summary>
    private void ProcessSavedResources(JSONObject data)
    {
        JSONObject result = new JSONObject(data.ToString());
        int coins = 0;
        int milk = 0;
        int jump = 0;
        int magnet = 0;
        int multipler = 0;
        int speed = 0;

        // At this moment we should have exactly one record
        if (result.list.Count != 1)
        {
            return;
        }
        JSONObject record = result.list[0];

        // If any of the six fields fails to parse, nothing is merged, but the local values are
        // still uploaded below. upgrade_coins maps to MULTIPLY and upgrade_speed to SPRINT,
        // matching SaveResourcesToDB.
        if (
        int.TryParse(record.GetField("coins").str, out coins) &&
        int.TryParse(record.GetField("milk").str, out milk) &&
        int.TryParse(record.GetField("upgrade_jump").str, out jump) &&
        int.TryParse(record.GetField("upgrade_magnet").str, out magnet) &&
        int.TryParse(record.GetField("upgrade_coins").str, out multipler) &&
        int.TryParse(record.GetField("upgrade_speed").str, out speed)
        )
        {
            MoneyManager moneyManager = MoneyManager.instance;

            if (moneyManager.coin < coins)
            {
                moneyManager.AddMoney(false, coins - moneyManager.coin, false);
            }

            if (moneyManager.milk < milk)
            {
                moneyManager.AddMoney(true, milk - moneyManager.milk, false);
            }

            if (Upgrades.GetBonusLevel(Upgrades.Bonuses.JUMP) < jump)
            {
                Upgrades.SetBonusLevel(Upgrades.Bonuses.JUMP, jump);
			}

            if (Upgrades.GetBonusLevel(Upgrades.Bonuses.MAGNET) < magnet)
            {
				Upgrades.SetBonusLevel(Upgrades.Bonuses.MAGNET, magnet);
			}

            if (Upgrades.GetBonusLevel(Upgrades.Bonuses.MULTIPLY) < multipler)
            {
				Upgrades.SetBonusLevel(Upgrades.Bonuses.MULTIPLY, multipler);
			}

            if (Upgrades.GetBonusLevel(Upgrades.Bonuses.SPRINT) < speed)
            {
				Upgrades.SetBonusLevel(Upgrades.Bonuses.SPRINT, speed);
			}
            
        }

        // Pushes the merged values back so the server copy matches the device.
        SaveResourcesToDB();
    }

    private void ProcessMaxLevel(JSONObject data)
    {
        JSONObject result = new JSONObject(data.ToString());
        int maxLevel = 0;

        // At this moment we should have exactly one record (with field MAX(mission) == value)
        if (result.list.Count != 1)
        {
            return;
        }
        JSONObject record = result.list[0];

        // Missions 0 through the returned index are marked complete, capped at the mission count.
        // Example: MAX(mission) 3 with 10 missions marks 0 to 3; a value of 12 marks all 10.
        if (int.TryParse(record.GetField("MAX(mission)").str, out maxLevel))
        {
            List<Mission> missions = MissionManager.Instance.missions;
            maxLevel = Math.Min(maxLevel + 1, missions.Count);
            for (int i = 0; i < maxLevel; ++i)
            {
                missions[i].IsMissionCompleted = true;
            }
            // Map icons refresh only when a value was parsed.
            MapMain.instance.UpdateMapIcons();
        }
    }


    /// <summary>
    /// Tells FacebookButtonHandler which button started a login, which decides what runs once the
    /// session opens.
    /// </summary>
    public enum FacebookButonClickSource
    {
        Settings,
        Pause,
        LevelEnd
    }

    /// <summary>
    /// When logged in, debug builds revoke permissions and log out, and other builds open the
    /// game's Facebook page. When logged out, follow-up actions for the source are subscribed to
    /// sessionOpenedEvent before login starts, so they run when the session opens.
    /// </summary>
    private void FacebookButtonHandler(FacebookButonClickSource source)
    {
        if (loggedIn) {
            if (Debug.isDebugBuild) {
                // in debug builds revoke permissions and log out
                Facebook.instance.graphRequest("me/permissions", HTTPVerb.DELETE, (error, result) => { });
                Logout();
            }
            else {
                Application.OpenURL("https://www.facebook.com/piratecatsaga");
            }
        }
        else {
            switch(source)
            {
                case FacebookButonClickSource.Settings:
                    // Removing first keeps repeated Settings clicks from stacking duplicate
                    // subscriptions.
                    FacebookManager.sessionOpenedEvent -= GetMissionAvatars;
                    FacebookManager.sessionOpenedEvent -= SettingsPopup.instance.SetFacebookButtonVisibility;
                    FacebookManager.sessionOpenedEvent += GetMissionAvatars;
                    FacebookManager.sessionOpenedEvent += SettingsPopup.instance.SetFacebookButtonVisibility;
                    break;

                case FacebookButonClickSource.LevelEnd:
                    // LoadResourcesFromDB removes its own subscription when it runs logged in, and
                    // GetTopFriends removes the ListTopPlayers one.
                    FacebookManager.sessionOpenedEvent += LoadResourcesFromDB;
                    FacebookManager.sessionOpenedEvent += LevelEnd.instance.ListTopPlayers;
                    break;

                case FacebookButonClickSource.Pause:
                    FacebookManager.sessionOpenedEvent += LoadResourcesFromDB;
                    FacebookManager.sessionOpenedEvent += PausedManager.instance.HideFacebookButton;
                    break;
                default:
                    break;
            }

            Login();
        }
    }

    /// <summary>
    /// Parameterless entry points for UI button events; each goes through the singleton instance.
    /// </summary>
    public void FaacebookSettingsHandler()
    {
        instance.FacebookButtonHandler(FacebookButonClickSource.Settings);
    }

    public void FaacebookPauseHandler()
    {
        instance.FacebookButtonHandler(FacebookButonClickSource.Pause);
    }
    public void FaacebookLevelEndHandler()
    {
        instance.FacebookButtonHandler(FacebookButonClickSource.LevelEnd);
    }

    /**
     *  Queries www to get facebook avatar by it's userID. Waits for 4 seconds at most before timeout.
     */
    public void LoadAvatar(string id, System.Action<Texture2D> OnComplete)
    {
        // Runs as a coroutine on this component, so OnComplete fires on a later frame.
        StartCoroutine(LoadAvatarEx(id, OnComplete));
    }
    private System.Collections.IEnumerator LoadAvatarEx(string id, System.Action<Texture2D> OnComplete)
    {
        // Start a download of the given URL
        var url = string.Format("http://graph.facebook.com/{0}/picture?type=square&width=200&height=200", id);
        WWW www = new WWW(url);
        // Make timeout in case avatar is not loaded
        yield return www;
        // After the first yield, the loop polls each frame and gives up once accumulated frame
        // time reaches 4 seconds, about 240 frames at 60 fps. OnComplete then gets whatever
        // texture WWW holds, even after a timeout or error.
        float elapsedTime = 0.0f;
        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            if (4.0f <= elapsedTime)
            {
                Util.Log("Avatar load timeout");
                break;
            }
            yield return null;
        }
        // Complete even if there was problem in loading avatar
        OnComplete(www.texture);
    }


    private string BuildCommaSeparatedFriendsList()
    {
        // Joins friend ids, e.g. ids 11 and 22 become "11,22", the form passed as the server's ids
        // parameter. Needs friends loaded by GetFriendsList.
        return string.Join(",", Array.ConvertAll<FacebookFriend, string>(friends.ToArray(), user => user.id.ToString()));
    }
}
