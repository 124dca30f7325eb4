// The date and time of the sky: a clock button that opens the fields year, month, day, hour and minute, of which the
// one tapped is the unit the time spinner moves by, and a "now" button. The fields show JD in the device's time zone.
using System;
using Evrerel.Space;
using UnityEngine;

namespace Evrerel.Interface
{
	/// <summary>
	/// Children: the check boxes "year", "month", "day", "hour" and "minute" (each showing its value in a "Title"),
	/// and the buttons "now" and "clock".
	/// </summary>
	public class TimePicker : Control
	{
		public delegate void ModeChangedDelegate(TimePicker who, int mode);
		public delegate void ButtonClickDelegate(TimePicker who, string id);

		static readonly string[] modeNames = { "year", "month", "day", "hour", "minute" };

		public ModeChangedDelegate OnModeChanged;
		public ButtonClickDelegate OnButtonClick;
		public int selectedMode = 2;

		readonly CheckBox[] modes = new CheckBox[modeNames.Length];
		Button now, clock;
		double jd;
		bool opened, active = true, nowOpened;

		public override void Awake()
		{
			base.Awake();
			for (int i = 0; i < modeNames.Length; i++)
			{
				int mode = i;
				modes[i] = GetChild<CheckBox>(modeNames[i], false);
				if (modes[i] != null)
					modes[i].OnButtonClick = delegate(Button who)
					{
						SelectMode(mode);
						if (OnModeChanged != null)
							OnModeChanged(this, mode);
					};
			}
			now = GetChild<Button>("now", false);
			if (now != null)
				now.OnButtonClick = delegate(Button who) { Click("now"); };
			clock = GetChild<Button>("clock", false);
			if (clock != null)
				clock.OnButtonClick = delegate(Button who)
				{
					Opened = !Opened;
					Click("clock");
				};
			SelectMode(selectedMode);
			Opened = false;
		}

		/// <summary>
		/// The picker takes the touches of its fields, "now" and the clock: they do not reach the sky behind it.
		/// </summary>
		public override void OnBegin(Vector2 pos)
		{
		}

		public override void OnEnd()
		{
		}

		void Click(string id)
		{
			if (active && OnButtonClick != null)
				OnButtonClick(this, id);
		}

		void SelectMode(int mode)
		{
			selectedMode = mode;
			for (int i = 0; i < modes.Length; i++)
				if (modes[i] != null)
					modes[i].SetOn(i == mode);
		}

		public int GetSelectedMode()
		{
			return selectedMode;
		}

		public double JD
		{
			get { return jd; }
			set
			{
				jd = value;
				ShowDate();
			}
		}

		/// <summary>
		/// An inactive picker takes no taps.
		/// </summary>
		public bool Active
		{
			get { return active; }
			set
			{
				active = value;
				foreach (Button b in GetComponentsInChildren<Button>(true))
					b.MouseControl = value;
			}
		}

		/// <summary>
		/// Whether the "now" button is shown.
		/// </summary>
		public bool NowOpened
		{
			get { return nowOpened; }
			set
			{
				nowOpened = value;
				if (now != null)
					now.SetActive(value);
			}
		}

		/// <summary>
		/// Whether the fields are shown.
		/// </summary>
		public bool Opened
		{
			get { return opened; }
			set
			{
				opened = value;
				foreach (CheckBox m in modes)
					if (m != null)
						m.SetActive(value);
			}
		}

		void ShowDate()
		{
			// The zone's offset on the date shown (before year 1, which DateTime cannot hold, that of year 1).
			double local = jd + AstroConstants.LocalZoneHour(Math.Max(jd, AstroConstants.DateToJD(DateTime.MinValue))) / 24;
			int year, month, day, hour, minute;
			Calendar(local, out year, out month, out day, out hour, out minute);
			string[] values = { format_year(year), date_int(month), date_int(day), date_int(hour), date_int(minute) };
			for (int i = 0; i < modes.Length; i++)
			{
				SpriteText title = modes[i] != null ? modes[i].GetChild<SpriteText>("Title", false) : null;
				if (title != null)
					title.Text = values[i];
			}
		}

		/// <summary>
		/// The calendar date of a Julian date: Julian calendar before 15 October 1582, Gregorian after (Meeus,
		/// Astronomical Algorithms, chapter 7).
		/// </summary>
		static void Calendar(double jd, out int year, out int month, out int day, out int hour, out int minute)
		{
			double dayWithFraction;
			Astronomia.Julian.JDToCalendar(jd, out year, out month, out dayWithFraction);
			day = (int)Math.Floor(dayWithFraction);
			int minutes = (int)Math.Floor((dayWithFraction - day) * 1440 + 1e-6);
			hour = minutes / 60;
			minute = minutes % 60;
		}

		/// <summary>
		/// Year 0 and before are written as years BC (year 0 is 1 BC).
		/// </summary>
		public static string format_year(int year)
		{
			return year > 0 ? year.ToString() : (1 - year) + " BC";
		}

		/// <summary>
		/// Two digits: 5 gives "05".
		/// </summary>
		public static string date_int(int value)
		{
			return value.ToString("00");
		}
	}
}
