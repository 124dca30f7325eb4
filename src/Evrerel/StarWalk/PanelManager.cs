/*
 * Keeps one lazily created instance per panel kind, indexed by the integer value of PanelType, and
 * shows panels one at a time through a stack and a single shared shift animation. Opening pushes a
 * panel and animates the shift from 1 to 0. Closing animates it from 0 to 1, then pops the stack
 * and makes the panel beneath current. Update advances that animation and passes its value to the
 * current panel and to OpenCloseProgressChanged listeners. Alerts go through ShowAlert rather than
 * Open, and after a panel closes a server notification alert tied to that panel kind may be shown.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Service;

namespace Evrerel.StarWalk
{
    public class PanelManager : MonoBehaviour, IPanelManager
    {
        /// <summary>
        /// Prefab paths under Prefabs/Interface, indexed by the integer value of PanelType, so
        /// their order has to match the enum; the part after the last slash becomes the instance
        /// name.
        /// </summary>
        string[] panelPath =
        {
            "Search/SearchView",
            "Settings/SettingsView",
            "Skylive/Skylive",
            "Help/Help",
            "Share/Share",
            "Info/InfoView",
            "Menu/MenuView",
            "Store/StoreView",
            "AlertOk",
            "AlertOkCancel",
            "Tutorial/TutorialView"
        };

        /// <summary>
        /// Notification tags looked up by the same PanelType index after a panel closes; kinds
        /// whose index is past the end of this array get no notification check.
        /// </summary>
        string[] notificationTags =
        {
            "search",
            "settings",
            "skylive",
            "help",
            "share",
            "info",
            "menu"
        };

        /// <summary>
        /// Cache filled on first use; a null slot means that kind was never loaded, and queries
        /// treat it as closed without loading it.
        /// </summary>
        Panel[] panels;
        /// <summary>
        /// Panels in opening order; the top is normally currentPanel, and finishing a close pops
        /// it.
        /// </summary>
        Stack<Panel> panelStack;
        Panel currentPanel;
        /// <summary>
        /// One animation shared by every open and close; while it runs, Close and ShowAlert are
        /// refused and Open is deferred.
        /// </summary>
        AnimatedFloat shiftAnimation = new AnimatedFloat();
        System.Array panelValues;

        public bool forceRedraw;
        /// <summary>
        /// Duration handed to StartAnimation for each open and each close.
        /// </summary>
        public float animationTime = 15;

        float screenWidth, screenHeight;
        /// <summary>
        /// Backing value of ShiftCurrent: 0 once a panel has finished opening, 1 when it is shifted
        /// fully away.
        /// </summary>
        float _ShiftCurrent;

        InterfaceScript interfaceScript;
        ServerNotificationCenter notificationCenter;

        public event Action<object, Panel> PanelLoaded;
        public event Action<object, Panel> PanelWillOpen;
        public event Action<object, Panel> PanelDidOpened;
        public event Action<object, Panel> PanelWillClose;
        public event Action<object, Panel> PanelDidClosed;
        public event Action<object, float, Panel> OpenCloseProgressChanged;

        /// <summary>
        /// Awake builds the empty cache, so it must run before any Open, Close or query that
        /// indexes panels.
        /// </summary>
        void Awake()
        {
            interfaceScript = SkyCore.interfaceScript;
            LoadPanels();
        }

        /// <summary>
        /// The stack is created here, so no panel can be opened before Start has run. A launch
        /// alert is requested once and, if the notification center calls back, shown through
        /// ShowAlert.
        /// </summary>
        void Start()
        {
            notificationCenter = new ServerNotificationCenter(
                ApplicationIdentifier,
                "http://couchdb.notifications.example/app-notifications");

            panelStack = new Stack<Panel>();

            notificationCenter.TryShowAlert("launch",
                (title, text, okTitle, cancelTitle, who) =>
                {
                    ShowAlert(title, text, okTitle, cancelTitle, who);
                });
        }

        string ApplicationIdentifier
        {
            get { return "starwalk-google"; }
        }

        void Update()
        {
            // The shift advances first so the value reported below is this frame's.
            if (shiftAnimation.Processing)
                ShiftCurrent = shiftAnimation.Update(Time.deltaTime);

            // Screen-size handle
            if (screenWidth != Screen.width || screenHeight != Screen.height)
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;

                // On a resize with nothing animating, the current panel re-measures and
                // ShiftCurrent is re-assigned its own value only to raise OpenCloseProgressChanged
                // again; the appearance update is skipped on a resize frame.
                if (!shiftAnimation.Processing)
                {
                    if (currentPanel != null)
                        currentPanel.InitSize();
                    ShiftCurrent = _ShiftCurrent;
                }
            }
            else
            {
                if (currentPanel != null)
                    currentPanel.UpdateAppearanceProgress(ShiftCurrent);
            }
        }

        /// <summary>
        /// Returns the cached panel or instantiates its prefab; a new instance is not stored in
        /// panels, so each caller does that. It is parented under the interface object, restyled
        /// from the shared Styles, owned by this manager and announced through PanelLoaded before
        /// it is returned.
        /// </summary>
        Panel LoadPanel(PanelType panelType)
        {
            int panelIndex = (int)panelType;

            if (panels[panelIndex] != null)
                return panels[panelIndex];

            UnityEngine.Object prefab = Resources.Load("Prefabs/Interface/" + panelPath[panelIndex]);
            Panel panel = ((GameObject)Instantiate(prefab)).GetComponent<Panel>();
            // For example, Search/SearchView gives the name SearchView.
            panel.name = Path.GetFileName(panelPath[panelIndex]);
            panel.gameObject.transform.parent = interfaceScript.gameObject.transform;
            Utils.ChangeStyleRecursively(
                panel.transform,
                Styles.Instance.ColorByKey,
                Styles.Instance.FontSizeByKey);

            panel.Owner = this;
            OnPanelLoaded(panel);

            return panel;
        }

        /// <summary>
        /// Sizes the cache to the number of PanelType values, so the enum values must run from 0
        /// without gaps to be valid indices.
        /// </summary>
        void LoadPanels()
        {
            panelValues = Enum.GetValues(typeof(PanelType));
            panels = new Panel[panelValues.Length];
        }

        /// <summary>
        /// Loads the panel if needed and keeps it inactive, so even a refused call leaves it
        /// cached. An already open panel or an alert kind returns at once; alerts open only through
        /// ShowAlert.
        /// </summary>
        public void Open(PanelType panelType)
        {
            int panelIndex = (int)panelType;

            if (panels[panelIndex] == null)
            {
                panels[panelIndex] = LoadPanel(panelType);
                panels[panelIndex].SetActive(false);
            }

            if (IsOpen(panelType) || IsAlert(panelType))
                return;

            // While a shift runs, the open waits for it: the handler removes itself, swaps in a
            // fresh AnimatedFloat and only then opens, so OpenPanel sets its finish handler and
            // start values on the new animation rather than on the one that just finished.
            if (shiftAnimation.Processing)
            {
                AnimatedFloat newShiftAnimation = new AnimatedFloat();

                AnimatedEntity<float>.OnFinishDelegate onFinish = null;
                onFinish = () =>
                {
                    shiftAnimation.OnFinish -= onFinish;
                    shiftAnimation = newShiftAnimation;
                    OpenImpl(panelType);
                };
                shiftAnimation.OnFinish += onFinish;
            }
            else
                OpenImpl(panelType);
        }

        void OpenImpl(PanelType panelType)
        {
            int panelIndex = (int)panelType;
            OpenPanel(panels[panelIndex]);
        }

        /// <summary>
        /// Returns false without showing anything when an alert is already open or a shift is
        /// running, as ShowAlert does.
        /// </summary>
        public bool ShowAlertOkCancel(string title, string text, Action<Button> onAlert = null)
        {
            return ShowAlert(
                        title,
                        text,
                        Localization.Localize("OK"),
                        Localization.Localize("Cancel"),
                        onAlert);
        }

        public bool ShowAlertOk(string title, string text, Action<Button> onAlert = null)
        {
            return ShowAlert(
                        title,
                        text,
                        Localization.Localize("OK"),
                        null,
                        onAlert);
        }

        /// <summary>
        /// A null cancelTitle picks the single-button alert and any other value the two-button one.
        /// OnAlert is replaced on every call, so pressing a button first closes this alert and then
        /// calls the latest onAlert with the pressed button.
        /// </summary>
        bool ShowAlert(string title, string text, string okTitle, string cancelTitle, Action<Button> onAlert)
        {
            if (IsAlertOpened || shiftAnimation.Processing)
                return false;

            PanelType panelType = cancelTitle != null ? PanelType.AlertOkCancel : PanelType.AlertOk;
            int panelIndex = (int)panelType;

            if (panels[panelIndex] == null)
                panels[panelIndex] = LoadPanel(panelType);

            Alert alert = (panels[panelIndex] as Alert);
            alert.Title = title;
            alert.Text = text;
            alert.OkTitle = okTitle;
            alert.CancelTitle = cancelTitle;
            alert.OnAlert = (who) =>
                {
                    ClosePanel(panels[panelIndex], panelType);

                    if (onAlert != null)
                        onAlert(who);
                };

            OpenPanel(panels[panelIndex]);

            return true;
        }

        /// <summary>
        /// Makes the panel current and starts the open shift from 1 to 0. Assigning OnFinish
        /// replaces any earlier handler, and the handler reads currentPanel when it fires, so it
        /// reports whichever panel is current at that moment.
        /// </summary>
        void OpenPanel(Panel panel)
        {
            currentPanel = panel;
            panelStack.Push(currentPanel);
            currentPanel.gameObject.SetActive(true);
            currentPanel.WillOpen();
            OnPanelWillOpen(currentPanel);

            shiftAnimation.OnFinish = () =>
                {
                    currentPanel.DidOpen();
                    OnPanelDidOpened(currentPanel);
                };

            shiftAnimation.StartAnimation(1, 0, Curve.Linear, animationTime);
        }

        float ShiftCurrent
        {
            get { return _ShiftCurrent; }
            set
            {
                // With no current panel the value is dropped rather than stored, and no progress
                // event is raised.
                if (currentPanel == null)
                    return;

                _ShiftCurrent = value;
                OnOpenCloseProgressChanged(_ShiftCurrent, currentPanel);
            }
        }

        /// <summary>
        /// Finds the panel's kind by reference in the cache and closes it; a panel not in the cache
        /// is ignored. Unlike Close, it does not check whether a shift is running or whether the
        /// panel is open.
        /// </summary>
        public void ClosePanel(Panel panel)
        {
            for (int i = 0; i < panels.Length; ++i)
                if (panels[i] == panel)
                {
                    ClosePanel(panel, (PanelType)i);
                    break;
                }
        }

        public bool Close(PanelType panel)
        {
            // Returns false when the panel is not open or a shift is already running.
            if (!IsOpen(panel) || shiftAnimation.Processing)
                return false;

            ClosePanel(panels[(int)panel], panel);
            return true;
        }

        /// <summary>
        /// Raises the will-close hooks and sets the progress to 1 before animating from 0 to 1.
        /// When that finishes the panel is hidden and the stack popped, and any panel beneath
        /// becomes current with the animation target and progress set to 1. Then the notification
        /// center may show an alert for this panel kind.
        /// </summary>
        void ClosePanel(Panel panel, PanelType panelType)
        {
            panel.WillClose();
            OnPanelWillClose(panel);
            ShiftCurrent = 1;

            shiftAnimation.OnFinish = () =>
                {
                    panel.DidClose();
                    panel.gameObject.SetActive(false);
                    OnPanelDidClosed(panel);

                    currentPanel = null;

                    panelStack.Pop();
                    if (panelStack.Count != 0)
                    {
                        currentPanel = panelStack.Peek();

                        shiftAnimation.target = 1.0f;
                        ShiftCurrent = 1;
                    }

                    // Example: closing the panel at index 2 checks the third tag, while an index
                    // of 7 or more checks nothing.
                    int type = (int)panelType;
                    if (type < notificationTags.Length)
                        notificationCenter.TryShowAlert(
                            notificationTags[type],
                            (title, text, okTitle, cancelTitle, who) =>
                            {
                                ShowAlert(title, text, okTitle, cancelTitle, who);
                            });
                };

            shiftAnimation.StartAnimation(0, 1, Curve.Linear, animationTime);
        }

        /// <summary>
        /// The first successful Close starts a shift, so every later Close in the same call returns
        /// false. With two panels open, the first begins closing, the second stays open and the
        /// result is false.
        /// </summary>
        public bool CloseAll()
        {
            bool result = true;

            foreach (PanelType panelType in panelValues)
            {
                int panelIndex = (int)panelType;

                if (panels[panelIndex] == null)
                    continue;

                if (panels[panelIndex].IsOpen())
                    result &= Close(panelType);
            }

            return result;
        }

        public bool IsOpen(PanelType panel)
        {
            int panelIndex = (int)panel;
            return panels[panelIndex] != null && panels[panelIndex].IsOpen();
        }

        bool IsAlertOpened
        {
            get { return IsOpen(PanelType.AlertOk) || IsOpen(PanelType.AlertOkCancel); }
        }

        bool IsAlert(PanelType panel)
        {
            return panel == PanelType.AlertOk || panel == PanelType.AlertOkCancel;
        }

        public Panel CurrentOpenPanel()
        {
            return currentPanel;
        }

        /// <summary>
        /// Loads and caches the panel on demand; unlike Open, it does not deactivate a freshly
        /// loaded one.
        /// </summary>
        public Panel GetPanel(PanelType panelType)
        {
            int panelIndex = (int)panelType;

            Panel panel = panels[panelIndex];

            if (panel == null)
            {
                panel = LoadPanel(panelType);
                panels[panelIndex] = panel;
            }

            return panel;
        }

        public bool IsAnyOpen()
        {
            foreach (PanelType panelType in panelValues)
            {
                Panel panel = panels[(int)panelType];

                if (panel != null && panel.IsOpen())
                    return true;
            }

            return false;
        }

        public bool IsAnyOpenOrAnimating
        {
            get
            {
                // Also true after a close that left a panel beneath, since currentPanel is then
                // that panel.
                return IsAnyOpen() || shiftAnimation.Processing || currentPanel != null;
            }
        }

        public bool IsAnimating
        {
            get { return shiftAnimation.Processing; }
        }

        public bool IsAnyOpenExceptOne(PanelType panelType)
        {
            foreach (PanelType type in panelValues)
            {
                if (type == panelType) continue;

                Panel panel = panels[(int)type];

                if (panel != null && panel.IsOpen())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each On helper raises its event with this manager as sender, does nothing when there are
        /// no subscribers, and can be overridden by subclasses.
        /// </summary>
        protected virtual void OnPanelLoaded(Panel panel)
        {
            if (PanelLoaded != null)
                PanelLoaded(this, panel);
        }

        protected virtual void OnPanelWillOpen(Panel panel)
        {
            if (PanelWillOpen != null)
                PanelWillOpen(this, panel);
        }

        protected virtual void OnPanelDidOpened(Panel panel)
        {
            if (PanelDidOpened != null)
                PanelDidOpened(this, panel);
        }

        protected virtual void OnPanelWillClose(Panel panel)
        {
            if (PanelWillClose != null)
                PanelWillClose(this, panel);
        }

        protected virtual void OnPanelDidClosed(Panel panel)
        {
            if (PanelDidClosed != null)
                PanelDidClosed(this, panel);
        }

        protected virtual void OnOpenCloseProgressChanged(float openCloseProgress, Panel panel)
        {
            if (OpenCloseProgressChanged != null)
                OpenCloseProgressChanged(this, openCloseProgress, panel);
        }
    }
}
