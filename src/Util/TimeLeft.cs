/*
 * Calls a delegate once after a delay on a new thread, so the caller goes on at once and dWork
 * runs off the caller's thread.
 */
using System;
using System.Linq;
using System.Threading;

namespace Fingerprint.Util
{
	public class TimeLeft
	{
		/**
		* C#类似于延时调用，有的人说用sleep等等方法实现，
该振法是异步线程调用，不会产生堵塞主线程的问题
使用方法例如TimeLeft电视机打开=new TimeLeft(2.59，打开);
执行这句换后2.59秒就会执行打开方法,但是代码不会有任何停止
		*/
		private const int one_second = 1000;	//1秒的毫秒数

		public delegate void Del(); //定义一个委托

		//构造函数 seconds延迟的秒数（要支持小数点后两位即精确到ms），dWork延时后调用的方法
		public TimeLeft(double seconds, Del dWork)
		{
			Thread td = new Thread(() =>
			{
				countDownThread(seconds, dWork);
			});

			td.Start();

		}

		//线程中做的事情
		private void countDownThread(double iseconds, Del dWork)
		{
			iseconds *= one_second;//换成毫秒单位
			while (iseconds > 0)
			{
				// At most one second per sleep: 2.59 s gives 2590 ms, slept as 1000, 1000 and 590.
				int step = (int)Math.Min(Math.Ceiling(iseconds), one_second);//每一次循环最多减去1秒 不断的判断
				iseconds -= step;

				Thread.Sleep(step);//延时step毫秒
			}

			dWork();
		}
	}
}
