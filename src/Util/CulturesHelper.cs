/*
 * Switches the UI language by swapping the string dictionary loaded from LanguagePath among the
 * application's merged dictionaries, then sets the culture for resource lookups and saves it to
 * user settings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Fingerprint.Properties;

namespace Fingerprint.Util
{
	/// <summary>
	/// 切换语系：替换应用程序资源中的字串字典，并保存到用户设定
	/// </summary>
	public class CulturesHelper
	{
		/// <summary>
		/// 各语系字串字典所在位置，例如 Resource/Language/zh-CN.xaml
		/// </summary>
		private const string LanguagePath = "pack://application:,,,/Resource/Language/";

		/// <summary>
		/// 套用语系
		/// </summary>
		/// <param name="culture"></param>
		public void ChangeCulture(CultureInfo culture)
		{
			var dictionaries = Application.Current.Resources.MergedDictionaries;
			// For en-US the source is LanguagePath followed by en-US.xaml.
			var dictionary = new ResourceDictionary { Source = new Uri(LanguagePath + culture.Name + ".xaml", UriKind.Absolute) };

			//移除之前的语系字典
			foreach (var old in dictionaries.Where(d => d.Source != null && d.Source.OriginalString.StartsWith(LanguagePath)).ToList())
			{
				// Entries are removed from a ToList copy, which lets the loop change the
				// collection; dictionaries from other sources stay.
				dictionaries.Remove(old);
			}
			dictionaries.Add(dictionary);

			Resources.Culture = culture;

			//存设定值
			Settings.Default.DefaultCulture = culture;
			Settings.Default.Save();
		}
	}
}
