// The main menu panel: a page of rows built from MenuBuilder's items, each showing its value from the menu
// controller and telling the controller when it is tapped; a page item opens its own rows, or the content a
// caller added for it (the location list). The Back key leads from a page to the first one, and from there out.
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface.Menu
{
	public class NewMenuView : Panel
	{
		/// <summary>
		/// Design pixels from one row to the next.
		/// </summary>
		public float rowHeight = 44;

		IMenuController controller;
		MenuBuilder builder;
		readonly Dictionary<string, KeyValuePair<Control, NavigationBar>> children = new Dictionary<string, KeyValuePair<Control, NavigationBar>>();
		readonly List<TextButton> rows = new List<TextButton>();
		readonly List<MenuBuilder.Item> items = new List<MenuBuilder.Item>();
		ScrollView list;

		/// <summary>
		/// The page shown: null for the first one.
		/// </summary>
		public string CurrentItem { get; private set; }

		public void Init(IMenuController controller, MenuBuilder builder)
		{
			this.controller = controller;
			this.builder = builder;
			list = GetChild<ScrollView>("Rows");
			OpenItem(null);
		}

		public override void WillOpen()
		{
			base.WillOpen();
			// Each opening starts on the first page, its rows showing their values and dimming as they are now.
			OpenItem(null);
		}

		public override void DidOpen()
		{
			base.DidOpen();
			HardwareInputManager.BackPressed += Back;
		}

		public override void DidClose()
		{
			HardwareInputManager.BackPressed -= Back;
			base.DidClose();
		}

		void Back()
		{
			if (CurrentItem != null)
				OpenItem(null);
			else
				Close();
		}

		/// <summary>
		/// Content for a page item, shown with its navigation bar in place of rows.
		/// </summary>
		public void AddChild(string name, Control content, NavigationBar navigationBar)
		{
			children[name] = new KeyValuePair<Control, NavigationBar>(content, navigationBar);
			// The content fills the page under its bar.
			content.Anchor = new[] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
			content.BorderMax.y = navigationBar.DesignSize.y;
			content.transform.parent = transform;
			navigationBar.transform.parent = transform;
			content.gameObject.SetActive(false);
			navigationBar.gameObject.SetActive(false);
		}

		/// <summary>
		/// Opens the page of the item (null: the first page).
		/// </summary>
		public void OpenItem(string name)
		{
			CurrentItem = name;
			foreach (KeyValuePair<Control, NavigationBar> other in children.Values)
			{
				other.Key.SetActive(false);
				other.Value.SetActive(false);
			}
			foreach (TextButton row in rows)
				Destroy(row.gameObject);
			rows.Clear();
			items.Clear();

			KeyValuePair<Control, NavigationBar> child;
			if (name != null && children.TryGetValue(name, out child))
			{
				child.Key.gameObject.SetActive(true);
				child.Value.gameObject.SetActive(true);
			}
			List<MenuBuilder.Item> page = name == null ? builder.Root : Find(builder.Root, name);
			list.SetActive(page != null);
			if (page == null)
				return;
			list.ContentSize = rowHeight * page.Count;
			list.ScrollToPos(0, false);
			foreach (MenuBuilder.Item item in page)
				AddRow(item);
		}

		static List<MenuBuilder.Item> Find(List<MenuBuilder.Item> page, string name)
		{
			foreach (MenuBuilder.Item item in page)
			{
				if (item.kind != MenuBuilder.ItemKind.Page)
					continue;
				if (item.name == name)
					return item.children;
				List<MenuBuilder.Item> found = Find(item.children, name);
				if (found != null)
					return found;
			}
			return null;
		}

		void AddRow(MenuBuilder.Item item)
		{
			TextButton row = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Buttons/TextButton"))).GetComponent<TextButton>();
			row.name = item.name;
			row.transform.parent = list.CreateItem(0, 0).transform;
			row.Anchor = new[] { Control.anchor.CENTER, Control.anchor.MAX_SIDE };
			row.BorderMax.y = rowHeight * rows.Count;
			row.OnButtonClick = _ => Click(item);
			rows.Add(row);
			items.Add(item);
			Refresh(rows.Count - 1);
		}

		/// <summary>
		/// The row's text: its title and its value.
		/// </summary>
		void Refresh(int index)
		{
			MenuBuilder.Item item = items[index];
			string title = Localization.Localize(item.title);
			switch (item.kind)
			{
				case MenuBuilder.ItemKind.Boolean:
					title += ": " + Localization.Localize(controller.GetBoolean(item.name) ? "On" : "Off");
					break;
				case MenuBuilder.ItemKind.Choice:
					title += ": " + Localization.Localize(controller.GetString(item.name));
					break;
				case MenuBuilder.ItemKind.Slider:
					title += ": " + controller.GetFloat(item.name).ToString("0.0");
					break;
				case MenuBuilder.ItemKind.Text:
					title = controller.GetString(item.name);
					break;
			}
			rows[index].Text = title;
			rows[index].alpha = controller.IsItemEnabled(item.name) ? 1 : 0.5f;
		}

		/// <summary>
		/// A tap on the row: a toggle flips, a choice moves to the next, the slider steps up (back to its minimum
		/// past the maximum), a page opens, an action is performed.
		/// </summary>
		void Click(MenuBuilder.Item item)
		{
			if (!controller.IsItemEnabled(item.name))
				return;
			controller.PlayClick();
			switch (item.kind)
			{
				case MenuBuilder.ItemKind.Boolean:
					controller.SetBoolean(item.name, !controller.GetBoolean(item.name));
					break;
				case MenuBuilder.ItemKind.Choice:
					int next = (System.Array.IndexOf(item.choices, controller.GetString(item.name)) + 1) % item.choices.Length;
					controller.SetString(item.name, item.choices[next]);
					break;
				case MenuBuilder.ItemKind.Slider:
					float value = controller.GetFloat(item.name) + 1;
					controller.SetFloat(item.name, value > item.max ? item.min : value);
					controller.PerformAction("SliderStopped", null);
					controller.PerformAction("SliderEnded", null);
					break;
				case MenuBuilder.ItemKind.Page:
					controller.PerformAction("OpenItem", item.name);
					return;
				case MenuBuilder.ItemKind.Action:
					controller.PerformAction(item.name, item.parameter);
					return;
			}
			for (int i = 0; i < rows.Count; i++)
				Refresh(i);
		}
	}
}
