/*
 * Checks that XmlHelper edits to the names file and to the settings language persist, by reloading
 * a fresh helper from disk after each change. Each test works in its own temp folder, which
 * Dispose deletes with its contents.
 */
using System;
using System.IO;
using Fingerprint.Util;
using Xunit;

namespace Fingerprint.Tests
{
	/// <summary>
	/// The names file (UserInfo.xml) as AccountListView keeps it, and the language entry of
	/// SystemSetting.xml as LanguageSelectView and MainWindow use it.
	/// </summary>
	public class XmlHelperTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public XmlHelperTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private XmlHelper Open(string file, string nodePath, bool isHidden)
		{
			var helper = new XmlHelper(Path.Combine(_dir, file), isHidden);
			// The node path is set before LoadData, and an empty return from LoadData means the
			// load succeeded.
			helper._NodePath = nodePath;
			Assert.Equal(string.Empty, helper.LoadData());
			return helper;
		}

		private XmlHelper UserInfo()
		{
			return Open("UserInfo.xml", "UserData/User/Information", true);
		}

		[Fact]
		public void NamesAreAddedChangedAndRemoved()
		{
			var names = UserInfo();
			// Loading a missing names file creates it.
			Assert.True(File.Exists(Path.Combine(_dir, "UserInfo.xml")));
			Assert.Empty(names.XmlToDictionary());

			names.ModifyUserInfo("Information", "1", "Alice");
			names.ModifyUserInfo("Information", "2", "Bob");
			// Key 1 is written twice, so the second value replaces the first rather than adding an
			// entry.
			names.ModifyUserInfo("Information", "1", "Alicia");
			var saved = UserInfo().XmlToDictionary();
			Assert.Equal(2, saved.Count);
			Assert.Equal("Alicia", saved["1"]);
			Assert.Equal("Bob", saved["2"]);

			names.RemoveUserInfo("1");
			saved = UserInfo().XmlToDictionary();
			Assert.Single(saved);
			Assert.Equal("Bob", saved["2"]);

			names.RemoveAllUserInfo();
			Assert.Empty(UserInfo().XmlToDictionary());
		}

		[Fact]
		public void LanguageEntryOfTheShippedSettingsIsChanged()
		{
			// The settings file shipped beside the tests is copied, so changes never touch it.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemSetting.xml"), Path.Combine(_dir, "SystemSetting.xml"));
			var settings = Open("SystemSetting.xml", "SystenData/Cultures", false);
			Assert.Equal("zh-CN", settings.XmlToDictionary()["language"]);

			settings.ModifyLanguage("en-US");

			Assert.Equal("en-US", Open("SystemSetting.xml", "SystenData/Cultures", false).XmlToDictionary()["language"]);
		}
	}
}
