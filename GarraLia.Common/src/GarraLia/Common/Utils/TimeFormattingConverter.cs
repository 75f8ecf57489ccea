/*
 * Turns a seconds count or a TimeSpan into localized text for WPF bindings, optionally wrapped in
 * a format string passed as the converter parameter. Convert resolves a bracketed resource key in
 * that format, then gets the time text from GetTimeSpanFormatedText, which adds localized unit
 * words.
 */
using GarraLia.Localization;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace GarraLia.Common.Utils
{
	/// <summary>
	/// Converti un nombre de secondes, ou un TimeSpan en une chaine de caractères affichant le temps de façon lisible (jours, heures, minutes et secondes).
	/// Accepte un paramètre de formatage.
	/// </summary>
	[ValueConversion(typeof(int), typeof(string))]
	public class TimeFormattingConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string fmt = parameter as string ?? "{0}";

			// The first [key] in the format is looked up in the resource manager, and its text
			// replaces the bracketed part: "[left]: {0}" becomes the localized text for left
			// followed by ": {0}".
			Regex toBeLocalized = new Regex(@"\[([^\]]+)\]");
			Match match = toBeLocalized.Match(fmt);

			if(match.Success)
			{
				string resourceKey = match.Value;

				resourceKey = resourceKey.Replace("[", "").Replace("]", "");

				fmt = toBeLocalized.Replace(fmt, LocalizedStrings.Instance.ResourceManager.GetString(resourceKey));
			}

			TimeSpan t;

			// Anything that is not a TimeSpan is read as seconds; null converts to 0, and a value
			// too large for TimeSpan throws.
			if (value is TimeSpan)
				t = (TimeSpan)value;
			else
				t = TimeSpan.FromSeconds(System.Convert.ToDouble(value));

			var text = GetTimeSpanFormatedText(t);

			return string.Format(culture, fmt, text);
		}

		/// <summary>
		/// Conversion runs one way only; returning null sends no value back.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}

		/// <summary>
		/// Retourne le temps formaté en texte relativement lisible.
		/// </summary>
		/// <param name="time">Le temps.</param>
		internal static string GetTimeSpanFormatedText(TimeSpan time)
		{
			string fmtDay = LocalizedStrings.Instance.timeFormat_day;
			string fmtHour = LocalizedStrings.Instance.timeFormat_hour;
			string fmtMinute = LocalizedStrings.Instance.timeFormat_minute;
			string fmtSecond = LocalizedStrings.Instance.timeFormat_second;

			// The sign is captured before Duration() drops it, so -90 seconds yields "-1 <minute>
			// 30 <second>.".
			bool negative = time.TotalSeconds < 0;

			time = time.Duration();

			string text = "";

			// Starts at the largest nonzero unit and always lists every smaller one, even at zero:
			// 86400 seconds gives "1 <day> 0 <hour> 0 <minute> 0 <second>.", and fractions of a
			// second are dropped.
			if(time.Days > 0)
			{
				text = $"{time.Days} {fmtDay} {time.Hours} {fmtHour} {time.Minutes} {fmtMinute} {time.Seconds} {fmtSecond}.";
			}
			else if (time.Hours > 0)
			{
				text = $"{time.Hours} {fmtHour} {time.Minutes} {fmtMinute} {time.Seconds} {fmtSecond}.";
			}
			else if(time.Minutes > 0)
			{
				text = $"{time.Minutes} {fmtMinute} {time.Seconds} {fmtSecond}.";
			}
			else
			{
				text = $"{time.Seconds} {fmtSecond}.";
			}

			if (negative)
			{
				text = "-" + text;
			}

			return text;
		}
	}
}
