/*
 * A store button shows one caption for each purchase state and animates between states. The
 * captions live in a table keyed by state. The constructor fills it with localized defaults, and
 * BuyText, OpenText and Progress overwrite entries later; only the entry for the current state is
 * copied to the visible Text. SetState passes the change to SwitchState, which either applies the
 * new state at once or builds a queued animator that Update advances every frame. While that
 * animator exists, clicks and progress updates are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    public class StoreActionButton : TextButton
    {
#region Constants

        /// <summary>
        /// Caption for each state. GetText indexes this table directly, so every state added in the
        /// constructor must stay present, or a lookup for it throws.
        /// </summary>
        private Dictionary<StoreActionButtonState, string> _texts;

#endregion


#region Events

        public Action<StoreActionButton> Clicked;

#endregion


#region Internal variables

        private StoreActionButtonState _state;
        /// <summary>
        /// Non-null only while a transition is running. IsAnimating is derived from it, and Update
        /// clears it once it reports HasEnded.
        /// </summary>
        private Animator _animator;

#endregion


#region ControlBase Methods

        public StoreActionButton()
        {
            // Undefined and Wait start blank. The Download and Pause entries are replaced later by
            // the Progress setter.
            _texts = new Dictionary<StoreActionButtonState, string>{
                { StoreActionButtonState.Undefined, string.Empty },
                { StoreActionButtonState.Buy, Localization.Localize("Buy", "store") },
                { StoreActionButtonState.Download, Localization.Localize("Download", "store") },
                { StoreActionButtonState.Open, Localization.Localize("Open", "store") },
                { StoreActionButtonState.Pause, Localization.Localize("Pause", "store") },
                { StoreActionButtonState.Wait, string.Empty }
            };
        }

        public override void Awake()
        {
            base.Awake();

            // Register events.
            OnButtonClick = delegate(Button _) { OnClick(); };

            // Clean up the screen.
            State = StoreActionButtonState.Undefined;
        }

        private void Update()
        {
            if (IsAnimating) {
                // The animator is advanced by frame time, so a transition's length follows real
                // time rather than the frame count.
                _animator.Update(Time.deltaTime);
                if (_animator.HasEnded) {
                    // Dropping the finished animator makes IsAnimating false, which re-enables
                    // clicks and progress updates.
                    _animator = null;
                }
            }
        }
#endregion


#region Public methods

        public StoreActionButtonState State
        {
            get { return _state; }
            private set {
                _state = value;
                // Text is reassigned from the table so the caption always matches the new state.
                // TextButton's Text setter then recomputes the width.
                Text = GetText(State);
            }
        }

        public void SetState(StoreActionButtonState newState, bool immediately)
        {
            // Unity does not call Update on objects that are inactive in the hierarchy, so an
            // animator started there would never advance. Such changes are applied immediately
            // instead.
            SwitchState(State, newState, immediately || !gameObject.activeInHierarchy);
        }

        public float Progress
        {
            set {
                // Skipped during a transition, so captions are not swapped in mid-fade. The next
                // Progress assignment after the animation catches up.
                if (!IsAnimating) {
                    // Progress is a fraction from 0 to 1. For example, 0.456 rounds to 46, and the
                    // postfix becomes " (46%)".
                    int progress = Mathf.RoundToInt(value * 100.0f);
                    
                    var postfix = string.Format(" ({0}%)", progress);
                    
                    // While downloading, the button offers Pause with the percentage, e.g. Pause
                    // (46%). At exactly 100 it shows Extracting instead.
                    SetText(StoreActionButtonState.Download, progress == 100 ?
                            Localization.Localize("Extracting", "store") :
                            Localization.Localize("Pause", "store") + postfix);

                    // In the paused state, 0 offers Install and 100 offers Extract. Any value in
                    // between offers Resume with the percentage, e.g. Resume (46%).
                    SetText(StoreActionButtonState.Pause, progress == 0 ?
                            Localization.Localize("Install", "store") :
                            progress == 100 ?
                            Localization.Localize("Extract", "store") :
                            Localization.Localize("Resume", "store") + postfix);
                }
            }
        }
        
        public string BuyText
        {
            get {
                return GetText(StoreActionButtonState.Buy);
            }
            set {
                SetText(StoreActionButtonState.Buy, value);
            }
        }
        
        public string OpenText
        {
            get {
                return GetText(StoreActionButtonState.Open);
            }
            set {
                SetText(StoreActionButtonState.Open, value);
            }
        }
#endregion


#region Handlers

        private void OnClick()
        {
            // Clicks during a transition are dropped, so a handler never acts on a state the user
            // cannot see yet.
            if (Clicked != null && !IsAnimating) {
                Clicked(this);
            }
        }
#endregion


#region Private methods

        private void SwitchState(StoreActionButtonState fromState, StoreActionButtonState toState, bool immediately)
        {
            // A repeat of the same state is ignored only when idle. During an animation it still
            // runs and replaces the running animator.
            if (fromState == toState && !IsAnimating) {
                return;
            }
            Debug.Log(string.Format("{0} -> {1} ({2})", fromState, toState, immediately));
            if (immediately) {
                // Discarding the running animator keeps its remaining steps from overwriting the
                // values set here.
                _animator = null;
                State = toState;
                TextAlpha = 1.0f;
                // The Wait state has no visible border; every other state shows the border fully.
                BorderAlpha = State == StoreActionButtonState.Wait ? 0.0f : 1.0f;
                // The icon appears only in the Buy state, and only when the unlock mode is
                // something other than Buy.
                IsIconActive = UnlockMode != UnlockMode.Buy && State == StoreActionButtonState.Buy;
                Width = GetDesiredWidth(toState);
            }
            else {
                // The text fades out, then the border or width step runs, then the state and icon
                // swap while the text is invisible, and finally the text fades back in.
                _animator = Animator.Queue(new Animator[] {
                    Animator.Lerp(TextAlpha, 0.0f, 10f, x => TextAlpha = x),
                    GetBorderAnimator(fromState, toState),
                    Animator.Single(delegate() {
                        State = toState;
                        IsIconActive = UnlockMode != UnlockMode.Buy && State == StoreActionButtonState.Buy;
                        // Alpha is reset to 0 because the State setter changes Text, and the last
                        // step fades the text in from 0.
                        TextAlpha = 0.0f;
                    }),
                    Animator.Lerp(0.0f, 1.0f, 10, x => TextAlpha = x)
                });
            }
        }

        private Animator GetBorderAnimator(StoreActionButtonState fromState, StoreActionButtonState toState)
        {
            // Entering Wait only fades the border out; the width is left unchanged.
            if (toState == StoreActionButtonState.Wait) {
                return Animator.Lerp(1, 0, 10, x => BorderAlpha = x);
            }
            // Leaving Wait snaps the width to its target first and then fades the border in, so
            // the border never shows at the old width.
            if (fromState == StoreActionButtonState.Wait) {
                return Animator.Queue(new Animator[] {
                    Animator.Single(() => Width = GetDesiredWidth(toState)),
                    Animator.Lerp(0, 1, 10, x => BorderAlpha = x)
                });
            }
            // Between two bordered states, the width is interpolated from the current Width to the
            // new state's desired width.
            return Animator.Lerp(
                Width, 
                GetDesiredWidth(toState), 
                100,
                x => Width = x);
        }
        
        private bool HasIconForState(StoreActionButtonState state)
        {
            // This checks that the icon sprite exists, not that it is active. So whenever the
            // button has an icon sprite, the Buy state's desired width reserves room for the icon.
            return HasIcon && state == StoreActionButtonState.Buy;
        }
        
        private string GetText(StoreActionButtonState state)
        {
            return _texts[state];
        }
        
        private float GetDesiredWidth(StoreActionButtonState state)
        {
            return GetDesiredWidth(GetText(state), HasIconForState(state));
        }
        
        private void SetText(StoreActionButtonState state, string  value)
        {
            _texts[state] = value;
            
            // Texts for other states are only stored here; they become visible when the button
            // switches to that state.
            if (state == State) {
                Text = value;
            }
        }

        private bool IsAnimating
        {
            get {
                return _animator != null;
            }
        }
#endregion
    }
}
