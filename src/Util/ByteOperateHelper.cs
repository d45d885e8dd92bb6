using System.Collections;

namespace Fingerprint.Util
{
	/// <summary>
	/// 信息页的位操作：32字节共256位，每位对应一个指纹槽位，顺序与BitArray相同（每字节低位在前）。
	/// </summary>
	public class ByteOperateHelper
	{
		/// <summary>
		/// 修改位值
		/// </summary>
		/// <param name="content">信息页内容</param>
		/// <param name="address">槽位</param>
		/// <param name="value">1为设置，0为清除</param>
		/// <returns></returns>
		public static byte[] ModifyAddressValue(byte[] content, int address, int value)
		{
			var bits = new BitArray(content);
			bits[address] = value != 0;
			bits.CopyTo(content, 0);
			return content;
		}

		/// <summary>
		/// 读取位值
		/// </summary>
		/// <param name="content">信息页内容</param>
		/// <param name="address">槽位</param>
		/// <returns>1或0</returns>
		public static int GetAddressValue(byte[] content, int address)
		{
			return new BitArray(content)[address] ? 1 : 0;
		}
	}
}
