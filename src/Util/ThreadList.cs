/*
 * Keeps one static list of threads so they can be aborted and dropped by name, singly, or all
 * together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;
using System.Windows.Threading;

namespace Fingerprint.Util
{
	/**
	 * 对所有线程进行统分
	 * **/
	class ThreadList
	{

		//线程列表
		public static List<Thread> _ThreadList = new List<Thread>();
		/**
		 * 添加一个线程
		 * **/
		public static void AddToThreadList(Thread td)
		{
			// Duplicates are not checked, so a thread added twice is still listed once after a
			// single Remove.
			_ThreadList.Add(td);
		}
		/**
		 * 根据线程名字关闭当前线程
		 * **/
		public static void CloseThreadByName(string tdName)
		{
			// A copy is iterated because removing from a List during its own foreach would throw.
			Thread[] temp = _ThreadList.ToArray();
			foreach (Thread t in temp)
			{
				if (t.Name == tdName)
				{
					if (t != null && t.IsAlive)
						t.Abort();
					_ThreadList.Remove(t);
				}
			}

		}

		/**
		 * 所有线程Dispose
		 * **/
		public static void Dispose()
		{
			Thread[] temp = _ThreadList.ToArray();
			foreach (Thread t in temp)
			{
				// Unlike the other two removers, this aborts without checking IsAlive.
				t.Abort();
				_ThreadList.Remove(t);
			}
		}

		/**
		 * 删除特定线程并释放
		 * **/
		public static void RemoveThread(Thread td)
		{
			if (td != null && td.IsAlive)
				td.Abort();
			_ThreadList.Remove(td);
		}

	}
}
