/*
 * Keeps a cached list of alerts defined on a server and decides, for each named client event, when
 * to show one through a display delegate supplied by the caller. The constructor reads two things
 * from the temporary cache folder: the identifiers already shown and the cached notifications. It
 * then asks the server for the currently active identifiers and downloads each unknown one into
 * its own cache file. ParseNotification turns either JSON layout into a Notification and drops any
 * already shown, and SaveNotifications rewrites the whole list after each change. TryShowAlert
 * matches an action name, counts calls up to the configured launch number, hands localized texts
 * to the delegate and records the identifier as seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using Evrerel;
using Evrerel.Interface;
using Evrerel.Network;

using MiniJSON;

namespace Evrerel.Service
{
    /// <summary>
    /// Shows notifications downloaded from a server.
    /// </summary>
    public sealed class ServerNotificationCenter
    {
        /// <summary>
        /// Receives the title, body, OK label, cancel label and a callback. Whoever displays the
        /// alert must invoke the callback with the pressed button. Only that callback opens the OK
        /// URL, removes the notification and blocks further alerts.
        /// </summary>
        public delegate void NotificationAction(string title, string text, string okTitle, string cancelTitle,
            Action<Button> who);
        
        #region ClientAction

        /// <summary>
        /// One trigger of a notification. name is compared with the identifier passed to
        /// TryShowAlert. launchCount is the matching call on which the alert appears, and 0 means
        /// the first one. currentLaunchCount counts the calls already skipped.
        /// </summary>
        sealed class ClientAction
        {
            public string name;
            public int currentLaunchCount;
            public int launchCount;
            
            public override string ToString ()
            {
                return string.Format ("name: {0}\nlaunchCount: {1}\ncurrentLaunchCount: {2}", name, launchCount, currentLaunchCount);
            }
        }

        #endregion // ClientAction
        
        #region Notification

        /// <summary>
        /// One alert parsed from JSON. identifier comes from "_id", okAction is the URL opened when
        /// OK is pressed, and actions lists the triggers. ParseNotification rejects a notification
        /// without actions or without both button titles.
        /// </summary>
        sealed class Notification
        {
            public string identifier;
            public string okTitle; 
            public string okAction;
            public string checkAction;
            public string cancelTitle;
            public string title;
            public string text;
            public List<ClientAction> actions;

            public override string ToString ()
            {
                string value = "[";
                if (actions != null)
                {
                    foreach (var i in actions)
                        value += i + " ";
                }
                value += "]";
                return string.Format ("identifier:{0}\ntitle:{1}\ntext:{2}\nactions:{3}", identifier, title, text, value);
            }
        }

        #endregion // Notification

        const string alreadySeenNotificationsFileName = "notifications_already_seen.json";
        const string notificationsFileName = "notifications.json";
        
        string applicationIdentifier;
        string serverURL;
        /// <summary>
        /// Identifiers already handed to the display delegate, persisted to
        /// notifications_already_seen.json. ParseNotification and the server request both consult
        /// it, so a shown alert is neither parsed again nor downloaded again.
        /// </summary>
        List<string> alreadySeenNotifications = new List<string>();
        /// <summary>
        /// Pending notifications, mirrored to notifications.json by SaveNotifications after each
        /// change.
        /// </summary>
        List<Notification> notifications = new List<Notification>();
        
        /// <summary>
        /// Set only inside the delegate's button callback. Once it is true, every later
        /// TryShowAlert on this instance returns false.
        /// </summary>
        bool alreadyShow;
        
        public ServerNotificationCenter(string applicationIdentifier, string serverURL)
        {
            this.applicationIdentifier = applicationIdentifier;
            this.serverURL = serverURL;
            
            // The seen list must be loaded first, because ParseNotification runs while the cached
            // notifications load and filters out identifiers in that list.
            LoadAlreadySeenNotifications();
            LoadNotifications();

            // Server results are added through download callbacks, so alerts fetched here join the
            // cached ones instead of replacing them.
            RequestNotifications();
        }

        void LoadAlreadySeenNotifications()
        {
            var path = System.IO.Path.Combine(Application.temporaryCachePath, alreadySeenNotificationsFileName);
            // On a null result the list keeps its empty initial value, so every notification
            // counts as unseen.
            var value = Utils.LoadTextFromStreamingAssets(path);
            if (value == null)
            {
                Debug.Log("ServerNotificationCenter: can't load already seen notifications");
                return;
            }

            var array = Json.Deserialize(value) as List<object>;
            if (array == null)
            {
                Debug.Log("ServerNotificationCenter: can't parse already seen notifications");
                return;
            }

            alreadySeenNotifications = new List<string>();

            // Each element is cast to string, so the file must hold a JSON array of strings such
            // as ["a1","b2"].
            foreach (var i in array)
            {
                alreadySeenNotifications.Add((string)i);
            }
        }

        void SaveAlreadySeenNotifications()
        {
            // Rewrites the whole list on each call. A failed serialization leaves the previous
            // file untouched.
            var data = Json.Serialize(alreadySeenNotifications);
            if (data == null)
            {
                Debug.Log("ServerNotificationCenter: can't pack already seen notifications");
                return;
            }
            
            var path = System.IO.Path.Combine(Application.temporaryCachePath, alreadySeenNotificationsFileName);
            Utils.WriteAllText(path, data);
        }

        void UpdateAlreadySeenNotifications(string identifier)
        {
            // No duplicate check is made here; the Contains lookups elsewhere behave the same
            // either way.
            alreadySeenNotifications.Add(identifier);
            SaveAlreadySeenNotifications();
        }

        void LoadNotifications()
        {
            var path = System.IO.Path.Combine(Application.temporaryCachePath, notificationsFileName);
            string text;
            // A read exception or empty text leaves notifications as it was, which is empty during
            // construction.
            try
            {
                text = Utils.ReadAllText(path);
            }
            catch (Exception)
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }

            if (string.IsNullOrEmpty(text))
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }
            
            var data = Json.Deserialize(text) as Dictionary<string, object>;
            if (data == null)
            {
                Debug.Log ("ServerNotificationCenter: can't parse notifications json\n" + text);
            }

            // A missing key, a wrong type or an exception from ParseNotification jumps to the
            // catch. Entries added before the failure stay in the freshly created list.
            try
            {
                // load notifications data
                var value = (IList)data["notifications"];
                notifications = new List<Notification>();
                foreach (var i in value)
                {
                    var djson = i as Dictionary<string, object>;
                    // Entries that were already seen or are incomplete come back null and are
                    // skipped.
                    var notification = ParseNotification(djson);
                    if (notification != null)
                    {
                        notifications.Add(notification);
                        Debug.Log("ServerNotificationCenter:LoadNotifications\n" + notification.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("ServerNotificationCenter: can't parse notification " + e + "\n" + text);
            }
        }

        /// <summary>
        /// Resolves both paths and checks that path lies under folder. The folder gets exactly one
        /// trailing separator, so a sibling such as cache2 does not pass as inside cache. The
        /// comparison is ordinal and case-sensitive. Example: folder /tmp/c and identifier
        /// x/../../y give /tmp/c/action-x/../../y, which resolves to /tmp/y and returns false.
        /// Errors during resolution also return false.
        /// </summary>
        static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the file a successful download wrote for one identifier, appends the result and
        /// persists the list. It reads the same action-&lt;identifier&gt; path that
        /// RequestNotifications writes, so the two names must stay in step.
        /// </summary>
        void LoadNotification(string identifier)
        {
            var path = System.IO.Path.Combine(Application.temporaryCachePath, "action-" + identifier);
            // The identifier comes from server data, so the combined path is checked to stay
            // inside the cache folder before it is read.
            if (!IsInsideFolder(Application.temporaryCachePath, path))
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }
            string text;
            try
            {
                text = Utils.ReadAllText(path);
            }
            catch (Exception)
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }

            if (string.IsNullOrEmpty(text))
            {
                Debug.Log("ServerNotificationCenter: can't load notifications");
                return;
            }
            
            var data = Json.Deserialize(text) as Dictionary<string, object>;
            if (data == null)
            {
                Debug.Log ("ServerNotificationCenter: can't parse notifications json\n" + text);
            }

            try
            {
                // load notification data
                var notification = ParseNotification(data);
                if (notification != null)
                    notifications.Add(notification);

                SaveNotifications();
            }
            catch (Exception e)
            {
                Debug.Log("ServerNotificationCenter: can't parse notification " + e + "\n" + text);
            }
        }

        /// <summary>
        /// Accepts two layouts: the older one with an "appear_after" list of strings, or the newer
        /// one with an "actions" list of objects. Returns null when the identifier was already
        /// seen, when no action is left, or when a button title is null. A missing title or text
        /// becomes an empty string. Missing required keys or wrongly typed values throw to the
        /// caller, which catches and logs.
        /// </summary>
        Notification ParseNotification(Dictionary<string, object> djson)
        {
            var notification = new Notification();
            
            // identifier
            notification.identifier = (string)djson["_id"];

            // Checked before anything else, so entries already seen are dropped whether they come
            // from the cache or from the server.
            if (alreadySeenNotifications.Contains(notification.identifier))
                return null;
            
            // actions
            if (djson.ContainsKey("appear_after"))
            {
                // old format
                var value = (IList)djson["appear_after"];
                notification.actions = new List<ClientAction>();
                // Each entry is cast to string. A trailing _<number> becomes the launch count and
                // is cut from the name.
                foreach (string i in value)
                {
                    string name = i;
                    // Example: "level_end_3" gives name "level_end" and launchCount 3. For
                    // "start_game" the conversion throws, so the name stays whole and launchCount
                    // stays 0. A name without an underscore also keeps launchCount 0.
                    var index = name.LastIndexOf("_");
                    var launchCount = 0;
                    if (index != -1)
                    {
                        string s = name.Substring(index + 1);
                        try
                        {
                            // The name is shortened only after the conversion succeeds, because a
                            // throw skips this line.
                            launchCount = Convert.ToInt32(s);
                            name = name.Substring(0, index);

                        }
                        catch
                        {
                        }
                    }
                    
                    var cAction = new ClientAction
                        {
                            name = name,
                            launchCount = launchCount,
                        };
                    notification.actions.Add(cAction);
                }

                // A notification without triggers can never match in TryShowAlert, so it is
                // dropped.
                if (notification.actions.Count == 0)
                    return null;
            }
            else
            {
                // new format
                var value = (IList)djson["actions"];
                notification.actions = new List<ClientAction>();
                foreach (var i in value)
                {
                    var action = i as Dictionary<string, object>;
                    // Entries that are not objects are skipped instead of failing the whole
                    // notification.
                    if (action == null)
                        continue;

                    // name is required; a missing key throws out of ParseNotification.
                    var name = (string)action["name"];
                    var launchCount = 0;
                    var currentLaunchCount = 0;
                    // Server data may omit the counters. If launchCount fails, both stay 0; if
                    // only currentLaunchCount fails, launchCount is kept. Data written by
                    // SaveNotifications carries both counters, so skipped calls survive restarts.
                    try
                    {
                        launchCount = Convert.ToInt32(action["launchCount"]);
                        currentLaunchCount = Convert.ToInt32(action["currentLaunchCount"]);
                    }
                    catch
                    {
                    }

                    var cAction = new ClientAction
                    {
                        name = name,
                        launchCount = launchCount,
                        currentLaunchCount = currentLaunchCount,
                    };
                    notification.actions.Add(cAction);
                }
                if (notification.actions.Count == 0)
                    return null;
            }
            
            // ok button
            var okButton = djson["ok_button"] as Dictionary<string, object>;
            notification.okTitle = (string)okButton["title"];
            notification.okAction = (string)okButton["action"];
            notification.checkAction = (string)okButton["check"];
            if (notification.okTitle == null)
                return null;

            // cancel button
            var cancelButton = djson["cancel_button"] as Dictionary<string, object>;
            notification.cancelTitle = (string)cancelButton["title"];
            if (notification.cancelTitle == null)
                return null;

            // title
            notification.title = (string)djson["title"];
            if (notification.title == null)
                notification.title = string.Empty;

            // text
            notification.text = (string)djson["text"];
            if (notification.text == null)
                notification.text = string.Empty;
            
            return notification;
        }

        /// <summary>
        /// Writes every pending notification back in the newer "actions" layout, including
        /// currentLaunchCount. Entries loaded in the old format are therefore stored in the new
        /// one, and counting progress is kept.
        /// </summary>
        void SaveNotifications()
        {
            var notificationsJson = new List<Dictionary<string, object>>();
            
            foreach (var i in notifications)
            {
                var actionsJson = new List<Dictionary<string, object>>();
                foreach (var action in i.actions)
                {
                    var actionJson = new Dictionary<string, object>
                        {
                            { "name", action.name },
                            { "launchCount", action.launchCount },
                            { "currentLaunchCount", action.currentLaunchCount },
                        };
                    actionsJson.Add(actionJson);
                }
                
                var notificationJson = new Dictionary<string, object>
                    {
                        { "_id", i.identifier },
                        { "title", i.title },
                        { "text", i.text },
                        { "actions", actionsJson }, 
                        { 
                            "ok_button", new Dictionary<string, object>
                            {
                                { "title", i.okTitle },
                                { "action", i.okAction },
                                { "check", i.checkAction }
                            }
                        },
                        { 
                            "cancel_button", new Dictionary<string, object>
                            {
                                { "title", i.cancelTitle }
                            }
                        }
                    };
                
                notificationsJson.Add(notificationJson);
            }

            var json = new Dictionary<string, object>
                {
                    {"notifications", notificationsJson}
                };
            
            var data = Json.Serialize(json);
            if (data == null)
            {
                Debug.Log("ServerNotificationCenter: can't pack notifications");
                return;
            }
            
            var path = Path.Combine(Application.temporaryCachePath, notificationsFileName);
            Utils.WriteAllText(path, data);
        }

        /// <summary>
        /// Downloads the list of active identifiers into a cache file named after this application.
        /// It then calls action once for each non-empty identifier that is neither pending nor
        /// already seen.
        /// </summary>
        void RequestActiveNotificationIdentifier(Action<string> action)
        {
            // Example: application identifier "game" gives the address
            // <serverURL>/active-message-game and the cache file active-message-game.
            var activeNotificationId = "active-message-" + applicationIdentifier;
            var uri = new Uri(serverURL + "/" + activeNotificationId);
            var path = System.IO.Path.Combine(Application.temporaryCachePath, activeNotificationId);
            
            DownloadFile.Load(uri, path,
                              status =>
                              {
                                  // NotModified falls through both branches without any log; any
                                  // other status is logged as a failure.
                                  if (status == DownloadFile.DownloadStatus.Succeeded)
                                  {
                                      var text = Utils.ReadAllText(path);
                                      if (text == null)
                                      {
                                          Debug.Log("ServerNotificationCenter: can't load active notification identifier");
                                          return;
                                      }
                                      
                                      var data = Json.Deserialize(text) as Dictionary<string, object>;
                                      if (data == null)
                                      {
                                          Debug.Log("ServerNotificationCenter: can't parse active notification identifier\n" + text);
                                          return;
                                      }
                                      
                                      object value;
                                      // The file must be a JSON object whose "current_ids" array
                                      // holds strings, since each element is cast to string.
                                      var hasValue = data.TryGetValue("current_ids", out value);
                                      if (hasValue)
                                      {
                                          var vData = (IList)value;
                                          foreach (string sid in vData)
                                          {
                                              if (string.IsNullOrEmpty(sid))
                                                  continue;
                                              
                                              // Skipping pending and seen identifiers avoids
                                              // downloading a notification that is already known
                                              // or re-adding it.
                                              if (notifications.Find(x => x.identifier == sid) == null && alreadySeenNotifications.Contains(sid) == false)
                                                  action(sid);
                                          }
                                      }
                                      
                                      if (hasValue == false)
                                      {
                                          Debug.Log("ServerNotificationCenter: wrong active notification identifier\n" + text);
                                          return;
                                      }
                                  }
                                  else if (status != DownloadFile.DownloadStatus.NotModified)
                                  {
                                      Debug.Log("ServerNotificationCenter: can't load active notification identifier from server " + 
                                          status + "\n" + uri + "\n" + path);
                                  }
                              }, false);
        }
        
        /// <summary>
        /// For each identifier reported active, downloads &lt;serverURL&gt;/&lt;identifier&gt; to
        /// action-&lt;identifier&gt; in the cache. Only on Succeeded is the file handed to
        /// LoadNotification.
        /// </summary>
        void RequestNotifications()
        {
            RequestActiveNotificationIdentifier(identifier =>
                {
                    var uri = new Uri(serverURL + "/" + identifier);
                    var path = Path.Combine(Application.temporaryCachePath, "action-" + identifier);
                    // Rejects identifiers whose resolved path leaves the cache folder, before
                    // anything is downloaded there.
                    if (!IsInsideFolder(Application.temporaryCachePath, path))
                    {
                        Debug.Log("ServerNotificationCenter: wrong notification identifier " + identifier);
                        return;
                    }
                    DownloadFile.Load(uri, path,
                                      status =>
                                      {
                                          if (status == DownloadFile.DownloadStatus.Succeeded)
                                          {
                                              LoadNotification(identifier);
                                          }
                                          else if (status != DownloadFile.DownloadStatus.NotModified)
                                          {
                                              Debug.Log("ServerNotificationCenter: can't load notification from server " + 
                                                        status + "\n" + uri + "\n" + path);  
                                          }
                                      }, false);                    
                });
        }
        
        #region API

        /// <summary>
        /// Shows a pending notification that has an action named identifier, honoring its launch
        /// count. Returns true when the delegate was invoked. Returns false when an alert was
        /// already answered, nothing matches, or this call is only being counted.
        /// </summary>
        public bool TryShowAlert(string identifier, NotificationAction action)
        {
            if (alreadyShow)
                return false;
            
            if (notifications == null)
                return false;
            
            // Only the first matching notification in list order is considered, even if later ones
            // also match.
            var notification = notifications.Find(x =>
                {
                    var cAction = x.actions.Find(y => y.name == identifier);
                    if (cAction == null)
                        return false;
                    return true;
                });
            if (notification == null)
                return false;
            
            var a = notification.actions.Find(y => y.name == identifier);
            // launchCount 0 shows at once. Otherwise the alert appears on the call where
            // currentLaunchCount + 1 equals launchCount. Example with launchCount 3: the first
            // call sets current to 1, the second sets 2, and the third sees 2 + 1 = 3 and shows.
            // Each skipped call is saved, so counting continues after a restart.
            if (a.launchCount != 0 && a.launchCount != a.currentLaunchCount + 1)
            {
                a.currentLaunchCount++;
                SaveNotifications();
                return false;
            }
            
            action(Localization.Localize(notification.title), Localization.Localize(notification.text), 
                   Localization.Localize(notification.okTitle), Localization.Localize(notification.cancelTitle),
                   who => 
                     {
                         // Only a button named ButtonOk logs an analytics event with the URL and
                         // opens okAction; any other button, or null, just dismisses. In every
                         // case the notification is removed and the list saved.
                         if (who != null && who.name == "ButtonOk")
                         {
                             FlurryAgent.Instance.logEvent("Server Notification - Open URL", new Dictionary<string, string>
                                                           {
                                                               {"Url", notification.okAction},
                                                           });
                             Application.OpenURL(notification.okAction);
                         }
                         
                         alreadyShow = true;
                         notifications.Remove(notification);
                         SaveNotifications();
                     });
            
            // Runs as soon as the delegate returns, before the user answers. The identifier is
            // thus persisted as seen even if the app closes with the alert open, and later loads
            // drop it in ParseNotification.
            UpdateAlreadySeenNotifications(notification.identifier);
            return true;
        }
        #endregion // API
    }
}
