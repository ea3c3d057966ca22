/*
 * Holds the readings of one weather source as a node, in a dictionary keyed by the WEATHER enum
 * with one weathervalues entry per member. The constructor creates all entries up front, so every
 * defined capability number from 0 to 51 always has an entry. Callers address readings by integer
 * capability, and ValidCap turns that integer into a WEATHER member. Most accessors do nothing or
 * return a fallback when the number is undefined. Text arrives through SetStatus, which hands it
 * to the AsString setter; that setter parses it, keeps the number and display text in step, and
 * turns coded values into phrases through the static lookup tables. ToString(int) joins the text
 * with its unit, and the typed properties read single entries directly.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

namespace ISYCommon {
	public class weather_node : node {
		internal override int Capabilities { get { return capabilities; } }
		/// <summary>
		/// The constructor fills one entry per WEATHER member; later code only changes entries and
		/// never adds or removes them, so a lookup with a validated key cannot miss.
		/// </summary>
		private Dictionary<WEATHER, weathervalues> w_data = new Dictionary<WEATHER, weathervalues>();
		/// <summary>
		/// Counted from the enum names, so it is 52 and the valid capability numbers are 0 to
		/// capabilities - 1 only while WEATHER keeps its members numbered 0 to 51 with no gaps.
		/// </summary>
		private int capabilities = Enum.GetNames(typeof(WEATHER)).Length;
		
		/// <summary>
		/// Creates every entry with value 0, and flags the eight members listed below as Deprecated
		/// while the rest are in use. Starting at 0 means table-coded entries begin at the blank
		/// first table entry and numeric ones begin as the text "0".
		/// </summary>
		internal weather_node() {
			foreach( WEATHER wx in (WEATHER[])Enum.GetValues( typeof(WEATHER) ) ) {
				switch (wx) {
					// these are not in use
					case WEATHER.HumidityRate:
					case WEATHER.PressureRate:
					case WEATHER.AverageWindSpeed:
					case WEATHER.AverageWindDirection:
					case WEATHER.GustDirection:
					case WEATHER.LightRate:
					case WEATHER.RainRate:
					case WEATHER.MaxRainRate:
						w_data.Add(wx, new weathervalues(0, wx, false));
						break;

					default:
						w_data.Add(wx, new weathervalues(0, wx, true));
						break;
				}
			}
		}

		/// <summary>
		/// Returns the member name for a defined capability, for example 5 gives "Humidity", while
		/// an undefined one such as 99 gives "Undefined (99)".
		/// </summary>
		internal override string DisplayName( int capability ) {
			WEATHER weathertype;
			if( ValidCap( capability, out weathertype ) ) {
				return Enum.GetName( typeof(WEATHER), (WEATHER)capability );
			} else {
				return "Undefined (" + capability.ToString() + ")";
			}
		}
		/// <summary>
		/// Returns the stored display text, which for table-coded members is the looked-up phrase
		/// rather than the number; undefined capabilities give "Not Supported".
		/// </summary>
		internal override string GetStatus(int cap) {
			WEATHER wx;
			if ( !ValidCap( cap, out wx ) ) {
				return "Not Supported";
			}
			return w_data[(WEATHER)cap].AsString;
		}
		/// <summary>
		/// Routes raw text through the AsString setter so the number and the display text are both
		/// updated; undefined capabilities are ignored without any error.
		/// </summary>
		internal override void SetStatus (int cap, string val) {
			WEATHER wx;
			if(ValidCap( cap, out wx)) {
				w_data[(WEATHER)cap].AsString = val;
			}
		}

		/// <summary>
		/// Sets the suffix that ToString(int) appends; until this runs Unit is null, which string
		/// concatenation treats as empty, so the value shows with no suffix.
		/// </summary>
		internal override void SetUnit(int cap, string unit) {
			WEATHER wx;
			if(ValidCap( cap, out wx)) {
				w_data[(WEATHER)cap].Unit = unit;
			}
		}

		/// <summary>
		/// Returns the parsed number, or -9999 when the capability is undefined, so callers must
		/// treat -9999 as no reading.
		/// </summary>
		internal double GetValue( int cap ) {
			WEATHER wx;
			if ( ValidCap( cap, out wx )) {
				return w_data[(WEATHER)cap].AsDouble;
			}
			return -9999;
		}
		/// <summary>
		/// Unlike GetValue, no ValidCap check runs here, so cap must be a defined WEATHER value or
		/// the dictionary indexer throws KeyNotFoundException. The cast truncates toward zero: 72.8
		/// gives 72 and -3.7 gives -3. The string form is logged before the number is returned.
		/// </summary>
		internal override int Value( int cap ) {
			isy_logger.WriteEntry("weather_node: Value for " + cap.ToString() + " returning " + w_data[(WEATHER)cap].AsString);
			return (int)w_data[(WEATHER)cap].AsDouble;
		}

		/// <summary>
		/// Stores the ID for a defined capability; undefined numbers are ignored.
		/// </summary>
		internal override void SetID(int cap, int id) {
			WEATHER wx;

			if(ValidCap( cap, out wx)) {
				w_data[wx].ID = id;
			}
		}
		/// <summary>
		/// An undefined capability falls back to the LastUpdate entry's ID rather than failing.
		/// </summary>
		internal override int GetID( int cap ) {
			WEATHER wx;

			if( ValidCap( cap, out wx )) {
				return w_data[wx].ID;
			}
			return w_data[WEATHER.LastUpdate].ID;
		}

		/// <summary>
		/// True only for a defined capability whose ID is positive; IDs start at 0, so nothing
		/// counts as configured until SetID stores a value above 0.
		/// </summary>
		internal override bool IsConfigured(int cap) {
			WEATHER wx;

			return ValidCap(cap, out wx) && (w_data[wx].ID > 0);
		}

		/// <summary>
		/// True only for the eight members the constructor created with in_use false.
		/// </summary>
		internal bool Deprecated( int cap ) {
			WEATHER wx;
			return ValidCap( cap, out wx ) && w_data[wx].Deprecated;
		}

		/// <summary>
		/// Maps every capability number to its member name, giving 52 entries including the
		/// deprecated ones.
		/// </summary>
		internal Dictionary<int, string> WeatherList() {
			Dictionary<int, string> ret_val = new Dictionary<int, string>();
			foreach( int wx in Enum.GetValues( typeof(WEATHER) ) ) {
				ret_val.Add(wx, ((WEATHER)wx).ToString() );
			}
			return ret_val;
		}

		/// <summary>
		/// Groups capabilities into value kinds. The integer is cast without validation, so
		/// undefined numbers, and any member without a case here, reach the default and are
		/// reported as CONDITION.
		/// </summary>
		internal WEATHER_TYPE WeatherType( int cap ) {
			switch( (WEATHER)cap ) {
				case WEATHER.Temperature:
				case WEATHER.HighTemperature:
				case WEATHER.LowTemperature:
				case WEATHER.FeelsLike:
				case WEATHER.AverageTemperature:
				case WEATHER.DewPoint:
				case WEATHER.AverageTemperatureTomorrow:
				case WEATHER.HighTemperatureTomorrow:
				case WEATHER.LowTemperatureTomorrow:
				case WEATHER.AverageTemperatureToday:
				case WEATHER.HighTemperatureToday:
				case WEATHER.LowTemperatureToday:
					return (WEATHER_TYPE.TEMPERATURE);
				case WEATHER.Humidity:
				case WEATHER.HumidityToday:
					return (WEATHER_TYPE.HUMIDITY);
				case WEATHER.Pressure:
					return (WEATHER_TYPE.PRESSURE);
				case WEATHER.HumidityRate:
				case WEATHER.PressureRate:
				case WEATHER.LightRate:
				case WEATHER.RainRate:
				case WEATHER.MaxRainRate:
					return (WEATHER_TYPE.RATE);
				case WEATHER.WindSpeed:
				case WEATHER.AverageWindSpeed:
				case WEATHER.Gust:
				case WEATHER.WindSpeedTomorrow:
				case WEATHER.WindGustSpeedTomorrow:
					return (WEATHER_TYPE.WINDSPEED);
				case WEATHER.WindDirection:
				case WEATHER.AverageWindDirection:
				case WEATHER.GustDirection:
					return (WEATHER_TYPE.WINDDIR);
				case WEATHER.Rain:
				case WEATHER.IrrigationRequirement:
				case WEATHER.WaterDeficitYesterday:
				case WEATHER.RainTomorrow:
				case WEATHER.SnowTomorrow:
				case WEATHER.RainToday:
				case WEATHER.SnowToday:
					return (WEATHER_TYPE.RAIN);
				case WEATHER.Light:
				case WEATHER.Evapotranspiration:
				case WEATHER.Elevation:
					return (WEATHER_TYPE.MEASURE);
				case WEATHER.LastUpdate:
					return (WEATHER_TYPE.TIME);
				case WEATHER.CloudConditions:
				case WEATHER.CloudConditionsTomorrow:
				case WEATHER.CloudConditionsToday:
					return (WEATHER_TYPE.CLOUD_CONDITIONS);
				case WEATHER.ConditionsTomorrow:
				case WEATHER.ConditionsToday:
					return (WEATHER_TYPE.CONDITION);
				case WEATHER.ClimateCoverage:
				case WEATHER.CoverageTomorrow:
				case WEATHER.CoverageToday:
					return (WEATHER_TYPE.COVERAGE);
				case WEATHER.IntensityTomorrow:
				case WEATHER.IntensityToday:
					return (WEATHER_TYPE.INTENSITY);
				default:
					return (WEATHER_TYPE.CONDITION);
			}
		}

		/// <summary>
		/// Builds display text from the stored string and its unit. Temperature-like members put
		/// the HTML entity "&amp;deg;" between them, so Temperature holding "72.5" with Unit "F"
		/// yields "72.5&amp;deg;F". Direction members and LastUpdate return the text alone. Numbers
		/// outside the enum give "Unknown weather capability" without touching the dictionary.
		/// </summary>
		internal override string ToString( int c ) {
			WEATHER cap = (WEATHER)c;
			switch (cap) {
				case WEATHER.AverageWindDirection:
					return w_data[cap].AsString;

				case WEATHER.AverageWindSpeed:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.DewPoint:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.Elevation:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.Evapotranspiration:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.FeelsLike:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.Gust:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.GustDirection:
					return w_data[cap].AsString;

				case WEATHER.HighTemperature:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.Humidity:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.HumidityRate:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.IrrigationRequirement:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.Light:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.LightRate:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.LowTemperature:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.MaxRainRate:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.Pressure:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.PressureRate:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.Rain:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.RainRate:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.Temperature:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.AverageTemperature:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.WaterDeficitYesterday:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.WindDirection:
					return w_data[cap].AsString;

				case WEATHER.WindSpeed:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.ClimateCoverage:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.ClimateIntensity:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.ClimateConditions:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.CloudConditions:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.AverageTemperatureTomorrow:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.HighTemperatureTomorrow:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.LowTemperatureTomorrow:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.HumidityTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.WindSpeedTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.WindGustSpeedTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.RainTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.SnowTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.CoverageTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.IntensityTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.ConditionsTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.CloudConditionsTomorrow:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.AverageTemperatureToday:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.HighTemperatureToday:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.LowTemperatureToday:
					return w_data[cap].AsString + "&deg;" + w_data[cap].Unit;

				case WEATHER.HumidityToday:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.RainToday:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.SnowToday:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.CoverageToday:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.IntensityToday:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.ConditionsToday:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.CloudConditionsToday:
					return w_data[cap].AsString + w_data[cap].Unit;

				case WEATHER.LastUpdate:
					return w_data[cap].AsString;

				default:
					return "Unknown weather capability";
			}
		}

		/// <summary>
		/// Defers to the base node; per-capability text comes from ToString(int) instead.
		/// </summary>
		public override string ToString() {
			return base.ToString();
		}
		/// <summary>
		/// Fixed device label, the same for every weather node.
		/// </summary>
		internal override string DeviceString() {
			return "Weather";
		}

		/// <summary>
		/// Reports whether enumValue is a defined WEATHER number. On failure the out value is still
		/// set, to LastUpdate, because an out parameter must be assigned, so callers check the
		/// return value before using it.
		/// </summary>
		private static bool ValidCap( int enumValue, out WEATHER retVal ) {
			retVal = WEATHER.LastUpdate;
			bool validEnum = Enum.IsDefined(typeof(WEATHER), enumValue);
			if(validEnum) {
				retVal = (WEATHER)enumValue;
			}
			return validEnum;
		}

		/// <summary>
		/// Typed shortcuts that read one entry's number directly, with no capability number or
		/// validation involved.
		/// </summary>
		internal double Temperature { get { return w_data[WEATHER.Temperature].AsDouble; } }
		internal double HighTemperature { get { return w_data[WEATHER.HighTemperature].AsDouble; } }
		internal double LowTemperature { get { return w_data[WEATHER.LowTemperature].AsDouble; } }
		internal double FeelsLike { get { return w_data[WEATHER.FeelsLike].AsDouble; } }
		internal double AverageTemperature { get { return w_data[WEATHER.AverageTemperature].AsDouble; } }
		internal double Humidity { get { return w_data[WEATHER.Humidity].AsDouble; } }
		internal double HumidityRate { get { return w_data[WEATHER.HumidityRate].AsDouble; } }
		internal double Pressure { get { return w_data[WEATHER.Pressure].AsDouble; } }
		internal double PressureRate { get { return w_data[WEATHER.PressureRate].AsDouble; } }
		internal double DewPoint { get { return w_data[WEATHER.DewPoint].AsDouble; } }
		internal double WindSpeed { get { return w_data[WEATHER.WindSpeed].AsDouble; } }
		internal double AverageWindSpeed { get { return w_data[WEATHER.AverageWindSpeed].AsDouble; } }
		internal double WindDirection { get { return w_data[WEATHER.WindDirection].AsDouble; } }
		internal double AverageWindDirection { get { return w_data[WEATHER.AverageWindDirection].AsDouble; } }
		internal double Gust { get { return w_data[WEATHER.Gust].AsDouble; } }
		internal double GustDirection { get { return w_data[WEATHER.GustDirection].AsDouble; } }
		internal double Rain { get { return w_data[WEATHER.Rain].AsDouble; } }
		internal double Light { get { return w_data[WEATHER.Light].AsDouble; } }
		internal double LightRate { get { return w_data[WEATHER.LightRate].AsDouble; } }
		internal double RainRate { get { return w_data[WEATHER.RainRate].AsDouble; } }
		internal double MaxRainRate { get { return w_data[WEATHER.MaxRainRate].AsDouble; } }
		internal double Evapotranspiration { get { return w_data[WEATHER.Evapotranspiration].AsDouble; } }
		internal double IrrigationRequirement { get { return w_data[WEATHER.IrrigationRequirement].AsDouble; } }
		internal double WaterDeficitYesterday { get { return w_data[WEATHER.WaterDeficitYesterday].AsDouble; } }
		internal double Elevation { get { return w_data[WEATHER.Elevation].AsDouble; } }

		/// <summary>
		/// This property and the other coverage, intensity and condition properties below return
		/// the looked-up phrase, not the table index.
		/// </summary>
		internal string ClimateCoverage { get { return w_data[WEATHER.ClimateCoverage].AsString; } }
		internal string ClimateIntensity { get { return w_data[WEATHER.ClimateIntensity].AsString; } }
		internal string ClimateConditions { get { return w_data[WEATHER.ClimateConditions].AsString; } }
		internal string CloudConditions { get { return w_data[WEATHER.CloudConditions].AsString; } }
		internal double AverageTemperatureTomorrow { get { return w_data[WEATHER.AverageTemperatureTomorrow].AsDouble; } }
		internal double HighTemperatureTomorrow { get { return w_data[WEATHER.HighTemperatureTomorrow].AsDouble; } }
		internal double LowTemperatureTomorrow { get { return w_data[WEATHER.LowTemperatureTomorrow].AsDouble; } }
		internal double HumidityTomorrow { get { return w_data[WEATHER.HumidityTomorrow].AsDouble; } }
		internal double WindSpeedTomorrow { get { return w_data[WEATHER.WindSpeedTomorrow].AsDouble; } }
		internal double WindGustSpeedTomorrow { get { return w_data[WEATHER.WindGustSpeedTomorrow].AsDouble; } }
		internal double RainTomorrow { get { return w_data[WEATHER.RainTomorrow].AsDouble; } }
		internal double SnowTomorrow { get { return w_data[WEATHER.SnowTomorrow].AsDouble; } }
		internal string CoverageTomorrow { get { return w_data[WEATHER.CoverageTomorrow].AsString; } }
		internal string IntensityTomorrow { get { return w_data[WEATHER.IntensityTomorrow].AsString; } }
		internal string ConditionsTomorrow { get { return w_data[WEATHER.ConditionsTomorrow].AsString; } }
		internal string CloudConditionsTomorrow { get { return w_data[WEATHER.CloudConditionsTomorrow].AsString; } }
		internal double AverageTemperatureToday { get { return w_data[WEATHER.AverageTemperatureToday].AsDouble; } }
		internal double HighTemperatureToday { get { return w_data[WEATHER.HighTemperatureToday].AsDouble; } }
		internal double LowTemperatureToday { get { return w_data[WEATHER.LowTemperatureToday].AsDouble; } }
		internal double HumidityToday { get { return w_data[WEATHER.HumidityToday].AsDouble; } }
		internal double RainToday { get { return w_data[WEATHER.RainToday].AsDouble; } }
		internal double SnowToday { get { return w_data[WEATHER.SnowToday].AsDouble; } }
		internal string CoverageToday { get { return w_data[WEATHER.CoverageToday].AsString; } }
		internal string IntensityToday { get { return w_data[WEATHER.IntensityToday].AsString; } }
		internal string ConditionsToday { get { return w_data[WEATHER.ConditionsToday].AsString; } }
		internal string CloudConditionsToday { get { return w_data[WEATHER.CloudConditionsToday].AsString; } }

		/// <summary>
		/// The numeric values are the capability numbers used by every integer-keyed method above.
		/// Renumbering members changes which reading an existing number refers to, and a gap would
		/// stop capabilities from being one past the highest number.
		/// </summary>
		internal enum WEATHER {
			Temperature = 0,
			HighTemperature = 1,
			LowTemperature = 2,
			FeelsLike = 3,
			AverageTemperature = 4,
			Humidity = 5,
			HumidityRate = 6,
			Pressure = 7,
			PressureRate = 8,
			DewPoint = 9,
			WindSpeed = 10,
			AverageWindSpeed = 11,
			WindDirection = 12,
			AverageWindDirection = 13,
			Gust = 14,
			GustDirection = 15,
			Rain = 16,
			Light = 17,
			LightRate = 18,
			RainRate = 19,
			MaxRainRate = 20,
			Evapotranspiration = 21,
			IrrigationRequirement = 22,
			WaterDeficitYesterday = 23,
			Elevation = 24,
			ClimateCoverage = 25,
			ClimateIntensity = 26,
			ClimateConditions = 27,
			CloudConditions = 28,
			AverageTemperatureTomorrow = 29,
			HighTemperatureTomorrow = 30,
			LowTemperatureTomorrow = 31,
			HumidityTomorrow = 32,
			WindSpeedTomorrow = 33,
			WindGustSpeedTomorrow = 34,
			RainTomorrow = 35,
			SnowTomorrow = 36,
			CoverageTomorrow = 37,
			IntensityTomorrow = 38,
			ConditionsTomorrow = 39,
			CloudConditionsTomorrow = 40,
			AverageTemperatureToday = 41,
			HighTemperatureToday = 42,
			LowTemperatureToday = 43,
			HumidityToday = 44,
			RainToday = 45,
			SnowToday = 46,
			CoverageToday = 47,
			IntensityToday = 48,
			ConditionsToday = 49,
			CloudConditionsToday = 50,
			LastUpdate = 51
		}

		/// <summary>
		/// Phrase tables indexed by the coded value of a reading. The number is truncated to an int
		/// and used as the index, so 3.0 and 3.9 both select entry 3, and entry 0 is a blank. A
		/// negative value, or one past the last entry, throws IndexOutOfRangeException in the
		/// weathervalues setters.
		/// </summary>
		internal static string[] WEATHER_COVERAGE = {
			" ",
			"Areas of",
			"Brief",
			"Chance of",
			"Definite",
			"Frequent",
			"Intermittant",
			"Isolated",
			"Likely",
			"Numerous",
			"Occasional",
			"Patchy",
			"Periods of",
			"Slight chance",
			"Scattered",
			"In the vicinity / Nearby",
			"Widespread"
		};

		/// <summary>
		/// Used for ClimateConditions, ConditionsTomorrow and ConditionsToday.
		/// </summary>
		internal static string[] WEATHER_CONDITIONS = {
			" ",
			"Hail",
			"Blowing dust",
			"Blowing sand",
			"Mist",
			"Blowing snow",
			"Fog",
			"Frost",
			"Haze",
			"Ice crystals",
			"Ice fog",
			"Ice pellets / Sleet",
			"Smoke",
			"Drizzel",
			"Rain",
			"Rain showers",
			"Rain/snow mix",
			"Snow/sleet mix",
			"Wintery mix",
			"Snow",
			"Snow showers",
			"Thunderstorms",
			"Unknown Precipitation\tMay Occur in an automated observation station, which cannot determine the precip type falling.",
			"Volcanic ash",
			"Water spouts",
			"Freezing fog",
			"Freezing drizzel",
			"Freezing rain",
			"Freezing spray"
		};

		/// <summary>
		/// Used for the three cloud condition members; valid indices run 0 to 5.
		/// </summary>
		internal static string[] WEATHER_CLOUD_CONDITIONS = {
			" ",
			"Clear",
			"Fair/mostly sunny",
			"Partly cloudy",
			"Mostly cloudy",
			"Cloudy"
		};

		/// <summary>
		/// Used for the three intensity members; for example a stored value of 3 becomes "Heavy".
		/// </summary>
		internal static string[] WEATHER_INTENSITY = { 
			" ",
			"Very light",
			"Light",
			"Heavy",
			"Very heavy"
		};

		/// <summary>
		/// Value kinds returned by WeatherType; several capabilities share one kind.
		/// </summary>
		internal enum WEATHER_TYPE {
			WINDDIR,
			WINDSPEED,
			TEMPERATURE,
			HUMIDITY,
			PRESSURE,
			RAIN,
			RATE,
			MEASURE,
			CONDITION,
			COVERAGE,
			INTENSITY,
			CLOUD_CONDITIONS,
			TIME
		}

		/// <summary>
		/// Pairs a reading's number with its display text and keeps the two in step according to
		/// wv_type. It also carries the ID, Unit and Deprecated flag that the node methods read.
		/// </summary>
		private class weathervalues {
			internal int ID {
				get;
				set;
			}
			internal string Unit {
				get;
				set;
			}
			internal bool Deprecated {
				get;
				set;
			}
			/// <summary>
			/// Sets the number directly and derives the text from it. Table-coded members look up
			/// their phrase, and all others use value.ToString(), which follows the current
			/// culture.
			/// </summary>
			internal weathervalues(double value, WEATHER wx, bool in_use) {
				Deprecated = !in_use;
				wv_type = wx;
				d_value = value;
				switch (wv_type) {
					case WEATHER.ClimateConditions:
					case WEATHER.ConditionsTomorrow:
					case WEATHER.ConditionsToday:
						s_value = WEATHER_CONDITIONS[(int)(value)];
						break;

					case WEATHER.ClimateCoverage:
					case WEATHER.CoverageTomorrow:
					case WEATHER.CoverageToday:
						s_value = WEATHER_COVERAGE[(int)(value)];
						break;

					case WEATHER.ClimateIntensity:
					case WEATHER.IntensityTomorrow:
					case WEATHER.IntensityToday:
						s_value = WEATHER_INTENSITY[(int)(value)];
						break;

					case WEATHER.CloudConditions:
					case WEATHER.CloudConditionsTomorrow:
					case WEATHER.CloudConditionsToday:
						s_value = WEATHER_CLOUD_CONDITIONS[(int)(value)];
						break;

					default:
						s_value = value.ToString();
						break;
				}
			}
			/// <summary>
			/// Only the text and number are set here. wv_type stays at its default, the first
			/// member Temperature, and Unit stays null. Parsing uses the current culture, unlike
			/// the invariant parse in the AsString setter, and a failed parse makes d_value 0.
			/// </summary>
			internal weathervalues( string value ) {
				s_value = value;
				Double.TryParse(value, out d_value);
			}
			private double d_value;
			private string s_value;
			private WEATHER wv_type;
			/// <summary>
			/// Setting the number rebuilds the text; for example, setting ConditionsToday to 6
			/// takes WEATHER_CONDITIONS[6], and numeric members format with the current culture.
			/// </summary>
			internal double AsDouble {
				get { return d_value; }
				set {
					d_value = value;
					switch (wv_type) {
						case WEATHER.ClimateConditions:
						case WEATHER.ConditionsTomorrow:
						case WEATHER.ConditionsToday:
							s_value = WEATHER_CONDITIONS[(int)d_value];
							break;

						case WEATHER.ClimateCoverage:
						case WEATHER.CoverageTomorrow:
						case WEATHER.CoverageToday:
							s_value = WEATHER_COVERAGE[(int)d_value];
							break;

						case WEATHER.ClimateIntensity:
						case WEATHER.IntensityTomorrow:
						case WEATHER.IntensityToday:
							s_value = WEATHER_INTENSITY[(int)d_value];
							break;

						case WEATHER.CloudConditions:
						case WEATHER.CloudConditionsTomorrow:
						case WEATHER.CloudConditionsToday:
							s_value = WEATHER_CLOUD_CONDITIONS[(int)d_value];
							break;
						default:
							s_value = value.ToString();
							break;
					}
				}
			}
			/// <summary>
			/// Setting text parses it first with the invariant culture, so "1013.2" reads as 1013.2
			/// whatever the machine locale. A failed parse leaves d_value at 0, so a table-coded
			/// member given non-numeric text shows the blank entry 0.
			/// </summary>
			internal string AsString {
				get { return s_value; }
				set {
					Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d_value);
					switch (wv_type) {
						case WEATHER.ClimateConditions:
						case WEATHER.ConditionsTomorrow:
						case WEATHER.ConditionsToday:
							s_value = WEATHER_CONDITIONS[(int)d_value];
							break;

						case WEATHER.ClimateCoverage:
						case WEATHER.CoverageTomorrow:
						case WEATHER.CoverageToday:
							s_value = WEATHER_COVERAGE[(int)d_value];
							break;

						case WEATHER.ClimateIntensity:
						case WEATHER.IntensityTomorrow:
						case WEATHER.IntensityToday:
							s_value = WEATHER_INTENSITY[(int)d_value];
							break;

						case WEATHER.CloudConditions:
						case WEATHER.CloudConditionsTomorrow:
						case WEATHER.CloudConditionsToday:
							s_value = WEATHER_CLOUD_CONDITIONS[(int)d_value];
							break;

						// Compass text is kept as given. A point on the list becomes a sector
						// index, for example "NE" becomes 2 and "W" becomes 12. Anything else
						// is tried as a number and becomes 0 if it does not parse.
						case WEATHER.WindDirection:
						case WEATHER.GustDirection:
							s_value = value.ToString();
							// Matching is exact and case-sensitive, so "ne" or " NE" falls to the
							// numeric branch and becomes 0.
							switch (value) {
								case "N":
									d_value = 0;
									break;

								case "NNE":
									d_value = 1;
									break;

								case "NE":
									d_value = 2;
									break;

								case "ENE":
									d_value = 3;
									break;

								case "E":
									d_value = 4;
									break;

								case "ESE":
									d_value = 5;
									break;

								case "SE":
									d_value = 6;
									break;

								case "SSE":
									d_value = 7;
									break;

								case "S":
									d_value = 8;
									break;

								case "SSW":
									d_value = 9;
									break;

								case "SW":
									d_value = 10;
									break;

								case "WSW":
									d_value = 11;
									break;

								case "W":
									d_value = 12;
									break;

								case "WNW":
									d_value = 13;
									break;

								case "NW":
									d_value = 14;
									break;

								case "NNW":
									d_value = 15;
									break;

								default:
									// A numeric direction such as "225" keeps 225 as its number
									// and "225" as its text.
									Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d_value);
									break;
							}
							break;

						// Members outside the switch, including AverageWindDirection, keep the
						// caller's text exactly, so AsString may show "72.50" while AsDouble holds
						// 72.5, and "n/a" keeps its text with a number of 0.
						default:
							s_value = value.ToString();
							break;
					}
				}
			}
		}
	}
}
