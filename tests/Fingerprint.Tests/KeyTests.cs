/*
 * Drives enrolment, search, deletion and the info pages end to end. xUnit builds a new instance
 * per test, so each test gets an opened key with no fingers and page 5 cleared, and Dispose closes
 * it. A capture takes the finger named in sensor.txt, so different names act as different fingers.
 */
using System;
using System.IO;
using System.Text;
using Fingerprint.Util;
using Xunit;

namespace Fingerprint.Tests
{
	/// <summary>
	/// The key's jobs through FPManagerAPIHelper and FPManagerAPI on the stand-in (stubs/SynoAPIEx).
	/// </summary>
	public class KeyTests : IDisposable
	{
		public KeyTests()
		{
			File.Delete("keys.txt");
			File.Delete("sensor.txt");
			Assert.Equal(VariableList.PS_OK, FPManagerAPIHelper.OpenDevice());
			FPManagerAPIHelper.DeleteAllFinger(1);
			FPManagerAPIHelper.ResetUserAuthInfo(5);
		}

		public void Dispose()
		{
			FPManagerAPIHelper.CloseDevice();
			File.Delete("keys.txt");
			File.Delete("sensor.txt");
		}

		/// <summary>
		/// Enrols as FingerInputView does: ten captures into buffers 1 to 10, merged and stored.
		/// </summary>
		private static void Enrol(string finger, int slot)
		{
			File.WriteAllText("sensor.txt", finger);
			for (int k = 1; k <= 10; k++)
			{
				Assert.Equal(VariableList.PS_OK, FPManagerAPI.CSGetImage(VariableList.nAddr));
				Assert.Equal(VariableList.PS_OK, FPManagerAPI.CSGenChar(VariableList.nAddr, k));
			}
			// The merged template is stored from buffer 1 into the given slot.
			Assert.Equal(VariableList.PS_OK, FPManagerAPI.CSRegModule(VariableList.nAddr));
			Assert.Equal(VariableList.PS_OK, FPManagerAPI.CSStoreChar(VariableList.nAddr, 1, slot));
			File.Delete("sensor.txt");
		}

		private static byte[] IndexTable()
		{
			var table = new byte[32];
			// Index table 0 is read into 32 bytes, one bit per slot, in the order
			// ByteOperateHelper reads them.
			Assert.Equal(VariableList.PS_OK, FPManagerAPIHelper.ReadIndexTable(0, table));
			return table;
		}

		[Fact]
		public void EnrolledFingerIsCountedAndMarkedInIndexTable()
		{
			Enrol("alice", 1);

			Assert.Equal(1, FPManagerAPIHelper.GetFingerCount());
			Assert.Equal(1, ByteOperateHelper.GetAddressValue(IndexTable(), 1));
			// Bit 0 stays clear, so slot 1 maps to bit 1 and not to the first bit.
			Assert.Equal(0, ByteOperateHelper.GetAddressValue(IndexTable(), 0));
		}

		[Fact]
		public void DeleteFingerRemovesOnlyThatSlot()
		{
			Enrol("alice", 1);
			Enrol("bob", 2);

			// Deleting at slot 1 must leave bob's slot 2 bit set and the count at one.
			Assert.Equal(VariableList.PS_OK, FPManagerAPIHelper.DeleteFinger(1, 1));

			Assert.Equal(1, FPManagerAPIHelper.GetFingerCount());
			Assert.Equal(0, ByteOperateHelper.GetAddressValue(IndexTable(), 1));
			Assert.Equal(1, ByteOperateHelper.GetAddressValue(IndexTable(), 2));
		}

		[Fact]
		public void DeleteAllFingerEmptiesTheKey()
		{
			Enrol("alice", 1);
			Enrol("bob", 2);
			Enrol("carol", 9);

			FPManagerAPIHelper.DeleteAllFinger(1);

			Assert.Equal(0, FPManagerAPIHelper.GetFingerCount());
			Assert.Equal(new byte[32], IndexTable());

			Enrol("alice", 1);
			FPManagerAPIHelper.DeleteAllFinger(0);
			Assert.Equal(0, FPManagerAPIHelper.GetFingerCount());
		}

		[Fact]
		public void AdminFlagIsWrittenWithoutLosingTheOthers()
		{
			// Arguments run slot, value, page here, but page, slot in ReadUserAuthInfoStatus.
			// Clearing slot 1 after setting slot 9 must keep bit 9, so each write changes one bit.
			FPManagerAPIHelper.WriteUserAuthInfo(1, 1, 5);
			FPManagerAPIHelper.WriteUserAuthInfo(9, 1, 5);
			FPManagerAPIHelper.WriteUserAuthInfo(1, 0, 5);

			Assert.Equal(0, FPManagerAPIHelper.ReadUserAuthInfoStatus(5, 1));
			Assert.Equal(1, FPManagerAPIHelper.ReadUserAuthInfoStatus(5, 9));
		}

		[Fact]
		public void AdminCountCountsAdministratorsNotFingers()
		{
			Enrol("alice", 1);
			Enrol("bob", 2);
			// Enrolled fingers alone give an admin count of 0; the count follows the bits set on
			// page 5.
			Assert.Equal(0, FPManagerAPIHelper.ReadAdminCount());

			FPManagerAPIHelper.WriteUserAuthInfo(1, 1, 5);

			Assert.Equal(1, FPManagerAPIHelper.ReadAdminCount());
		}

		[Fact]
		public void LanguageIsWrittenToPage3()
		{
			Assert.Equal(VariableList.PS_OK, FPManagerAPIHelper.WriteLanguageInfo(1, 3));

			Assert.Equal(1, FPManagerAPIHelper.ReadUserAuthInfo(3)[0]);
		}

		/// <summary>
		/// The search and page 6 check that VerifyView.J_gSearch makes with the finger on the sensor.
		/// </summary>
		private static int Verify(string finger, out string passMsg)
		{
			int ID, score;
			File.WriteAllText("sensor.txt", finger);
			Assert.Equal(VariableList.PS_OK, FPManagerAPI.CSGetImage(VariableList.nAddr));
			Assert.Equal(VariableList.PS_OK, FPManagerAPI.CSGenChar(VariableList.nAddr, VariableList.CHAR_BUFFER_A));
			// Searches the slots from 0 up to g_iMBMax against buffer A; ID is used only when rst
			// is PS_OK.
			int rst = FPManagerAPI.CSSearch(VariableList.nAddr, VariableList.CHAR_BUFFER_A, 0, VariableList.g_iMBMax, out ID, out score);

			byte[] plain = FPManagerAPIHelper.AESDecrypt(FPManagerAPIHelper.ReadUserAuthInfo(6), new byte[16]);
			// The start offset from plain[0] is capped at 12, so the four-byte read stays within
			// 16 bytes; for plain[0] of 3 it reads bytes 3 to 6.
			passMsg = Encoding.UTF8.GetString(plain, Math.Min(plain[0], (byte)12), 4);
			return rst == VariableList.PS_OK ? ID : -1;
		}

		[Fact]
		public void AdministratorIsFoundAtHisSlotAndUnknownFingerIsNot()
		{
			Enrol("alice", 1);
			Enrol("bob", 2);
			FPManagerAPIHelper.WriteUserAuthInfo(2, 1, 5);
			string passMsg;

			int ID = Verify("bob", out passMsg);
			Assert.Equal(2, ID);
			Assert.Equal("Pass", passMsg);
			// The found ID is the slot number, so it indexes the admin bits of page 5 directly.
			Assert.Equal(1, FPManagerAPIHelper.ReadUserAuthInfoStatus(5, ID));

			Assert.Equal(-1, Verify("mallory", out passMsg));
			// After a failed search, the decrypted page 6 must not contain the pass text.
			Assert.DoesNotContain("Pass", Encoding.ASCII.GetString(FPManagerAPIHelper.AESDecrypt(FPManagerAPIHelper.ReadUserAuthInfo(6), new byte[16])));
		}

		[Fact]
		public void CallsWithoutAKeyDoNotReachTheDevice()
		{
			FPManagerAPIHelper.CloseDevice();
			Assert.Equal(0, new FPManagerAPI().CSCloseDeviceEx());
			// With 0 written to keys.txt, opening is expected to fail, and the calls below must
			// give zeros, an empty page or PS_NOT_OPEN_DEVICE.
			File.WriteAllText("keys.txt", "0");

			Assert.NotEqual(VariableList.PS_OK, FPManagerAPIHelper.OpenDevice());
			Assert.Equal(0, FPManagerAPIHelper.GetDeviceNumber());
			Assert.Equal(VariableList.PS_NOT_OPEN_DEVICE, FPManagerAPI.CSGetImage(VariableList.nAddr));
			Assert.Equal(0, FPManagerAPIHelper.GetFingerCount());
			Assert.Equal(new byte[32], FPManagerAPIHelper.ReadUserAuthInfo(5));
		}

		[Fact]
		public void AESDecryptGivesNullOnABadLength()
		{
			// 31 bytes is not a whole number of 16-byte AES blocks, so null is expected instead of
			// an exception.
			Assert.Null(FPManagerAPIHelper.AESDecrypt(new byte[31], new byte[16]));
		}
	}
}
