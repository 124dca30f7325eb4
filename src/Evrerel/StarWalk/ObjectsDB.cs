// The object database (sqlite-net): made on first open from the SQL text shipped in StreamingAssets
// (Objects/objects.sql), then read by the sky model, the search and the info pages.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using UnityEngine;

namespace Evrerel.StarWalk
{
	public static partial class ObjectsDB
	{
		/// <summary>
		/// Row of the table SatelliteCategory: a category, its localisation key, its section, and its place among
		/// the categories listed first (0 for none).
		/// </summary>
		public class SatelliteCategory
		{
			public string name { get; set; }
			public string localizedName { get; set; }
			public string section { get; set; }
			public int priority { get; set; }
		}

		const string DatabaseFile = "objects.db";
		const string SqlFile = "Objects/objects.sql";

		static SQLiteConnection connection;

		static SQLiteConnection DB
		{
			get
			{
				if (connection == null)
					Open();
				return connection;
			}
		}

		static void Open()
		{
			string path = Path.Combine(Application.persistentDataPath, DatabaseFile);
			if (!File.Exists(path))
			{
				// Built beside and moved in whole, so a broken build leaves no half database behind.
				string building = path + ".new";
				File.Delete(building);
				using (SQLiteConnection db = new SQLiteConnection(building))
				{
					string sql = Utils.LoadTextFromStreamingAssets(Path.Combine(Application.streamingAssetsPath, SqlFile));
					if (SQLitePCL.raw.sqlite3_exec(db.Handle, sql) != SQLitePCL.raw.SQLITE_OK)
						throw SQLiteException.New(SQLite3.Result.Error, SQLitePCL.raw.sqlite3_errmsg(db.Handle).utf8_to_string());
				}
				File.Move(building, path);
			}
			connection = new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly);
		}

		public static void CloseDB()
		{
			if (connection != null)
			{
				connection.Close();
				connection = null;
			}
		}

		/// <summary>
		/// Every row of the table of T (the table is named after the class).
		/// </summary>
		public static List<T> GetAll<T>() where T : new()
		{
			return DB.Table<T>().ToList();
		}

		/// <summary>
		/// The cities, by name.
		/// </summary>
		public static IEnumerable<Location> Locations()
		{
			return DB.Query<Location>("SELECT * FROM Location ORDER BY Name");
		}

		public static EllipticalObject GetElliptical(int id)
		{
			return DB.FindWithQuery<EllipticalObject>("SELECT * FROM EllipticalObject WHERE id = ?", id);
		}

		public static SatelliteObject GetSatellite(int noradID)
		{
			return DB.FindWithQuery<SatelliteObject>("SELECT * FROM SatelliteObject WHERE noradID = ?", noradID);
		}

		public static SatelliteMagnitude GetSatelliteMagnitude(int noradID)
		{
			return DB.FindWithQuery<SatelliteMagnitude>("SELECT * FROM SatelliteMagnitude WHERE noradID = ?", noradID);
		}

		public static List<SatelliteCategory> GetSatelliteCategories()
		{
			return DB.Query<SatelliteCategory>("SELECT * FROM SatelliteCategory ORDER BY priority DESC, rowid");
		}

		public static List<Satellite> GetSatellites(string category)
		{
			return DB.Query<Satellite>("SELECT * FROM Satellite WHERE category = ? ORDER BY name", category);
		}

		/// <summary>
		/// Up to count satellites whose name, or a word of it, starts with the text, after the first skip of them, by name.
		/// </summary>
		public static List<Satellite> FindSatellites(string text, int skip, int count)
		{
			return DB.Query<Satellite>("SELECT * FROM Satellite WHERE name LIKE ? OR name LIKE ? ORDER BY name LIMIT ? OFFSET ?",
				text + "%", "% " + text + "%", count, skip);
		}

		public static DSOGalaxyInfo GetDSOGalaxyInfo(int id)
		{
			return DB.FindWithQuery<DSOGalaxyInfo>("SELECT * FROM DSOGalaxyInfo WHERE id = ?", id);
		}

		public static DSOGlobularInfo GetDSOGlobularInfo(int id)
		{
			return DB.FindWithQuery<DSOGlobularInfo>("SELECT * FROM DSOGlobularInfo WHERE id = ?", id);
		}

		public static DSONebulaInfo GetDSONebulaInfo(int id)
		{
			return DB.FindWithQuery<DSONebulaInfo>("SELECT * FROM DSONebulaInfo WHERE id = ?", id);
		}

		/// <summary>
		/// The stars of the given ids.
		/// </summary>
		public static List<Star> GetStars(IEnumerable<int> ids)
		{
			int[] list = ids.Distinct().ToArray();
			if (list.Length == 0)
				return new List<Star>();
			string marks = string.Join(",", list.Select(i => "?"));
			return DB.Query<Star>("SELECT * FROM Star WHERE id IN (" + marks + ")", list.Cast<object>().ToArray());
		}

		public static List<StarsPair> GetStarsPairs(int constellationID)
		{
			return DB.Query<StarsPair>("SELECT * FROM StarsPair WHERE constellationID = ?", constellationID);
		}

		public static List<InteriorObject> GetInteriorObjects(int planetID)
		{
			return DB.Query<InteriorObject>("SELECT * FROM InteriorObject WHERE planetID = ? ORDER BY layer", planetID);
		}

		public static List<MissionObject> GetMissions(int planetID)
		{
			return DB.Query<MissionObject>("SELECT * FROM MissionObject WHERE planetID = ? ORDER BY id", planetID);
		}
	}
}
