// The city list of the menu: the current location first, the cities filtered by the start of a word, a city chosen
// and saved; the Locate button, and its alert when the device has no fix.
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Interface.Menu;
using Evrerel.StarWalk;
using UnityEngine;
using Xunit;

public class LocationTests
{
	/// <summary>
	/// The menu opened, then its city list opened by the menu's Location row; the device lets the app ask for
	/// its place (fix: what it finds).
	/// </summary>
	static LocationList Open(LocationInfo? fix = null)
	{
		InterfaceScript ui = SkyApp.Start(() => {
			Input.location.isEnabledByUser = true;
			Input.location.DeviceFix = fix;
		});
		SkyApp.Click("Interface/MenuButton");
		SkyApp.Steps(30);
		TextButton row = Hud.Row(GameObject.Find("Interface/MenuView").GetComponent<NewMenuView>(), "OpenLocation");
		row.OnButtonClick(row);
		SkyApp.Steps(3);
		return GameObject.Find("Interface/MenuView/LocationList").GetComponent<LocationList>();
	}

	static List<ListItem> Rows(LocationList list)
	{
		var rows = new List<ListItem>();
		for (int i = 0; i < list.ItemCount(0); i++)
			if (list.GetItem(0, i) is ListItem item)
				rows.Add(item);
		return rows;
	}

	static void Type(string text)
	{
		SkyApp.Tap(GameObject.Find("Interface/MenuView").transform, "EditBar(Clone)/SearchBar/EditField");
		Input.TypeText(text);
		SkyApp.Steps(2);
	}

	[Fact]
	public void ACityFoundByAWordOfItsNameIsChosenAndSaved()
	{
		LocationList list = Open();

		List<ListItem> rows = Rows(list);
		Assert.Equal("Current Location", rows[0].Text);
		Assert.Equal("London", rows.Single(r => r.Comment == "United Kingdom").Text);

		// A word's start matches, wherever the word is; a word's middle does not.
		Type("yor");
		Assert.Equal(new[] { "New York" }, Rows(list).Select(r => r.Text));
		Type("\b\b\bork");
		Assert.Empty(Rows(list));
		Type("\b\b\b\b");
		Assert.Equal("Current Location", Rows(list)[0].Text);

		Type("lon");
		Ui.Tap(Ui.ScreenPoint(Rows(list).Single(r => r.Text == "London")));

		Location chosen = SkyCore.navigator.GetObserver().CurrentLocation;
		Assert.Equal("London", chosen.Name);
		Assert.False(States.isHere);
		Assert.Equal("London", PlayerPrefs.GetString("Location.Name"));
		Assert.Equal(51.5074f, PlayerPrefs.GetFloat("Location.Latitude"), 3);
		SkyApp.NoExceptions();
	}

	[Fact]
	public void LocateWithoutAFixShowsTheAlertAndKeepsThePlace()
	{
		LocationList list = Open();
		Location before = SkyCore.navigator.GetObserver().CurrentLocation;

		SkyApp.Tap(GameObject.Find("Interface/MenuView").transform, "EditBar(Clone)/LocateButton");
		SkyApp.Steps(30);

		Assert.True(SkyApp.Panels.IsOpen(PanelType.AlertOk));
		Assert.Same(before, SkyCore.navigator.GetObserver().CurrentLocation);

		// Its OK answers it, and the city under it is not chosen.
		Ui.Tap(Ui.ScreenPoint(SkyApp.Panels.GetPanel(PanelType.AlertOk).GetChild<Button>("ButtonOk", false)));
		SkyApp.Steps(30);
		Assert.False(SkyApp.Panels.IsOpen(PanelType.AlertOk));
		Assert.Same(before, SkyCore.navigator.GetObserver().CurrentLocation);
	}

	[Fact]
	public void LocateWithAFixMovesTheObserverThere()
	{
		LocationList list = Open(new LocationInfo(48.85f, 2.35f, 35));
		SkyApp.Steps(10);
		Type("lon");
		Ui.Tap(Ui.ScreenPoint(Rows(list).Single(r => r.Text == "London")));
		Assert.False(States.isHere);

		SkyApp.Tap(GameObject.Find("Interface/MenuView").transform, "EditBar(Clone)/LocateButton");

		Assert.True(States.isHere);
		Location here = SkyCore.navigator.GetObserver().CurrentLocation;
		Assert.Equal(48.85, here.Latitude, 2);
		Assert.Equal(2.35, here.Longitude, 2);
		Assert.False(SkyApp.Panels.IsOpen(PanelType.AlertOk));
	}
}
