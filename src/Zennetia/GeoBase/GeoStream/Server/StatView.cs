using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.GeoStream.Server
{
	/// <summary>
	/// Encapsulates the data necessary to render an stat in the GeoStreamWebsite.
	/// </summary>
	public class StatView
	{
		public enum Unit
		{
			Count,
			Byte,
			Decimal
		}

		/// <summary>
		/// A public field, so it can be set after construction. It selects the formatter used by
		/// GetFormattedValue.
		/// </summary>
		public StatView.Unit Units;
		string mHeaderName;
		string mHeaderDescription;
		List<string> mNecessaryStats;
		PrimaryTag mPrimaryTag;
		List<SecondaryTag> mSecondaryTags;
		readonly string mStatRecord;
		readonly Function<double, StatBlock> mGetStatFunc;

		/// <summary>
		/// Initiates a new instance of the StatView class.
		/// </summary>
		/// <param name="headerName">A string to be displayed in the StatMonitor as a header for the list of stat values.</param>
		/// <param name="headerDescription">The description of the stat to be used as a tooltip.</param>
		/// <param name="primaryTag">Primary ordering for a stat.  Descriptions and stat records are ordered by their primary tag, and then by their secondary tag.  Secondary tags must follow a specific pattern in order for the UI to be properly laid out.
		/// Stat Order, 				Rendering Method				Example
		/// X.    						BlockLines, 					"General Stats"
		/// 		Secondary X.1		BlockLines						"  Devices Subscribed: #"
		/// 			Secondary X.1.1	StackHorizontal					""
		/// 				Secondary X.1.1.1	StackedHorizontally		"    ##### Id"
		/// 			Secondary X.1.1.2	StackHorizontal				""
		/// 				Secondary X.1.1.2.1	StackedHorizontally		" #####     Name"
		/// 			Secondary X.1.1.3	StackHorizontal				""
		/// 				Secondary X.1.1.3.1	StackedHorizontally		" ##### Username"
		/// 	Secondary X.2			BlockLines					"  Recorded History: #"
		/// 		Secondary X.2.1		StackedHorizontally 		" ##### Total Data Size"
		/// 		Secondary X.2.2		StackedHorizontally 		" ##### Total Record Count"
		/// 	Secondary X.3		BlockLines						"	Recorded Realtime: #"
		/// 		Secondary X.3.1	StackedHorizontally 			" ##### Total Data Size"
		/// 		Secondary X.3.2	StackedHorizontally 			" ##### Total Record Count"
		/// Y. 					BlockLines						"Historical Playback"
		/// 	Secondary Y.1		RollingState					"  State: #"
		/// 		Secondary Y.1.1	RollingState					"Stopped / Play / Seeking / Locked"
		/// 	Secondary Y.2		StackedHorizontally				" ##### Start Time"
		/// 	Secondary Y.3		Slider							"T 00:12:13.000 <====== Current ======>  Remaining 3:33:33.000"
		/// 	Secondary Y.4		StackedHorizontally				" ##### Current Time"
		/// 	Secondary Y.5		BlockLines						"  Periodic Max"
		/// 		Secondary Y.5.1	StackedHorizontally				" ##### Data Size"
		/// 		Secondary Y.5.2	StackedHorizontally				" ##### Record Count"
		/// 		Secondary Y.5.3	StackedHorizontally				" ##### Mean Delay"
		/// Z.		RollingStateBlock				"Rolling State Monitors"
		/// 	Secondary Z.1		RollingState					"Status Pending"
		/// 		Secondary Z.1.1	StackLines						""
		/// 				Secondary Z.1.1.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.1.1.2	StackHorizontal			""
		/// 				Secondary Z.1.1.2.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.1.1.3	StackHorizontal			""
		/// 				Secondary Z.1.1.3.1	StackedHorizontally	"    ##### Stat"
		/// 	Secondary Z.2		RollingState					"Status Stopped"
		/// 		Secondary Z.2.1	StackLines						""
		/// 				Secondary Z.2.1.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.2.1.2	StackHorizontal			""
		/// 				Secondary Z.2.1.2.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.2.1.3	StackHorizontal			""
		/// 				Secondary Z.2.1.3.1	StackedHorizontally	"    ##### Stat"
		/// 	Secondary Z.3 		RollingState					"Status Started"
		/// 		Secondary Z.3.1	StackLines						""
		/// 				Secondary Z.3.1.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.3.1.2	StackHorizontal			""
		/// 				Secondary Z.3.1.2.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.3.1.3	StackHorizontal			""
		/// 				Secondary Z.3.1.3.1	StackedHorizontally	"    ##### Stat"
		/// BlockLines - All items add and include a NewLine.
		/// StackLines - The construct adds a newline character when its views are finished.
		/// StackedHorizontally - The contents are added horizontally to the previous view.
		/// </param>
		StatView(string headerName, string headerDescription, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
		{
			// Shared by the public constructors. Units stays at its default, Count, unless it is
			// set afterwards.
			HeaderName = headerName;
			HeaderDescription = headerDescription;
			PrimaryTag = primaryTag;
			SecondaryTags = secondaryTags;
		}

		/// <summary>
		/// Initializes a new instance of the StatView class.
		/// </summary>
		/// <param name="headerName">A string to be displayed in the StatMonitor as a header for the list of stat values.</param>
		/// <param name="headerDescription">The description of the stat to be used as a tooltip.</param>
		/// <param name="statRecord">The string that is used as a key to the stat or to retrieve a value from a collection of stats for a single device.</param>
		/// <param name="primaryTag">Primary ordering for a stat.  Descriptions and stat records are ordered by their primary tag, and then by their secondary tag.  Secondary tags must follow a specific pattern in order for the UI to be properly laid out.
		/// Stat Order, 				Rendering Method				Example
		/// X.    						BlockLines, 					"General Stats"
		/// 		Secondary X.1		BlockLines						"  Devices Subscribed: #"
		/// 			Secondary X.1.1	StackHorizontal					""
		/// 				Secondary X.1.1.1	StackedHorizontally		"    ##### Id"
		/// 			Secondary X.1.1.2	StackHorizontal				""
		/// 				Secondary X.1.1.2.1	StackedHorizontally		" #####     Name"
		/// 			Secondary X.1.1.3	StackHorizontal				""
		/// 				Secondary X.1.1.3.1	StackedHorizontally		" ##### Username"
		/// 	Secondary X.2			BlockLines					"  Recorded History: #"
		/// 		Secondary X.2.1		StackedHorizontally 		" ##### Total Data Size"
		/// 		Secondary X.2.2		StackedHorizontally 		" ##### Total Record Count"
		/// 	Secondary X.3		BlockLines						"	Recorded Realtime: #"
		/// 		Secondary X.3.1	StackedHorizontally 			" ##### Total Data Size"
		/// 		Secondary X.3.2	StackedHorizontally 			" ##### Total Record Count"
		/// Y. 					BlockLines						"Historical Playback"
		/// 	Secondary Y.1		RollingState					"  State: #"
		/// 		Secondary Y.1.1	RollingState					"Stopped / Play / Seeking / Locked"
		/// 	Secondary Y.2		StackedHorizontally				" ##### Start Time"
		/// 	Secondary Y.3		Slider							"T 00:12:13.000 <====== Current ======>  Remaining 3:33:33.000"
		/// 	Secondary Y.4		StackedHorizontally				" ##### Current Time"
		/// 	Secondary Y.5		BlockLines						"  Periodic Max"
		/// 		Secondary Y.5.1	StackedHorizontally				" ##### Data Size"
		/// 		Secondary Y.5.2	StackedHorizontally				" ##### Record Count"
		/// 		Secondary Y.5.3	StackedHorizontally				" ##### Mean Delay"
		/// Z.		RollingStateBlock				"Rolling State Monitors"
		/// 	Secondary Z.1		RollingState					"Status Pending"
		/// 		Secondary Z.1.1	StackLines						""
		/// 				Secondary Z.1.1.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.1.1.2	StackHorizontal			""
		/// 				Secondary Z.1.1.2.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.1.1.3	StackHorizontal			""
		/// 				Secondary Z.1.1.3.1	StackedHorizontally	"    ##### Stat"
		/// 	Secondary Z.2		RollingState					"Status Stopped"
		/// 		Secondary Z.2.1	StackLines						""
		/// 				Secondary Z.2.1.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.2.1.2	StackHorizontal			""
		/// 				Secondary Z.2.1.2.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.2.1.3	StackHorizontal			""
		/// 				Secondary Z.2.1.3.1	StackedHorizontally	"    ##### Stat"
		/// 	Secondary Z.3 		RollingState					"Status Started"
		/// 		Secondary Z.3.1	StackLines						""
		/// 				Secondary Z.3.1.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.3.1.2	StackHorizontal			""
		/// 				Secondary Z.3.1.2.1	StackedHorizontally	"    ##### Stat"
		/// 			Secondary Z.3.1.3	StackHorizontal			""
		/// 				Secondary Z.3.1.3.1	StackedHorizontally	"    ##### Stat"
		/// BlockLines - All items add and include a NewLine.
		/// StackLines - The construct adds a newline character when its views are finished.
		/// StackedHorizontally - The contents are added horizontally to the previous view.
		/// </param>
		public StatView(string headerName, string headerDescription, string statRecord, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags) : this(headerName, headerDescription, primaryTag, secondaryTags)
		{
			mStatRecord = statRecord;
			// A single-record view needs only its own record, so its needed-stats list is that one
			// key.
			NecessaryStats = new List<string> {statRecord};
		}

		public StatView(string headerName, string headerDescription, Function<double, StatBlock> getStatFunc, List<string> necessaryStats, PrimaryTag primaryTag, List<SecondaryTag> secondaryTags)
			: this(headerName, headerDescription, primaryTag, secondaryTags)
		{
			mGetStatFunc = getStatFunc;
			// These are the records the function reads. The list is stored as given, not copied.
			NecessaryStats = necessaryStats;
		}

		/// <summary>
		/// Both arrays must be the same length for GetDataSuffix to stay in range whichever unit is
		/// chosen. That length sets the largest divisor: four entries give 1000^3.
		/// </summary>
		static readonly string[] sByteSuffixes = new[] {"B", "kB", "MB", "GB"};
		static readonly string[] sMagnitudeSuffixes = new[] { string.Empty, "Thousands", "Millions", "Billions" };

		/// <summary>
		/// Gets the name of the header for a stat.
		/// </summary>
		public string HeaderName
		{
			get { return mHeaderName; }
			private set { mHeaderName = value; }
		}

		public string HeaderDescription
		{
			get { return mHeaderDescription; }
			private set { mHeaderDescription = value; }
		}

		public List<string> NecessaryStats
		{
			get { return mNecessaryStats; }
			private set { mNecessaryStats = value; }
		}

		public PrimaryTag PrimaryTag
		{
			get { return mPrimaryTag; }
			private set { mPrimaryTag = value; }
		}

		public List<SecondaryTag> SecondaryTags
		{
			get { return mSecondaryTags; }
			private set { mSecondaryTags = value; }
		}

		public double GetValue(StatBlock statBlock)
		{
			try
			{
				// A non-empty stat record takes precedence. The function is used only when no
				// record key was given, which is the case for views built with the function
				// constructor.
				return string.IsNullOrEmpty(mStatRecord) ? mGetStatFunc(statBlock) : statBlock.GetStatValue(mStatRecord);
			}
			catch
			{
				return 0;
			}
		}

		public string GetFormattedValue(StatBlock statBlock)
		{
			return Formatter(GetValue(statBlock));
		}

		/// <summary>
		/// Units is read on every call, so changing it after construction changes the formatting at
		/// once. Count, and any value outside the enum, fall back to FormatCount.
		/// </summary>
		Function<string, double> Formatter
		{
			get
			{
				switch (Units)
				{
					case Unit.Byte:
						return FormatBytes;
					case Unit.Decimal:
						return FormatDecimal;
				}

				return FormatCount;
			}
		}

		/// <summary>
		/// Picks the largest power of 1000 that the value strictly exceeds, trying the highest
		/// index first. For example, 2,500,000 with four suffixes gives index 2 and divisor
		/// 1,000,000. Because the test is strict, exactly 1000 stays at index 0 with divisor 1.
		/// Zero, negative values and values up to 1 also return index 0 with divisor 1. The index
		/// is capped at count - 1, so huge values still index within the suffix array: 5e12 bytes
		/// shows as "5000 GB".
		/// </summary>
		static int GetScaleIndex(double value, int count, out double divisor)
		{
			for (int i = count - 1; i >= 0; i--)
			{
				divisor = Math.Pow(1000, i);
				if (value > divisor)
					return i;
			}

			divisor = 1;
			return 0;
		}

		static string FormatBytes(double value)
		{
			double lValue;
			int lIndex = GetScaleIndex(value, sByteSuffixes.Length, out lValue);

			// Scales by 1000, not 1024, and keeps at most two decimals. For example, 1536 bytes
			// gives "1.54 kB".
			return String.Format("{0:0.##} {1}", value/lValue, sByteSuffixes[lIndex]);
		}

		static string FormatDecimal(double value)
		{
			// Always shows three decimals in the current culture. For example, 0.5 shows as
			// "0.500" in the en-US culture.
			return value.ToString("F3", CultureInfo.CurrentCulture);
		}
		
		/// <summary>
		/// Shares the scaling rule with FormatBytes, so a caller can divide by the divisor it gets
		/// back and show the matching suffix. Non-byte units use magnitude words, with an empty
		/// suffix below the thousands. For example, 2,500,000 as a count gives "Millions" and
		/// divisor 1,000,000.
		/// </summary>
		public static string GetDataSuffix(double value, Unit unit, out double divisor)
		{
			var lValues = unit == Unit.Byte ? sByteSuffixes : sMagnitudeSuffixes;
			var lIndex = GetScaleIndex(value, lValues.Length, out divisor);
			return lValues[lIndex];
		}

		static string FormatCount(double value)
		{
			// Rounds to a whole number with culture-specific group separators. For example, 1234.6
			// shows as "1,235" in the en-US culture.
			return value.ToString("N0", CultureInfo.CurrentCulture);
		}
	}
}
