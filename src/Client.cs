/*
 * Signs the player in to the platform's social service and then to the game's API, and reports
 * completion to one stored callback. Create builds a single shared instance, activating the social
 * platform only on its first call. Authenticate shows the wait canvas and chains callbacks through
 * Social.localUser.Authenticate, the API's Me call and Login; every branch ends in Finish(true),
 * which hides the canvas. A "noauth" preference skips sign-in, and SignOut clears the stored
 * "token" preference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using Facebook.Unity;
using GooglePlayGames;

public class Client {
    private Action<bool> onFinish;
    private static Client instance;

    public static Client Create(Action<bool> callback) {
        if (instance == null) {
            instance = new Client();
            SetSocialPlatform();
        }

        // Each call overwrites the callback, so Finish only invokes the callback of the most
        // recent caller.
        instance.onFinish = callback;
        return instance;
    }

    public static string GetSocialPlatform() {
        switch(Application.platform) {
            case RuntimePlatform.Android:
                // androidStore is a readonly field with no initialiser, so it stays 0 and Android
                // builds take the "google" branch here and in the other platform switches.
                if (CurrentBundleVersion.androidStore == 1) {
                    return "amazon";
                }

                return "google";
            case RuntimePlatform.IPhonePlayer:
                return "apple";
            default:
                return "test";
        }
    }

    private static void SetSocialPlatform() {
        switch(Application.platform) {
            case RuntimePlatform.Android:
                if (CurrentBundleVersion.androidStore == 1) {
                    Social.Active = GameCircleSocial.Instance;
                }
                else {
                    PlayGamesPlatform.Activate();
                }

                break;
            case RuntimePlatform.IPhonePlayer:
                GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
                Social.Active = new GameCenterPlatform();
                break;
            default:
                Social.Active = new UnityEngine.SocialPlatforms.Test.TestPlatform();
                break;
        }
    }

    private void Finish(bool success) {
        if (!Social.localUser.authenticated) {
            // When the local user is not authenticated, a reminder is shown whose message key ends
            // with the platform name, e.g. "t.reminder.dialog.message.google"; Ok clears the menu
            // stack and opens "start" without invoking onFinish, while Cancel passes success on.
            DialogBox.ShowDialog(Localisation.GetString("t.reminder.dialog.title"), Localisation.GetString("t.reminder.dialog.message." + GetSocialPlatform()), DialogType.OkCancel, (result) => {
                if (result == DialogResult.Ok) {
                    MenuSystem.ClearMenuStack();
                    MenuSystem.LoadMenuScreen("start", false);
                }
                else if (onFinish != null) {
                    onFinish(success);
                }
            }, Localisation.GetString("t.reminder.dialog.button.ok"), Localisation.GetString("t.reminder.dialog.button.cancel"));
        }
        else {
            NewsDialog.Show();
            if (onFinish != null) {
                onFinish(success);
            }
        }

        // Hides the wait canvas on both branches, right after the dialog is requested or the
        // callback returns.
        WaitCanvas.Hide();
    }

    public void Authenticate() {
        MordheimApi api = MordheimApi.Create();
        WaitCanvas.Show();

        // A "noauth" value above 0, set by SetNoAuthFlag, skips platform sign-in entirely and
        // finishes as if successful.
        if (PlayerPrefs.GetInt("noauth", 0) > 0) {
            Finish(true);
            return;
        }

        Social.localUser.Authenticate((success) => {
            // Also continues when the callback reports failure but the local user is already
            // authenticated.
            if (success || Social.localUser.authenticated) {
                AchievementManager.LoadSocialAchievements();

                api.Me((status, authErr, user) => {
                    // An Ok status leads to Login, which calls Me again; Error and all other
                    // statuses finish here, the latter only after the reporting and match-record
                    // calls.
                    if (status == AuthStatus.Ok) {
                        Login();
                    }
                    else if (status == AuthStatus.Error) {
                        ReportError(authErr);
                    }
                    else {
                        api.ReportInfo();
                        api.LoadMatchRecords();
                        api.ProcessPendingMatchRecords();
                        Finish(true);
                    }
                });
            }
            else {
                // A failed sign-in discards any stored API token before finishing.
                PlayerPrefs.DeleteKey("token");
                Finish(true);
            }
        });
    }

    private void Login() {
        MordheimApi api = MordheimApi.Create();
        Debug.Log("localUser: " + Social.localUser.id + " " + Social.localUser.userName);

        // Logs in with the social user's id and name; a failed login goes through ReportError,
        // which finishes like every other path.
        api.Login(Social.localUser.id, Social.localUser.userName, (result, loginError) => {
            if (result) {
                api.Me((status, authErr, user) => {
                    if (status == AuthStatus.Error) {
                        ReportError(authErr);
                    }
                    else {
                        // The login metric with the account id and the reporting calls run only
                        // when this status is neither Error nor Ok; an Ok status finishes
                        // directly.
                        if (status != AuthStatus.Ok) {
                            var parameters = new Dictionary<string, object>();
                            parameters.Add("serverID", user.account.account_id.ToString());

                            Metrics.CustomEvent("login", parameters);
                            api.ReportInfo();
                            api.LoadMatchRecords();
                            api.ProcessPendingMatchRecords();
                        }

                        Finish(true);
                    }
                });
            }
            else {
                ReportError(loginError);
            }
        });
    }

    private void ReportError(ApiError err) {
        Finish(true);
    }

    public static void ClearNoAuthFlag() {
        PlayerPrefs.SetInt("noauth", 0);
    }

    public static void SetNoAuthFlag() {
        PlayerPrefs.SetInt("noauth", 1);
    }

    public static void SignOut() {
        // Removes the stored token on every platform; only the Google Play build also signs out of
        // the platform service.
        PlayerPrefs.DeleteKey("token");

        switch(Application.platform) {
            case RuntimePlatform.Android:
                if (CurrentBundleVersion.androidStore == 1) {
                    // nothing to do here
                }
                else {
                    PlayGamesPlatform.Instance.SignOut();
                }

                break;
            case RuntimePlatform.IPhonePlayer:
                // nothing to do here
                break;
            default:
                break;
        }
    }
}
