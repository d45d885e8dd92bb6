/*
 * Finds USB devices through WMI and maps a device to its drive names. WhoPnPEntity filters
 * Win32_PnPEntity with a LIKE pattern on the VID and PID. AllUsbDevices and WhoUsbDevice instead
 * walk Win32_USBControllerDevice links and filter in code. GetDiskNameByVID_PID takes the first
 * device found and passes its PNPDeviceID to GetDiskNames, which follows each child device through
 * disk drives and partitions to logical disks. The enumerators return null, not an empty array,
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace Fingerprint.Util
{
	public class USBHelper
	{
		public static string[] GetDiskNames(string pnpDeviceID)
		{
			var result = new List<string>();
			// Device.Get is disposed after its child IDs are walked; each child ID is tried as a
			// disk drive's PNPDeviceID.
			using (var device = Device.Get(pnpDeviceID))
			{
				foreach (var deviceId in device.ChildrenPnpDeviceIds)
				{
					// Backslashes are doubled and quotes escaped so the ID survives as a WQL
					// string literal; a child that is not a disk matches nothing and adds nothing.
					var search1 = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_DiskDrive WHERE PNPDeviceID='" + deviceId.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
					foreach (var disk in search1.Get())
					{
						// ASSOCIATORS OF walks from the drive to its partitions, and the next
						// query from each partition to its logical disk, through the named
						// association classes.
						var search2 = new ManagementObjectSearcher(@"ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + disk["DeviceID"] + @"'} WHERE AssocClass=Win32_DiskDriveToDiskPartition");
						foreach (var partition in search2.Get())
						{
							var search3 = new ManagementObjectSearcher(@"ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + @"'} WHERE AssocClass=Win32_LogicalDiskToPartition");
							foreach (var logicalDisk in search3.Get())
							{
								// Name is the logical disk's drive name, such as E:, so a disk
								// with two partitions adds two entries.
								result.Add((string)logicalDisk["Name"]);
							}
						}
					}
				}
			}
			return result.ToArray();
		}

		public static string GetDiskNameByVID_PID(ushort vID, ushort pID)
		{
			string strDiskName = string.Empty;

			// The two-argument overload passes Guid.Empty, so any device class matches.
			PnPEntityInfo[] piArray = USBHelper.WhoPnPEntity(vID, pID);

			if (null != piArray && piArray.Length > 0)
			{
				// Only the first matching device and its first drive are used; with none, the
				// empty string is returned.
				PnPEntityInfo info = piArray[0];
				string[] diskNames = GetDiskNames(info.PNPDeviceID);
				if (diskNames.Length > 0)
				{
					strDiskName = diskNames[0];
				}
			}

			return strDiskName;
		}


		#region public

		#region USB即插即用设备类型
		public struct PnPEntityInfo
		{
			public string PNPDeviceID;
			public string Name;
			public string Description;
			public string Service;
			public string Status;
			public ushort VendorID;
			public ushort ProductID;
			public Guid ClassGuid;
		}
		#endregion

		#region USB即插即用设备
		/// <summary>
		/// 列出所有当前已管理的USB设备
		/// </summary>
		public static PnPEntityInfo[] AllUsbDevices
		{
			get
			{
				List<PnPEntityInfo> USBList = new List<PnPEntityInfo>();
				// Each Win32_USBControllerDevice row links a USB controller to a device it serves.
				ManagementObjectCollection USBCollection = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice").Get();

				if (null != USBCollection)
				{
					foreach (ManagementObject depend in USBCollection)
					{
						// Takes the text after the first '=' in the Dependent reference, which is
						// the device ID still in its quotes, so it can go straight into the WHERE
						// clause below.
						string strID = (depend["Dependent"] as string).Split(new char[] { '=' })[1];
						System.Text.RegularExpressions.Match matchVIDPID = System.Text.RegularExpressions.Regex.Match(strID, "VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}");
						if (matchVIDPID.Success)
						{
							ManagementObjectCollection mocDevice = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID = " + strID).Get();

							if (null != mocDevice)
							{
								foreach (ManagementObject device in mocDevice)
								{
									PnPEntityInfo info;
									info.PNPDeviceID = device["PNPDeviceID"] as string;
									info.Name = device["Name"] as string;
									info.Description = device["Description"] as string;
									info.Service = device["Service"] as string;
									info.Status = device["Status"] as string;
									// The match looks like VID_1F75&PID_0917: characters 4 to 7
									// are the vendor hex and 13 to 16 the product hex, parsed here
									// as 0x1F75 and 0x0917.
									info.VendorID = Convert.ToUInt16(matchVIDPID.Value.Substring(4, 4), 16);
									info.ProductID = Convert.ToUInt16(matchVIDPID.Value.Substring(13, 4), 16);
									info.ClassGuid = new Guid(device["ClassGuid"] as string);
									USBList.Add(info);
								}
							}
						}
					}
				}
				// An empty result becomes null, so callers must test for null before using Length.
				if (USBList.Count == 0)
					return null;
				return USBList.ToArray();
			}
		}

		/// <summary>
		/// 枚举当前已使用的USB设备
		/// </summary>
		/// <param name="VendorID">设备厂商</param>
		/// <param name="ProductID">设备ID</param>
		/// <returns></returns>
		public static PnPEntityInfo[] WhoUsbDevice(ushort VendorID, ushort ProductID, Guid ClassGuid)
		{
			List<PnPEntityInfo> USBList = new List<PnPEntityInfo>();
			ManagementObjectCollection USBCollection = new ManagementObjectSearcher("SELECT * FROM Win32_USBControllerDevice").Get();
			if (null != USBCollection)
			{
				foreach (ManagementObject depend in USBCollection)
				{
					string strID = (depend["Dependent"] as string).Split(new char[] { '=' })[1];
					System.Text.RegularExpressions.Match matchVIDPID = System.Text.RegularExpressions.Regex.Match(strID, "VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}");
					if (matchVIDPID.Success)
					{
						ManagementObjectCollection mocDevice = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID = " + strID).Get();

						if (null != mocDevice)
						{
							foreach (ManagementObject device in mocDevice)
							{
								ushort targetVendorID = Convert.ToUInt16(matchVIDPID.Value.Substring(4, 4), 16);
								// A VendorID or ProductID of zero, or a ClassGuid of Guid.Empty,
								// acts as a wildcard; WhoUsbDevice(0x1F75, 0, Guid.Empty) keeps
								// every product of that vendor.
								if (VendorID == 0 || VendorID == targetVendorID)
								{
									ushort targetProductID = Convert.ToUInt16(matchVIDPID.Value.Substring(13, 4), 16);
									if (ProductID == 0 || ProductID == targetProductID)
									{
										Guid targetClassGuid = new Guid(device["ClassGuid"] as string);
										if (ClassGuid == Guid.Empty || ClassGuid == targetClassGuid)
										{
											PnPEntityInfo info;
											info.PNPDeviceID = device["PNPDeviceID"] as string;
											info.Name = device["Name"] as string;
											info.Description = device["Description"] as string;
											info.Service = device["Service"] as string;
											info.Status = device["Status"] as string;
											info.VendorID = targetVendorID;
											info.ProductID = targetProductID;
											info.ClassGuid = targetClassGuid;
											USBList.Add(info);
										}
									}
								}
							}
						}
					}
				}
			}

			if (USBList.Count == 0)
				return null;

			return USBList.ToArray();
		}

		/// <summary>
		/// 根据VID,PID 枚举USB设备
		/// </summary>
		/// <param name="VendorID">厂商ID，当为0时沟通所有，正则表达式匹配。可以接受无符号16进制，不包含0x</param>
		/// <param name="ProductID">产品ID，当为0时沟通所有，正则表达式匹配。可以接受无符号16进制，不包含0x</param>
		/// <returns></returns>
		public static PnPEntityInfo[] WhoPnPEntity(ushort VendorID, ushort ProductID, Guid ClassGuid)
		{
			List<PnPEntityInfo> USBList = new List<PnPEntityInfo>();

			string deviceidTemplate;

			// '_' is a one-character wildcard in WQL LIKE, so [_] matches a literal underscore and
			// ____ stands for any four characters; a zero ID becomes that wildcard.
			if (0 == VendorID)
			{
				// X4 writes four upper-case hex digits, so VID 0x1F75 with PID 0x0917 gives
				// '%VID[_]1F75&PID[_]0917%'.
				if (0 == ProductID)
					deviceidTemplate = "'%VID[_]____&PID[_]____%'";
				else
					deviceidTemplate = "'%VID[_]____&PID[_]" + ProductID.ToString("X4") + "%'";
			}
			else if (0 == ProductID)
				deviceidTemplate = "'%VID[_]" + VendorID.ToString("X4") + "&PID[_]____%'";
			else
				deviceidTemplate = "'%VID[_]" + VendorID.ToString("X4") + "&PID[_]" + ProductID.ToString("X4") + "%'";

			string querystr;
			// A non-empty ClassGuid adds an exact match on the braced form that ToString("B")
			// gives.
			if (ClassGuid == Guid.Empty)
				querystr = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE" + deviceidTemplate;
			else
				querystr = "SELECT * FROM Win32_PnPEntity WHERE PNPDeviceID LIKE" + deviceidTemplate + " AND ClassGuid='" + ClassGuid.ToString("B") + "'";

			ManagementObjectCollection mocDevice = new ManagementObjectSearcher(querystr).Get();

			if (null != mocDevice)
			{
				foreach (ManagementObject device in mocDevice)
				{
					string strPNPDeviceID = device["PNPDeviceID"] as string;
					// The regex re-checks each returned ID, dropping any row whose ID lacks the
					// VID and PID pair.
					System.Text.RegularExpressions.Match matchVIDPID = System.Text.RegularExpressions.Regex.Match(strPNPDeviceID, "VID_[0-9|A-F]{4}&PID_[0-9|A-F]{4}");
					if (matchVIDPID.Success)
					{
						PnPEntityInfo info;
						info.PNPDeviceID = strPNPDeviceID;
						info.Name = device["Name"] as string;
						info.Description = device["Description"] as string;
						info.Service = device["Service"] as string;
						info.Status = device["Status"] as string;
						info.VendorID = Convert.ToUInt16(matchVIDPID.Value.Substring(4, 4), 16);
						info.ProductID = Convert.ToUInt16(matchVIDPID.Value.Substring(13, 4), 16);
						info.ClassGuid = new Guid(device["ClassGuid"] as string);
						USBList.Add(info);
					}
				}
			}

			if (USBList.Count == 0)
				return null;

			return USBList.ToArray();
		}

		/// <summary>
		/// 根据VID,PID 枚举USB设备
		/// </summary>
		/// <param name="VendorID">厂商ID，当为0时沟通所有，正则表达式匹配。可以接受无符号16进制，不包含"0x"</param>
		/// <param name="ProductID">产品ID，当为0时沟通所有，正则表达式匹配。可以接受无符号16进制，不包含"0x"</param>
		/// <returns></returns>
		public static PnPEntityInfo[] WhoPnPEntity(ushort VendorID, ushort ProductID)
		{
			return WhoPnPEntity(VendorID, ProductID, Guid.Empty);
		}

		/// <summary>
		/// 根据Guid类枚举USB设备
		/// </summary>
		/// <param name="ClassGuid">设备类型</param>
		/// <returns></returns>
		public static PnPEntityInfo[] WhoPnPEntity(Guid ClassGuid)
		{
			// A VID and PID of zero turn the pattern into the all-wildcard form, so only the class
			// filters.
			return WhoPnPEntity(0, 0, ClassGuid);
		}

		#endregion

		#endregion
	}
}
