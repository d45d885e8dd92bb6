/*
 * Checks that ByteOperateHelper sets, reads and clears the same bit that BitArray indexes, without
 * touching any other bit.
 */
using System.Collections;
using Fingerprint.Util;
using Xunit;

namespace Fingerprint.Tests
{
	public class ByteOperateHelperTests
	{
		[Theory]
		[InlineData(0)]
		[InlineData(7)]
		[InlineData(8)]
		[InlineData(255)]
		public void EntryIsTheBitThatBitArrayReads(int address)
		{
			var content = new byte[32];
			// 0x80 in byte 31 is bit 255, a preset bit that must survive; address 255 hits it as
			// well.
			content[31] = 0x80;

			content = ByteOperateHelper.ModifyAddressValue(content, address, 1);
			var bits = new BitArray(content);
			for (int i = 0; i < bits.Count; i++)
			{
				Assert.Equal(i == address || i == 255, bits[i]);
				Assert.Equal(bits[i] ? 1 : 0, ByteOperateHelper.GetAddressValue(content, i));
			}

			content = ByteOperateHelper.ModifyAddressValue(content, address, 0);
			Assert.Equal(0, ByteOperateHelper.GetAddressValue(content, address));
		}
	}
}
