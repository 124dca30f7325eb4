/*
 * Represents a named group of search results of one sky object type. The localized title is looked
 * up once and cached, the icon depends on the type, and the magnitude is fixed.
 */
using Evrerel.Lib;

namespace Evrerel.StarWalk {
	public class SearchObjectGroup : SkyObject {
		
		SkyObjectType _type;
		public SearchObjectGroup(string name, SkyObjectType t) {
			this.name = name;
			_type = t;
		}
		
		public override SkyObjectType type { get { return _type; } }
		public override string tag { get { return name; } }
		public override string Title { get { if(title == null) title = Localization.Localize(tag, "name"); return title; } }
		public override UnityEngine.Texture Icon {
			get {
				// A pixel scale of 2 or more selects the @2x texture variant; the satellite icon
				// has no such variant, and an Other group whose name starts with UNLOCK gets no
				// icon.
				string s = Utils.PixelScale(1) >= 2 ? "@2x" : "";
				if(type == SkyObjectType.Asteroid) return UnityEngine.Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + s) as UnityEngine.Texture;
				if(type == SkyObjectType.Comet) return UnityEngine.Resources.Load("Textures/Interface/Search/Other/Comet" + s) as UnityEngine.Texture;
				if(type == SkyObjectType.Dwarf) return UnityEngine.Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + s) as UnityEngine.Texture;
				if(type == SkyObjectType.MeteorShower) return UnityEngine.Resources.Load("Textures/Interface/Search/Other/MeteorShower" + s) as UnityEngine.Texture;
				if(type == SkyObjectType.Satellite) return UnityEngine.Resources.Load("Textures/Interface/Search/Other/Satellites") as UnityEngine.Texture;
				if(type == SkyObjectType.Other) return name.StartsWith("UNLOCK") ? null : UnityEngine.Resources.Load("Textures/Interface/Search/Other/Search" + s) as UnityEngine.Texture;
				return null;
			}
		}
		/// <summary>
		/// The setter discards writes, so magnitude stays 99.9.
		/// </summary>
		public override float magnitude { get { return 99.9f; } set { } }
	}
 
}
