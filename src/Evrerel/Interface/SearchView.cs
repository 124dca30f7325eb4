/*
 * Search panel with two SearchLists sharing one ISearchProvider: a common list for the selected
 * tab or typed results, and a child list for an opened group. Opening a group animates Shift from
 * 0 to 1, moving the edit bar and tabs with the common list and the navigation bar with the child
 * list. Closing slides back, and OnShiftFinish hides whichever list went off view. searchProvider
 * must be assigned before Start, which passes it to both lists and builds the tabs. Hardware back
 * and the two back buttons close the group, clear the search or close the panel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    public class SearchView : Panel
    {
        public ISearchProvider searchProvider;

        private SearchList childList;
        private SearchList commonList;
        private ClippingPanel listClippingPanel;
        private Control editBar;
        private EditText editText;
        private TabControl searchTab;
        private Control navigationBar;
        private SpriteText navigationTitle;
        private SimpleWaitWheel loadingIndicator;

        public float animationTime = 0.25f;

        private Dictionary<string, int> tabNameToIndexMap;
        
        public SearchView() : base() {}

        public override void Awake()
        {
            base.Awake();
            childList = transform.Find("ChildList").GetComponent<SearchList>();
            childList.SetActive(false);
            commonList = transform.Find("CommonList").GetComponent<SearchList>();
			// Both lists start hidden; Start shows the common list through OnSearchTab.
			commonList.SetActive(false);
            listClippingPanel = transform.Find("ListClippingPanel").GetComponent<ClippingPanel>();
            editBar = transform.Find("EditBar").GetComponent<Control>();
            searchTab = transform.Find("SearchTab").GetComponent<TabControl>();
			searchTab.OnElementSelected = OnSearchTab;
            navigationBar = transform.Find("NavigationBar").GetComponent<Control>();
			
			shiftAnimation.OnFinish = OnShiftFinish;
			// Must follow the lookups above, since the Shift setter moves all of these controls.
			// At 0 the common side stays in place and the child side is offset by a full panel
			// width.
			Shift = 0f;
        }

        private void Start()
        {
			commonList.searchProvider = this.searchProvider;
			childList.searchProvider = this.searchProvider;

            CheckBox[] boxes = searchProvider.GetTabCheckboxes();
            tabNameToIndexMap = new Dictionary<string, int>();

            for (int i = 0; i < boxes.Length; ++i)
            {
                boxes[i].transform.localPosition = new Vector3(0f, 0f, searchTab.transform.position.z);
                searchTab.AddElement(boxes[i]);
                Utils.ColorizeRecursively(boxes[i].transform, Styles.Instance.ColorByKey);
                // Tab names key the index lookup in OnSearchTab; with duplicate names the later
                // index wins.
                tabNameToIndexMap[boxes[i].name] = i;
            }

            if (boxes.Length > 0)
                searchTab.SelectElement(boxes[0]);

			// Called directly so the common list gets its first content here.
			OnSearchTab(searchTab, searchTab.GetSelected());
			
            editText = editBar.transform.Find("SearchBar/EditField").GetComponent<EditText>();
            editText.OnTextChanged += OnSearchTextChanged;
            Button backButton = editBar.transform.Find("BackButton").GetComponent<Button>();
            backButton.OnButtonClick = delegate(Button who)
            {
                if (this.IsClosing)
                    return;

                Audio.PlayClick();
                // Back first clears a non-empty search, which restores the tab view through
                // OnSearchTextChanged; a press with an empty field closes the panel.
                if (!string.IsNullOrEmpty(editText.GetText())) 
                {
                    // Clear search field
                    editText.SetText(string.Empty);
                    OnSearchTextChanged(editText, string.Empty);
                    // HACK: Redraw edit text.
                    editText.SetVisibility(false);
                    editText.SetVisibility(true);
                }
                else 
                {
                    Close();
                }
            };

            navigationTitle = navigationBar.transform.Find("Title").GetComponent<SpriteText>();
            loadingIndicator = navigationBar.transform.Find("NavigationWaitWheel").GetComponent<SimpleWaitWheel>();
            loadingIndicator.SetActive(false);
            Button navBackButton = navigationBar.transform.Find("BackButton").GetComponent<Button>();
			navBackButton.OnButtonClick = delegate(Button who) {
				Debug.Log("Child back button");
				Audio.PlayClick();
				CloseChild();
			};

            navigationBar.SetActive(false);

            GameObject shadow = (GameObject) GameObject.Instantiate(Resources.Load(searchProvider.PanelShadowPrefabPath));
            shadow.transform.parent = this.transform;
            Utils.ColorizeRecursively(shadow.transform, Styles.Instance.ColorByKey);
        }

        public override void OnDestroy()
        {
            editText.OnTextChanged -= OnSearchTextChanged;
            base.OnDestroy();
        }

		private void ScrollToStart()
		{
			childList.ScrollToItem(0, 0, false);
			commonList.ScrollToItem(0, 0, false);
		}

		private void OnSearchTab(TabControl who, CheckBox sender)
        {
            Audio.PlayClick();
            int tabIndex = -1;
            if (sender != null)
            {
                // An unknown name leaves tabIndex at 0, since TryGetValue writes the default on a
                // miss; only a null sender keeps -1.
                tabNameToIndexMap.TryGetValue(sender.name, out tabIndex);
			}
			searchProvider.SelectTab(tabIndex);
			ScrollToStart();
			commonList.SetActive(true);
			commonList.tabIndex = tabIndex;
			// The common list and its clipping start below the tab bar's height.
			commonList.BorderMin.y = searchTab.DesignSize.y;
            commonList.ResetContent();
			commonList.Layout(commonList.parent);
			listClippingPanel.BorderMin.y = searchTab.DesignSize.y;
        }

        private void OnSearchTextChanged(EditText who, string text)
        {
            if (IsOpen())
            {
                // An emptied field returns to the selected tab and shows the tabs again. Any other
                // text lists provider results under tab index -1 at full height, with the tabs and
                // the child list hidden.
                if (text.Length == 0)
                {
					OnSearchTab(searchTab, searchTab.GetSelected());
					searchTab.SetActive(true);
                }
                else
                {
                    searchProvider.UpdateSearchResults(text);
					commonList.tabIndex = -1;
                    commonList.BorderMin.y = 0f;
					commonList.ResetContent();
					commonList.Layout(commonList.parent);
					commonList.ScrollToItem(0, 0, false);
                    listClippingPanel.BorderMin.y = 0f;
					childList.SetActive(false);
					searchTab.SetActive(false);
                }
            }
        }

        public void OpenGroup(int section, int index)
        {
			// The group is taken from the common list's current tab, which is -1 while results are
			// shown.
			searchProvider.SetCurrentGroup(commonList.tabIndex, section, index);
            childList.SetActive(true);
            listClippingPanel.BorderMin.y = 0f;
			Debug.Log("List clipping panel = " + listClippingPanel.BorderMin.y);

            childList.ResetContent();
            childList.tabIndex = -1;
			childList.ScrollToItem(0, 0, false);
            ChangeState(false);
            navigationBar.SetActive(true);
            navigationTitle.Text = searchProvider.GroupTitle;
            // Slides toward Shift 1 over animationTime; OnShiftFinish then hides the common list.
            shiftAnimation.StartAnimation(1f, Shift, Curve.Linear, animationTime);
        }

        public void CloseChild()
        {
			shiftAnimation.StartAnimation(0f, Shift, Curve.Linear, animationTime);
            // Reactivated before the slide back so it is visible while it moves in.
            commonList.SetActive(true);
            commonList.ResetContent();
			Debug.Log("Close child");
            ChangeState(true);
        }

		private void OnShiftFinish()
		{
			Debug.Log("OnShiftFinish " + Shift);
			// Exact comparison: the common list is hidden only when the animation ended at 1.
			if (shiftAnimation.Current == 1f)
			{
				commonList.SetActive(false);
			}
			else
			{
				childList.SetActive(false);
				// Clipped as the common list is laid out: under the tab bar, or at full height
				// when text was typed during the slide and the tabs are hidden.
				listClippingPanel.BorderMin.y = commonList.BorderMin.y;
				navigationBar.SetActive(false);
				// Clears the provider's group once the slide back has finished; results typed during
				// the slide were read while the group was open, so the common list is built again.
				searchProvider.SetCurrentGroup(-1, 0, 0);
				ResetContent();
			}
		}
    
		private float _shift;
		private float Shift
		{
			get
			{
				return _shift;
			}
			set
			{
				_shift = value;
				float width = this.size.x;
				// Offsets are in absolute panel width. With width 800 and Shift 0.25, the common
				// side gets -200 and 200 on its min and max x borders, and the child side gets 600
				// and -600.
				float offsetCommon = -width * _shift;
                commonList.BorderMin.x = offsetCommon;
                searchTab.BorderMin.x = offsetCommon;
                editBar.BorderMin.x = offsetCommon;
                commonList.BorderMax.x = -offsetCommon;
                searchTab.BorderMax.x = -offsetCommon;
                editBar.BorderMax.x = -offsetCommon;
				
				float offsetChild = width * (1f - _shift);
				childList.BorderMin.x = offsetChild;
                navigationBar.BorderMin.x = offsetChild;
                childList.BorderMax.x = -offsetChild;
                navigationBar.BorderMax.x = -offsetChild;
				// Remembers the width the offsets were computed for, so Update can redo them after
				// a resize.
				_lastPanelWidth = width;
			}
		}

		private float _lastPanelWidth;

		private AnimatedFloat shiftAnimation = new AnimatedFloat();

		private void Update()
		{
			if (shiftAnimation.Processing)
			{
				Shift = shiftAnimation.Update(Time.deltaTime);
			}
			else
			{
				if (_lastPanelWidth != this.size.x)
				{
					// Re-applies the current value after a width change. For example, Shift 1 on a
					// panel grown from 800 to 1000 needs the common offset to become -1000.
					Shift = Shift;
				}
			}
		}

        public override void WillOpen()
        {
            base.WillOpen();
        }

        public override void WillClose()
        {
            base.WillClose();
            ChangeState(false);
        }

        private void BackHandler()
        {
            // While a group is open or still sliding, back returns to the common list instead of
            // closing.
            if (Shift == 0f) {
                Close();
            } else {
                CloseChild();
            }
        }

        public override void DidOpen()
        {
            base.DidOpen();
            // Subscribed only while open; DidClose removes it.
            HardwareInputManager.BackPressed += BackHandler;
            ChangeState(true);
        }

        public override void DidClose()
        {
            HardwareInputManager.BackPressed -= BackHandler;
            base.DidClose();
        }

        public void ChangeState(bool val)
        {
            // editText is assigned in Start, so calls before that do nothing.
            if (editText != null)
                editText.SetVisibility(val);
        }

		public void ResetContent()
		{
			// Only active lists are rebuilt and laid out.
			if (commonList.gameObject.activeSelf)
			{
				commonList.ResetContent();
				commonList.Layout(commonList.parent);
			}
			if (childList.gameObject.activeSelf)
			{
				childList.ResetContent();
				childList.Layout(childList.parent);
			}
		}

        public void SetWaitWheelActive(bool active)
        {
            loadingIndicator.SetActive(active);
        }

        public Control GetCurrentListItem(int section, int index)
        {
            // The common list is preferred when both are active, as during a slide.
            if (commonList.gameObject.activeSelf)
            {
                return commonList.GetItem(section, index);
            }
            else if (childList.gameObject.activeSelf)
            {
                return childList.GetItem(section, index);
            }
            return null;
        }
    }    
}
