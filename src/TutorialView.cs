/*
 * A paged tutorial panel. On opening it builds 8 slide descriptions, wires the slide view, page
 * indicator and skip button, and forces a shared pixel scale on every child control. Each slide
 * shown is marked as viewed. Once all slides have been seen, the skip button reads "close" and its
 * new size is recalculated. Closing through the button or the hardware back key logs whether the
 * tutorial was finished or skipped. Layout centres the panel on the display and sizes the side
 * fades of the slide strip.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

public class TutorialView : Panel
{
	private Button skipButton;
	private SpriteText skipButtonTitle;
	private TutorialSlideView slideView;
	private FadeClippingPanel clipPanel;
	
	private PageIndicator pageIndicator;
	private List<bool> viewedSlides;
	
	float tutorialPixelScale = 2;
	
	public override void Awake()
	{
		base.Awake();
		
		skipButton = transform.Find("SkipButton").GetComponent<Button>();
		skipButtonTitle = skipButton.transform.Find("Title").GetComponent<SpriteText>();
		
		slideView = transform.Find("SlideView").GetComponent<TutorialSlideView>();
		
		clipPanel = transform.Find("SlideViewClippingPanel").GetComponent<FadeClippingPanel>();

		pageIndicator = transform.Find("PageIndicator").GetComponent<PageIndicator>();
		
		// Whole-number scale based on a 320-unit short side. For example, a 750×1334 screen gives
		// floor(2.34) = 2.
		tutorialPixelScale = Mathf.Floor(Mathf.Min(Screen.width, Screen.height) / 320f);
	}
	
	void Start()
	{
		forcedScale = tutorialPixelScale;
		foreach (Control control in GetComponentsInChildren<Control>())
			control.forcedScale = tutorialPixelScale;
		
		Layout();
	}
	
	/// <summary>
	/// Slide tags and image paths are numbered from 1 while list indices start at 0. Slide 1 gets
	/// two text strings, and slides 3, 5, 6 and 7 get icons. viewedSlides is rebuilt all false each
	/// time the tutorial opens.
	/// </summary>
	void FillSlideData()
	{
		List<TutorialSlideInfo> slides = new List<TutorialSlideInfo>();
		viewedSlides = new List<bool>();
		const int pagesCount = 8;
		
		for (int i = 0; i < pagesCount; i++)
		{
			var info = new TutorialSlideInfo();		
			info.mainTextStringTags = new string[] { string.Format("tutorial_slide_{0}_string_1", i + 1) };
			info.titleStringTag = string.Format("tutorial_slide_{0}_title", i + 1);
			info.imagePath = string.Format("Textures/Interface/Tutorial/tutorial_slide_{0}", i + 1);
			
			slides.Add(info);
			viewedSlides.Add(false);
		}
		
		slides[0].mainTextStringTags = new string[] { "tutorial_slide_1_string_1", "tutorial_slide_1_string_2" };
		
		slides[2].iconPath = "Textures/Interface/Tutorial/tutorial_icon_1";
		
		slides[4].iconPath = "Textures/Interface/Tutorial/tutorial_icon_2";
		
		slides[5].iconPath = "Textures/Interface/Tutorial/tutorial_icon_3";
		
		slides[6].iconPath = "Textures/Interface/Tutorial/tutorial_icon_3";

		slideView.slideData = slides.ToArray();
	}
	
	bool hasSeenAll;
	/// <summary>
	/// The setter calls UpdateButton only when the value actually changes.
	/// </summary>
	bool HasSeenAll
	{
		get { return hasSeenAll; }
		set
		{
			if(hasSeenAll != value)
			{
				hasSeenAll = value;
				UpdateButton();
			}
		}
	}
	
	/// <summary>
	/// Recomputes whether every slide has been seen, so the button switches to "close" on the first
	/// view of the last unseen slide.
	/// </summary>
	void OnSlideOpened(int index)
	{
		viewedSlides[index] = true;
		pageIndicator.curPage = index;
		bool all = true;
		for (int i = 0; i < viewedSlides.Count; i++)
			if (!viewedSlides[i])
				all = false;
		HasSeenAll = all;
		
		// workaround for tutorial pixel size
		foreach (var control in GetComponentsInChildren<Control>(true))
			control.forcedScale = tutorialPixelScale;
	}
	
	void OnSkipButton(Button who)
	{
		Audio.PlayClick();
		
		CloseTutorial();
	}
	
	/// <summary>
	/// Both the skip button and the back key end up here.
	/// </summary>
	void CloseTutorial()
	{
		if (HasSeenAll)
			FlurryAgent.Instance.logEvent("Tutorial - Close");
		else
			FlurryAgent.Instance.logEvent("Tutorial - Skip");
		Close();
	}
	
	void UpdateButton()
	{
		if (skipButtonTitle != null)
		{
			if (HasSeenAll)
				skipButtonTitle.Text = Localization.Localize("close");
			else
				skipButtonTitle.Text = Localization.Localize("Skip");
			// Text width is rounded by EvenSize before the whole button is resized to fit its
			// content.
			skipButtonTitle.DesignSize.x = EvenSize(skipButtonTitle.GetTextWidth(skipButtonTitle.Text));
			
		}
		if (skipButton != null)
			skipButton.DesignSize = skipButton.get_sufficient_size(false);
	}
	
	public override void OnLayout()
	{
		if (clipPanel != null)
		{
			// Fade width is half of the space beside the slide, capped at one slide width. For
			// example, a 1000-wide panel and a 400-wide slide give a 300 fade and a clip width of
			// min(1000, 1200) = 1000.
			var border = Mathf.Min((get_size().x - slideView.get_size().x) / 2, slideView.get_size().x);
			clipPanel.leftFade = border;
			clipPanel.rightFade = border;
			clipPanel.DesignSize.x = Mathf.Min(get_size().x, 3 * slideView.get_size().x);
		}
		
		if (pageIndicator != null)
		{
			var tutorialPanelSize = get_size();
			// In portrait, the indicator is raised by the button height minus half its own height.
			if (tutorialPanelSize.x > tutorialPanelSize.y) // landscape
				pageIndicator.BorderMin.y = 0;
			else if (skipButton != null)
				pageIndicator.BorderMin.y = skipButton.get_size().y - pageIndicator.DesignSize.y/2;	
		}
	}
	
	public override void WillOpen()
	{
		base.WillOpen();
		
		skipButtonTitle.Text = Localization.Localize("Skip");
		skipButton.OnButtonClick = OnSkipButton;
		
		slideView.OnSlideOpen = OnSlideOpened;
		// Must run before pageCount is set, because it creates viewedSlides.
		FillSlideData();
		pageIndicator.pageCount = viewedSlides.Count;
		slideView.Init();
		
		UpdateButton();
		
		foreach (Control control in GetComponentsInChildren<Control>())
			control.forcedScale = tutorialPixelScale;
	}
	
	public override void DidOpen()
	{
		base.DidOpen();
		// Paired with the removal in DidClose, so the handler is attached only while the tutorial
		// is open.
		HardwareInputManager.BackPressed += CloseTutorial;
	}
	
	public override void DidClose()
	{
		skipButton.OnButtonClick = null;
		slideView.OnSlideOpen = null;
		pageIndicator.pageCount = 0;
		slideView.Clean();
		HardwareInputManager.BackPressed -= CloseTutorial;
		base.DidClose();
	}
	
	/// <summary>
	/// Always asks for redraw so the appearance animation is applied every frame.
	/// </summary>
	public override bool NeedRedraw(float animationState)
	{
		return true;
	}
	
	float _appearanceProgress;
	public override void UpdateAppearanceProgress(float animationState)
	{
		float oldAlpha = 0;
		
		alpha = animationState;
		
		// Kept for Rects, which reports the panel with this progress.
		_appearanceProgress = animationState;

		if (oldAlpha == 0 && alpha != 0)
			Layout(transform.parent.GetComponent<Control>());
	}

	/// <summary>
	/// Centres the panel on the main display. For example, a 1920-wide rendering with a 1200-wide
	/// panel gives an x offset of 360.
	/// </summary>
	public override RectInfo[] Rects()
	{
		var controlSize = get_size(false);
		
		var width = (Display.main.renderingWidth - controlSize.x) / 2;
		var height = (Display.main.renderingHeight - controlSize.y) / 2;
		
		return new[] {
			new RectInfo(width, height, controlSize.x, controlSize.y, _appearanceProgress)
		};
	}
}
