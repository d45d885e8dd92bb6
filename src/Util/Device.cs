using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Fingerprint.Util
{
	/// <summary>
	/// A PnP device node found through the Configuration Manager API (cfgmgr32), used to list the
	/// device IDs of its children, e.g. the disk of the fingerprint key.
	/// </summary>
	public class Device : IDisposable
	{
		private const int CR_SUCCESS = 0;

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
		private static extern int CM_Locate_DevNode(out uint pdnDevInst, string pDeviceID, int ulFlags);

		[DllImport("cfgmgr32.dll")]
		private static extern int CM_Get_Child(out uint pdnDevInst, uint dnDevInst, int ulFlags);

		[DllImport("cfgmgr32.dll")]
		private static extern int CM_Get_Sibling(out uint pdnDevInst, uint dnDevInst, int ulFlags);

		[DllImport("cfgmgr32.dll")]
		private static extern int CM_Get_Device_ID_Size(out int pulLen, uint dnDevInst, int ulFlags);

		[DllImport("cfgmgr32.dll", CharSet = CharSet.Unicode)]
		private static extern int CM_Get_Device_ID(uint dnDevInst, StringBuilder Buffer, int BufferLen, int ulFlags);

		/// <summary>
		/// 设备节点，找不到设备时为null
		/// </summary>
		private uint? _devInst;

		private Device(uint? devInst)
		{
			_devInst = devInst;
		}

		/// <summary>
		/// 根据PnP设备ID取得设备
		/// </summary>
		public static Device Get(string pnpDeviceId)
		{
			uint devInst;
			return new Device(CM_Locate_DevNode(out devInst, pnpDeviceId, 0) == CR_SUCCESS ? devInst : (uint?)null);
		}

		/// <summary>
		/// 子设备的PnP设备ID；设备不存在时为空
		/// </summary>
		public string[] ChildrenPnpDeviceIds
		{
			get
			{
				var result = new List<string>();
				uint child;
				if (_devInst.HasValue && CM_Get_Child(out child, _devInst.Value, 0) == CR_SUCCESS)
				{
					do
					{
						result.Add(GetDeviceId(child));
					}
					while (CM_Get_Sibling(out child, child, 0) == CR_SUCCESS);
				}
				return result.ToArray();
			}
		}

		private static string GetDeviceId(uint devInst)
		{
			int length;
			CM_Get_Device_ID_Size(out length, devInst, 0);
			// The size excludes the terminating null.
			var buffer = new StringBuilder(length + 1);
			CM_Get_Device_ID(devInst, buffer, buffer.Capacity, 0);
			return buffer.ToString();
		}

		public void Dispose()
		{
			// Device instance handles need no release; the node is only forgotten.
			_devInst = null;
		}
	}
}
