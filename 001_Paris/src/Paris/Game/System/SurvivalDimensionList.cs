/*
 * Loads the survival dimension list through ContextManager into a static singleton and looks up
 * dimensions by name or by level. In editor mode, Load also runs Setup, which sets up each item
 * once. GetDimensionsByLevel yields the dimensions whose LevelsAvailable accepts the level,
 * falling back to the highest lower range when none do.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using CalteRia;
using CalteRia.Data;
using CalteRia.Context;
using Paris.Game;

namespace Paris.Game.System
{
	[ParisSerializable]
	public class SurvivalDimensionList : EditorList<SurvivalDimensionInfo>
	{
		public static string PROJECT_PATH = "Survival\\Dimensions";
		
		/// <summary>
		/// Stays null until Load runs.
		/// </summary>
		static SurvivalDimensionList _singleton;
		bool _loaded;
		
		public static SurvivalDimensionList Singleton
		{
			get { return _singleton; }
		}
		[XmlIgnore]
		[Browsable(false)]
		public bool Loaded
		{
			get { return _loaded; }
		}
		
		[Browsable(false)]
		public override List<SurvivalDimensionInfo> Items { get; set; }
		
		public static void Load()
		{
			_singleton = ContextManager.Singleton.LoadContent<SurvivalDimensionList>(PROJECT_PATH,true,false);
			if (ContextManager.Singleton.EditorMode) _singleton.Setup();
		}
		
		public void Setup()
		{
			if (!_loaded)
			{
				// Walks the singleton's items rather than this instance's.
				foreach (SurvivalDimensionInfo info in _singleton.Items)
				{
					info.Setup();
				}
				_loaded = true;
			}
		}
		
		public SurvivalDimensionInfo GetDimensionByName(string name)
		{
			// Returns the first name match, or null if none matches.
			foreach (SurvivalDimensionInfo dimension in Items)
				if (dimension.Name == name) return dimension;
			return null;
		}

		/// Returns all dimensions matching the specified level.
		/// If no dimensions match, the list of closest match is returned.
		public IEnumerable<SurvivalDimensionInfo> GetDimensionsByLevel(int level, bool fallbackToClosestMatch = true)
		{
			var foundDimension = false;
			foreach (var dimension in Items)
			{
				if (dimension.LevelsAvailable.IsWithin(level))
				{
					foundDimension = true;
					yield return dimension;
				}
			}
			// Example: with maxima 5 and 10 and level 7, if nothing accepts 7, the search reruns
			// for level 5.
			if (fallbackToClosestMatch && !foundDimension)
			{
				// Find the closest smaller level
				var closestMatchSmallerLevel = -1;
				foreach (var dimension in Items)
				{
					if (dimension.LevelsAvailable.Max < level)
						closestMatchSmallerLevel = Math.Max(closestMatchSmallerLevel, (int)dimension.LevelsAvailable.Max);
				}
				// Stays -1 when no maximum lies below the level, so nothing is yielded; the rerun
				// passes false, so there is at most one fallback.
				if (closestMatchSmallerLevel >= 0)
				{
					foreach (var dimension in GetDimensionsByLevel(closestMatchSmallerLevel, false))
						yield return dimension;
				}
			}
		}

	}
}
