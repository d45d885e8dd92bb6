/*
 * Wraps the exported functions of the native fingerprint library with P/Invoke and keeps the one
 * device handle they need in the static field pHandle. CSOpenDeviceEx fills that handle and
 * CSCloseDeviceEx releases and clears it, so calls that use the handle must come between the two.
 * Each wrapper that uses the handle tests it first. When no device is open it returns
 * PS_NOT_OPEN_DEVICE and sets any out value to 0; otherwise it passes its arguments on and returns
 * the library's status code. Because pHandle is static, all instances and the static wrappers
 * share one open device.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using System.Windows;

namespace Fingerprint.Util
{
    public class FPManagerAPI
    {
        /// <summary>
        /// The library writes the new handle through this pointer-to-pointer; CSOpenDeviceEx points
        /// it at a local and then copies that local into pHandle.
        /// </summary>
        [DllImport(path, EntryPoint = "PSOpenDeviceEx")]
        private static extern unsafe int PSOpenDeviceEx(void** pHandle, int nDeviceType, int iCom, int iBaud, int nPackageSize, int iDevNum);//打开设备

        [DllImport(path, EntryPoint = "PSGetUDiskNum")]
        private static extern int PSGetUDiskNum(out int iNums);//获取USBKey数量,专门用于获取指纹仪设备的主盘(盘符可能会发生变化),若失败返回的U盘数会为-1

        [DllImport(path, EntryPoint = "PSIS917Close")]
        private static extern int PSIS917Close(IntPtr hHandle, int nAddr);//中控指纹仪仓门关闭

        [DllImport(path, EntryPoint = "PSCloseDeviceEx")]
        private static extern int PSCloseDeviceEx(IntPtr hHandle);//关闭设备



        [DllImport(path, EntryPoint = "PSGetImage")]
        private static extern int PSGetImage(IntPtr hHandle, uint nAddr);//录入图像

        [DllImport(path, EntryPoint = "PSGenChar")]
        private static extern int PSGenChar(IntPtr hHandle, uint nAddr, int iBufferID);//生成特征

        [DllImport(path, EntryPoint = "PSMatch")]
        private static extern int PSMatch(IntPtr hHandle, uint nAddr, out int iScore);//精确比对

        [DllImport(path, EntryPoint = "PSSearch")]
        private static extern int PSSearch(IntPtr hHandle, uint nAddr, int iBufferID, int iStartPage, int iPageNum, out int iMbAddress, out int iScore);//搜索指纹

        [DllImport(path, EntryPoint = "PSRegModule")]
        private static extern int PSRegModule(IntPtr hHandle, uint nAddr);//合并特征（生成模板）

        [DllImport(path, EntryPoint = "PSStoreChar")]
        private static extern int PSStoreChar(IntPtr hHandle, uint nAddr, int iBufferID, int iPageID);//储存模板

        [DllImport(path, EntryPoint = "PSDelChar")]
        private static extern int PSDelChar(IntPtr hHandle, uint nAddr, int iStartPageID, int nDelPageNum);//删除模板

        [DllImport(path, EntryPoint = "PSEmpty")]
        private static extern int PSEmpty(IntPtr hHandle, uint nAddr);//清空指纹库



        /// <summary>
        /// The pointer-taking imports carry no buffer length, so the array a wrapper pins must be
        /// at least as large as what the library reads or writes; FPManagerAPIHelper always passes
        /// 32 bytes.
        /// </summary>
        [DllImport(path, EntryPoint = "PSReadInfPage")]
        private static extern unsafe int PSReadInfPage(IntPtr hHandle, uint nAddr, byte* pInf);
        //读信息页

        [DllImport(path, EntryPoint = "PSTemplateNum")]
        private static extern int PSTemplateNum(IntPtr hHandle, uint nAddr, out int iMbNum);//读有效模板个数（指纹数量）

        /// <summary>
        /// The password and chip address imports take a byte array, which the wrappers build from
        /// an integer with BitConverter.
        /// </summary>
        [DllImport(path, EntryPoint = "PSSetPwd")]
        private static extern int PSSetPwd(IntPtr hHandle, uint nAddr, byte[] pPassword);//设置设备握手口令

        [DllImport(path, EntryPoint = "PSVfyPwd")]
        private static extern int PSVfyPwd(IntPtr hHandle, uint nAddr, byte[] pPassword);//验证设备握手口令

        [DllImport(path, EntryPoint = "PSSetChipAddr")]
        private static extern int PSSetChipAddr(IntPtr hHandle, uint nAddr, byte[] pChipAddr);//设置芯片地址

        [DllImport(path, EntryPoint = "PSReadIndexTable")]
        private static extern unsafe int PSReadIndexTable(IntPtr hHandle, uint nAddr, int nPage, byte* UserContent);//读索引表（实际上是第0页信息页中的部分内容）

        [DllImport(path, EntryPoint = "PSReadInfo")]
        private static extern unsafe int PSReadInfo(IntPtr hHandle, uint nAddr, int nPage, byte* UserContent);//读信息页中的用户部分内容

        [DllImport(path, EntryPoint = "PSWriteInfo")]
        private static extern unsafe int PSWriteInfo(IntPtr hHandle, uint nAddr, int nPage, byte* UserContent);//写信息页中的用户部分内容

        /// <summary>
        /// Device types for PSOpenDeviceEx; only DEVICE_UDisk is used, in CSOpenDeviceEx.
        /// </summary>
        const short DEVICE_USB = 0;//USB设备类型
        const short DEVICE_COM = 1;//串口设备类型
        const short DEVICE_UDisk = 2;//U盘类型
        const short DEVICE_IS917 = 3;//中控指纹仪类型

        /// <summary>
        /// Library file name for every DllImport above; it is loaded on the first call into it, and
        /// a missing file shows up at that call as DllNotFoundException.
        /// </summary>
        const string path = "SynoAPIEx.dll";

        #region 错误码
        /// <summary>
        /// Private copies of the public codes in VariableList, so results returned by this class
        /// can be compared against those.
        /// </summary>
        const short PS_OK = 0;//表示OK
        const short PS_COMM_ERR = 1;//表示通讯错误
        const short PS_NO_FINGER = 2;//表示传感器上没有手指
        const short PS_GET_IMG_ERR = 3;//表示录入指纹图像失败
        const short PS_FP_TOO_DRY = 4;//表示指纹图像太干，由于太干燥，特征点无法提取
        const short PS_FP_TOO_WET = 5;//表示指纹图像太湿，由于太湿，特征点无法提取
        const short PS_FP_DISORDER = 6;//表示抓到的指纹图像杂乱，指纹图像似乎是无效图像
        const short PS_LITTLE_FEATURE = 7;//表示指纹图像中的有效点太少，提取不到特征点
        const short PS_NOT_MATCH = 8;//表示指纹不匹配
        const short PS_NOT_SEARCHED = 9;//表示没搜索到指纹
        const short PS_MERGE_ERR = 10;//表示合并特征失败（可能是由于两次采集的手指不是同一指纹）
        const short PS_ADDRESS_OVER = 11;//表示搜索时地址超出指纹库范围
        const short PS_READ_ERR = 12;//表示从指纹库读模板出错或无效
        const short PS_UP_TEMP_ERR = 13;//表示上传特征失败
        const short PS_RECV_ERR = 14;//表示模块不能接受后随数据包
        const short PS_UP_IMG_ERR = 15;//表示上传图像失败
        const short PS_DEL_TEMP_ERR = 16;//表示删除模板失败
        const short PS_CLEAR_TEMP_ERR = 17;//表示清空指纹库失败
        const short PS_SLEEP_ERR = 18;//表示不能进入休眠状态
        const short PS_INVALID_PASSWORD = 19;//表示口令不正确
        const short PS_RESET_ERR = 20;//表示系统复位失败
        const short PS_INVALID_IMAGE = 21;//表示无效图像
        const short PS_HANGOVER_UNREMOVE = 23;//残留指纹或两次采集之间手指没有离开

        /// <summary>
        /// Of these, PS_PARAM_ERR and PS_NOT_OPEN_DEVICE are returned by this class's own checks
        /// before any library call.
        /// </summary>
        const short PS_PARAM_ERR = 80;//表示参数无效
        const short PS_SENDDATA_ERR = 81;//表示发送数据失败
        const short PS_RECVDATA_ERR = 82;//表示接收数据失败
        const short PS_NOT_OPEN_DEVICE = 83;//表示设备还没打开
        #endregion


        #region 函数接口

        /// <summary>
        /// The single device handle shared by every instance and the static wrappers; IntPtr.Zero
        /// means no device is open, and each wrapper tests it before calling the library.
        /// </summary>
        static IntPtr pHandle;

        /// <summary>
        /// 打开设备
        /// </summary>
        /// <returns></returns>
        public unsafe int CSOpenDeviceEx()
        {
            void* hHandle;
            // Opens the device as DEVICE_UDisk and receives the handle in the local hHandle
            // through its address.
            int iRet = PSOpenDeviceEx(&hHandle, DEVICE_UDisk, 1, 1, 1, 0);
            // The handle is stored whatever iRet says; callers judge success from the returned
            // code.
            pHandle = (IntPtr)hHandle;
            return iRet;
        }

        /// <summary>
        /// 获取USBKey数量
        /// </summary>
        /// <returns>
        /// 返回值小于，当获取指纹仪主盘有问题，例如不存在或者设备有问题
        /// 返回值等于0，指纹仪不存在
        /// 返回值大于0，指纹仪主盘的个数
        /// </returns>
        public int CSGetDeviceNum()
        {
            int iNums;
            // The library's return code is discarded; the count reaches the caller only through
            // iNums.
            PSGetUDiskNum(out iNums);
            return iNums;
        }

        /// <summary>
        /// 中控指纹仪仓门关闭
        /// </summary>
        /// <returns></returns>
        public int CSIS917Close()
        {
            int iRet = 0;
            // Without an open device nothing is sent and 0 is returned.
            if (pHandle != IntPtr.Zero)
            {
                iRet = PSIS917Close(pHandle, -1);
            }
            return iRet;
        }

        /// <summary>
        /// 关闭设备
        /// </summary>
        /// <returns></returns>
        public int CSCloseDeviceEx()
        {
            int iRet = 0;
            if (pHandle != IntPtr.Zero)
            {
                // The door-close call runs first, while the handle is still valid; its result is
                // dropped, so the method returns only the close code.
                CSIS917Close();
                iRet = PSCloseDeviceEx(pHandle);
                // Clearing the handle makes later wrappers return PS_NOT_OPEN_DEVICE and makes a
                // second close return 0 without calling the library.
                pHandle = IntPtr.Zero;
            }
            return iRet;
        }

        /// <summary>
        /// 录入图像
        /// </summary>
        /// <param name="nAddr"></param>
        /// <returns></returns>
        public static int CSGetImage(uint nAddr)
        {
            // Static wrappers like this need no instance, but they still depend on a handle opened
            // through one, since pHandle is shared.
            if (pHandle == IntPtr.Zero)
            {
                return PS_NOT_OPEN_DEVICE;
            }
            return PSGetImage(pHandle, nAddr);
        }

        /// <summary>
        /// 生成特征
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iBufferID">把图像生成的特征放于模块的CharBuffer1或CharBuffer2</param>
        /// <returns></returns>
        public static int CSGenChar(uint nAddr, int iBufferID)
        {
            // iBufferID selects the feature buffer; VariableList.CHAR_BUFFER_A and CHAR_BUFFER_B
            // hold 1 and 2.
            if (pHandle == IntPtr.Zero)
            {
                return PS_NOT_OPEN_DEVICE;
            }
            return PSGenChar(pHandle, nAddr, iBufferID);
        }

        /// <summary>
        /// 精确比对
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iScore">返回指纹比对分值</param>
        /// <returns></returns>
        public static int CSMatch(uint nAddr, out int iScore)
        {
            if (pHandle == IntPtr.Zero)
            {
                // The out value must be set on every path, so it is 0 when the device is closed;
                // only the return code tells that case apart from a real score.
                iScore = 0;
                return PS_NOT_OPEN_DEVICE;
            }
            return PSMatch(pHandle, nAddr, out iScore);
        }

        /// <summary>
        /// 搜索指纹
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iBufferID">用于搜索比对的指纹特征是位于模块的CharBuffer1还是CharBuffer2</param>
        /// <param name="iStartPage">搜索的起始页码</param>
        /// <param name="iPageNum">搜索的总页数</param>
        /// <param name="iMbAddress">搜索到的地址</param>
        /// <param name="iScore">返回指纹比对的分值</param>
        /// <returns></returns>
        public static int CSSearch(uint nAddr, int iBufferID, int iStartPage, int iPageNum, out int iMbAddress, out int iScore)
        {
            if (pHandle == IntPtr.Zero)
            {
                // Both out values are zeroed here; only the return code shows whether the search
                // ran.
                iMbAddress = iScore = 0;
                return PS_NOT_OPEN_DEVICE;
            }
            return PSSearch(pHandle, nAddr, iBufferID, iStartPage, iPageNum, out iMbAddress, out iScore);
        }

        /// <summary>
        /// 合并特征（生成模板）
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <returns></returns>
        public static int CSRegModule(uint nAddr)
        {
            if (pHandle == IntPtr.Zero)
            {
                return PS_NOT_OPEN_DEVICE;
            }
            // Merges the features held in the two buffers into one template in the module;
            // CSStoreChar then writes that template to a page.
            return PSRegModule(pHandle, nAddr);
        }

        /// <summary>
        /// 储存模板
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iBufferID">模块CharBuffer1或CharBuffer2内的特征被组合生成的模板储存到iPageID所指定的位置中</param>
        /// <param name="iPageID">指纹库模板指定的ID号（即将模板存储在flash库中的位置号）</param>
        /// <returns></returns>
        public static int CSStoreChar(uint nAddr, int iBufferID, int iPageID)
        {
            if (pHandle == IntPtr.Zero)
            {
                return PS_NOT_OPEN_DEVICE;
            }
            // iPageID is passed unchecked; its valid range is whatever the library accepts.
            return PSStoreChar(pHandle, nAddr, iBufferID, iPageID);
        }

        /// <summary>
        /// 删除模板
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iStartPageID">要删除的指纹库模板起始ID号</param>
        /// <param name="nDelPageNum">删除的模板数量（如果nDelPageNum为1，则只删除一个模板。如果nDelPageNum大于1，那么将从指定的起始ID号开始删除相应数量模板）</param>
        /// <returns></returns>
        public int CSDelChar(uint nAddr, int iStartPageID, int nDelPageNum)
        {
            if (pHandle == IntPtr.Zero)
            {
                return PS_NOT_OPEN_DEVICE;
            }
            // FPManagerAPIHelper.DeleteAllFinger calls this with a count of 1 for each set bit of
            // the index table, so deletes there happen one page at a time.
            return PSDelChar(pHandle, nAddr, iStartPageID, nDelPageNum);
        }

        /// <summary>
        /// 清空指纹库
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <returns></returns>
        public int CSEmpty(uint nAddr)
        {
            if (pHandle == IntPtr.Zero)
            {
                return PS_NOT_OPEN_DEVICE;
            }
            // Clears the whole template library in one call, unlike CSDelChar's page range.
            return PSEmpty(pHandle, nAddr);
        }


        /// <summary>
        /// 读信息页
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="pInf">返回指纹芯片中的用户内容（32字节）</param>
        /// <returns></returns>
        public unsafe int CSReadInfPage(uint nAddr, byte[] pInf)
        {
            if (pHandle == IntPtr.Zero)
            {
                pInf = null;
                return PS_NOT_OPEN_DEVICE;
            }
            // fixed pins the array so the library can write into it; a null or empty array gives a
            // null pointer.
            fixed (byte* pInf1 = pInf)
            {
                return PSReadInfPage(pHandle, nAddr, pInf1);
            }
        }

        /// <summary>
        /// 读有效模板个数（指纹数量）
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iMbNum">返回有效模板个数</param>
        /// <returns></returns>
        public int CSTemplateNum(uint nAddr, out int iMbNum)
        {
            if (pHandle == IntPtr.Zero)
            {
                iMbNum = 0;
                return PS_NOT_OPEN_DEVICE;
            }
            // FPManagerAPIHelper.GetFingerCount turns any result other than PS_OK into a count of
            // 0.
            return PSTemplateNum(pHandle, nAddr, out iMbNum);
        }

        /// <summary>
        /// 设置设备握手口令
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iPassword">PassWord口令</param>
        /// <returns></returns>
        public int CSSetPwd(uint nAddr, ref int iPassword)
        {
            if (pHandle == IntPtr.Zero)
            {
                // Because iPassword is passed by ref, the caller's variable is set to 0 when no
                // device is open.
                iPassword = 0;
                return PS_NOT_OPEN_DEVICE;
            }
            // GetBytes gives the int's four bytes in the machine's byte order; on a little-endian
            // machine 0x01020304 becomes 04 03 02 01.
            byte[] pPassword = BitConverter.GetBytes(iPassword);
            if (4 != pPassword.Length)
            {
                return PS_PARAM_ERR;
            }
            return PSSetPwd(pHandle, nAddr, pPassword);
        }

        /// <summary>
        /// 验证设备握手口令
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iPassword">PassWord口令</param>
        /// <returns></returns>
        public int CSVfyPwd(uint nAddr, uint iPassword)
        {
            if (pHandle == IntPtr.Zero)
            {
                iPassword = 0;
                return PS_NOT_OPEN_DEVICE;
            }
            // Same four-byte conversion as CSSetPwd, here from a uint.
            byte[] pPassword = BitConverter.GetBytes(iPassword);
            if (4 != pPassword.Length)
            {
                return PS_PARAM_ERR;
            }
            return PSVfyPwd(pHandle, nAddr, pPassword);
        }

        /// <summary>
        /// 设置芯片地址
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="iChipAddr">模块地址</param>
        /// <returns></returns>
        public int CSSetChipAddr(uint nAddr, int iChipAddr)
        {
            if (pHandle == IntPtr.Zero)
            {
                iChipAddr = 0;
                return PS_NOT_OPEN_DEVICE;
            }
            // The module address goes to the library as four bytes, built the same way as the
            // password.
            byte[] pChipAddr = BitConverter.GetBytes(iChipAddr);
            if (4 != pChipAddr.Length)
            {
                return PS_PARAM_ERR;
            }
            return PSSetChipAddr(pHandle, nAddr, pChipAddr);
        }

        /// <summary>
        /// 读索引表（实际上是第0页信息页中的部分内容）
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="nPage">页码</param>
        /// <param name="UserContent">返回内容</param>
        /// <returns></returns>
        public unsafe int CSReadIndexTable(uint nAddr, int nPage, byte[] UserContent)
        {
            if (pHandle == IntPtr.Zero)
            {
                UserContent = null;
                return PS_NOT_OPEN_DEVICE;
            }
            // The index table is written into the pinned array. DeleteAllFinger reads page 0 into
            // 32 bytes and deletes the page whose number is each set bit's index. BitArray counts
            // from the low bit of byte 0, so a first byte of 0x05 deletes pages 0 and 2.
            fixed (byte* pUserContent = UserContent)
            {
                return PSReadIndexTable(pHandle, nAddr, nPage, pUserContent);
            }
        }

        /// <summary>
        /// 读信息页中的用户部分内容
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="nPage">要读取的信息页页码或用户内容的页码</param>
        /// <param name="UserContent">返回信息页中的用户内容（32字节）</param>
        /// <returns></returns>
        public unsafe int CSReadInfo(uint nAddr, int nPage, byte[] UserContent)
        {
            if (pHandle == IntPtr.Zero)
            {
                UserContent = null;
                return PS_NOT_OPEN_DEVICE;
            }
            // Reads one page's user content into the pinned array; FPManagerAPIHelper passes 32
            // bytes and reads flags from it, for example page 5 for the administrator count.
            fixed (byte* pUserContent = UserContent)
            {
                return PSReadInfo(pHandle, nAddr, nPage, pUserContent);
            }
        }

        /// <summary>
        /// 写信息页中的用户部分内容
        /// </summary>
        /// <param name="nAddr">填入与模块握手的口令</param>
        /// <param name="nPage">要写入的信息页页码或用户内容页码</param>
        /// <param name="UserContent">要写入的用户内容（32 字节）</param>
        /// <returns></returns>
        public unsafe int CSWriteInfo(uint nAddr, int nPage, byte[] UserContent)
        {
            if (pHandle == IntPtr.Zero)
            {
                UserContent = null;
                return PS_NOT_OPEN_DEVICE;
            }
            // Here the library reads from the pinned array. Helper writes start either from zeros
            // or from a page just read, so unchanged bytes survive a modify.
            fixed (byte* pUserContent = UserContent)
            {
                return PSWriteInfo(pHandle, nAddr, nPage, pUserContent);
            }
        }
        #endregion
    }
}
