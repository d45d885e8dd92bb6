/*
 * Holds the shared settings and status codes used by the fingerprint helpers: FPManagerAPIHelper
 * passes nAddr to every device call and compares results with PS_OK. The fields are public
 * statics, so a change is seen by all callers at once.
 */
using System;

namespace Fingerprint.Util
{
	public class VariableList
	{
		public const int AUTOFPID = 101;

		/// <summary>
		/// VID and PID are in the ushort form that USBHelper.GetDiskNameByVID_PID takes.
		/// </summary>
		public static UInt16 VID = 0x1F75;
		public static UInt16 PID = 0x0917;
		public static int MaxFingerCount = 10;	//1:N比对时最大指纹数量


		public static bool g_bStop = true;	//控制线程停止信号
		public static int g_iIndex = 0;		//图像编号
		public static int g_iMBMax = 100;

		/// <summary>
		/// Passed unchanged as nAddr to each FPManagerAPIHelper device call.
		/// </summary>
		public static uint nAddr = 0xFFFFFFFF;	 //与模块握手的口令
		public static uint uPwd = 0;		 //PassWord口令

		/// <summary>
		/// Buffer IDs for the iBufferID parameters of CSGenChar, CSSearch and CSStoreChar.
		/// </summary>
		public static int CHAR_BUFFER_A = 1;
		public static int CHAR_BUFFER_B = 2;
		public static int MODEL_BUFFER = 3;

		#region 错误码
		/// <summary>
		/// Same values as FPManagerAPI's private codes, made public so callers can test wrapper
		/// results.
		/// </summary>
		public const short PS_OK = 0;				//表示OK
		public const short PS_COMM_ERR = 1;			//表示通讯错误
		public const short PS_NO_FINGER = 2;		//表示传感器上没有手指
		public const short PS_GET_IMG_ERR = 3;		//表示录入指纹图像失败
		public const short PS_FP_TOO_DRY = 4;		//表示指纹图像太干，由于太干燥，特征点无法提取
		public const short PS_FP_TOO_WET = 5;		//表示指纹图像太湿，由于太湿，特征点无法提取
		public const short PS_FP_DISORDER = 6;		//表示抓到的指纹图像杂乱，指纹图像似乎是无效图像
		public const short PS_LITTLE_FEATURE = 7;	//表示指纹图像中的有效点太少，提取不到特征点
		public const short PS_NOT_MATCH = 8;		//表示指纹不匹配
		public const short PS_NOT_SEARCHED = 9;		//表示没搜索到指纹
		public const short PS_MERGE_ERR = 10;		//表示合并特征失败（可能是由于两次采集的手指不是同一指纹）
		public const short PS_ADDRESS_OVER = 11;	//表示搜索时地址超出指纹库范围
		public const short PS_READ_ERR = 12;		//表示从指纹库读模板出错或无效
		public const short PS_UP_TEMP_ERR = 13;		//表示上传特征失败
		public const short PS_RECV_ERR = 14;		//表示模块不能接受后随数据包
		public const short PS_UP_IMG_ERR = 15;		//表示上传图像失败
		public const short PS_DEL_TEMP_ERR = 16;	//表示删除模板失败
		public const short PS_CLEAR_TEMP_ERR = 17;	//表示清空指纹库失败
		public const short PS_SLEEP_ERR = 18;		//表示不能进入休眠状态
		public const short PS_INVALID_PASSWORD = 19;//表示口令不正确
		public const short PS_RESET_ERR = 20;		//表示系统复位失败
		public const short PS_INVALID_IMAGE = 21;	//表示无效图像
		public const short PS_HANGOVER_UNREMOVE = 23;//残留指纹或两次采集之间手指没有离开

		/// <summary>
		/// CSSetPwd, CSVfyPwd and CSSetChipAddr can return 80, and the wrappers' handle checks
		/// return 83.
		/// </summary>
		public const short PS_PARAM_ERR = 80;		//自己定义的错误码:表示参数无效
		public const short PS_SENDDATA_ERR = 81;	//自己定义的错误码:表示发送数据失败
		public const short PS_RECVDATA_ERR = 82;	//自己定义的错误码:表示接收数据失败
		public const short PS_NOT_OPEN_DEVICE = 83;	//自己定义的错误码:表示设备还没打开
		#endregion
	}
}
