using System.Collections;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using System.Windows;
using Fingerprint.Util;
using System.Security.Cryptography;
namespace Fingerprint.Util
{
	/// <summary>
	/// Static facade over one FPManagerAPI instance. Every device call passes VariableList.nAddr.
	/// </summary>
	public class FPManagerAPIHelper
	{
		private static FPManagerAPI _fpManagerApi = new FPManagerAPI();

		/// <summary>
		/// 打开设备
		/// </summary>
		/// <returns></returns>
		public static int OpenDevice()
		{
			return _fpManagerApi.CSOpenDeviceEx();
		}

		/// <summary>
		/// 获取USB Key数量
		/// </summary>
		/// <returns></returns>
		public static int GetDeviceNumber()
		{
			return _fpManagerApi.CSGetDeviceNum();
		}

		/// <summary>
		/// 关闭设备
		/// </summary>
		/// <returns></returns>
		public static void CloseDevice()
		{
			_fpManagerApi.CSCloseDeviceEx();
		}

		/// <summary>
		/// 读索引表
		/// </summary>
		public static int ReadIndexTable(int page, byte[] UserContent)
		{
			return _fpManagerApi.CSReadIndexTable(VariableList.nAddr, page, UserContent);
		}

		/// <summary>
		/// 删除一个指纹
		/// </summary>
		/// <param name="iFPID">指纹id</param>
		/// <param name="count">从iFPID起删除的模板数量</param>
		/// <returns></returns>
		public static int DeleteFinger(int iFPID, int count)
		{
			return _fpManagerApi.CSDelChar(VariableList.nAddr, iFPID, count);
		}

		/// <summary>
		/// 删除所有指纹
		/// </summary>
		/// <returns></returns>
		public static void DeleteAllFinger(int page)
		{
			byte[] UserContent = new byte[32];

			// The read status is ignored; if the device is not open the buffer stays all zero and
			// nothing is deleted.
			ReadIndexTable(0, UserContent);

			// 32 bytes give 256 bits, least significant bit first per byte. For example, byte 0 =
			// 0x05 sets bits 0 and 2, so templates 0 and 2 are deleted.
			var i = new BitArray(UserContent);

			//将所有存储的指纹删除
			for (int j = 0; j < i.Count; j++)
			{
				if (i[j] == true)
				{
					DeleteFinger(j, 1);
				}
			}
		}

		/// <summary>
		/// 读用户身份信息
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		public static byte[] ReadUserAuthInfo(int page)
		{
			byte[] UserContent = new byte[32];

			// The status is ignored. When no device is open the native call is skipped and the
			// zeroed buffer is returned.
			_fpManagerApi.CSReadInfo(VariableList.nAddr, page, UserContent);

			return UserContent;
		}

		/// <summary>
		/// 读用户权限
		/// </summary>
		/// <param name="page"></param>
		/// <param name="address"></param>
		/// <returns></returns>
		public static int ReadUserAuthInfoStatus(int page, int address)
		{
			byte[] UserContent = new byte[32];

			_fpManagerApi.CSReadInfo(VariableList.nAddr, page, UserContent);

			return ByteOperateHelper.GetAddressValue(UserContent, address);
		}

		/// <summary>
		/// 读管理员数量
		/// </summary>
		/// <returns></returns>
		public static int ReadAdminCount()
		{
			int adminCount = 0;
			byte[] UserContent = ReadUserAuthInfo(5);

			// Counts set bits in the page 5 administrator flags, so the result ranges from 0 to 256.
			var i = new BitArray(UserContent);

			for (int j = 0; j < i.Count; j++)
			{
				if (i[j] == true)
				{
					adminCount++;
				}
			}
			return adminCount;
		}

		/// <summary>
		/// 向设备写身份信息
		/// </summary>
		/// <param name="iFPID"></param>
		/// <param name="page"></param>
		/// <returns></returns>
		public static int WriteDefaultUserAuthInfo(int iFPID, int page)
		{
			byte[] UserContent = new byte[32];

			// Starts from a zeroed buffer, so every other entry on the page is written as zero.
			UserContent = ByteOperateHelper.ModifyAddressValue(UserContent, iFPID, 1);

			return _fpManagerApi.CSWriteInfo(VariableList.nAddr, page, UserContent);
		}

		/// <summary>
		/// 写语言信息
		/// </summary>
		/// <param name="value"></param>
		/// <param name="page"></param>
		/// <returns></returns>
		public static int WriteLanguageInfo(byte value, int page)
		{
			byte[] content = new byte[32];
			// Only byte 0 carries the language; the other 31 bytes of the page are overwritten
			// with zero.
			content[0] = value;
			return _fpManagerApi.CSWriteInfo(VariableList.nAddr, page, content);
		}

		/// <summary>
		/// 修改用户身份信息
		/// </summary>
		/// <param name="iFPID"></param>
		/// <param name="value"></param>
		/// <param name="page"></param>
		/// <returns></returns>
		public static int WriteUserAuthInfo(int iFPID, int value, int page)
		{
			// Read-modify-write keeps the other entries on the page. The read status is not
			// checked.
			byte[] UserContent = ReadUserAuthInfo(page);

			UserContent = ByteOperateHelper.ModifyAddressValue(UserContent, iFPID, value);

			return _fpManagerApi.CSWriteInfo(VariableList.nAddr, page, UserContent);
		}

		/// <summary>
		/// 重置用户身份信息
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		public static int ResetUserAuthInfo(int page)
		{
			byte[] UserContent = new byte[32];

			return _fpManagerApi.CSWriteInfo(VariableList.nAddr, page, UserContent);
		}


		/// <summary>
		///  读有效模板个数
		/// </summary>
		/// <returns></returns>
		public static int GetFingerCount()
		{
			int iRet, iMbNum;
			iRet = _fpManagerApi.CSTemplateNum(VariableList.nAddr, out iMbNum);
			// Any error gives 0, the same as an empty library.
			if (iRet != VariableList.PS_OK)
			{
				return 0;
			}
			else
			{
				return iMbNum;
			}
		}


		/// <summary>
		/// AES in ECB with no padding: the key must be 16, 24 or 32 bytes and the input a multiple
		/// of 16 bytes. Output has the same length as input, and exceptions propagate.
		/// </summary>
		public static byte[] Encrypt(byte[] toEncryptArray, byte[] keyArray)
		{
			RijndaelManaged rDel = new RijndaelManaged();
			rDel.Key = keyArray;
			rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
			rDel.Padding = System.Security.Cryptography.PaddingMode.None;

			ICryptoTransform cTransform = rDel.CreateEncryptor();
			byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

			return resultArray;
		}

		/// <summary>
		/// 解密算法
		/// </summary>
		/// <param name="toDecrypt1"></param>
		/// <param name="key1"></param>
		/// <returns></returns>
		public static byte[] AESDecrypt(byte[] toDecrypt1, byte[] key1)
		{
			// Same rules as Encrypt, but any failure, including a bad key or length, returns null
			// instead of throwing.
			try
			{
				RijndaelManaged rDel = new RijndaelManaged();
				rDel.Key = key1;
				rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
				rDel.Padding = System.Security.Cryptography.PaddingMode.None;
				ICryptoTransform cTransform = rDel.CreateDecryptor();
				byte[] resultArray = cTransform.TransformFinalBlock(toDecrypt1, 0, toDecrypt1.Length);

				return resultArray;
			}
			catch
			{
				return null;
			}
		}
	}
}
